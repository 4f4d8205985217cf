/*
 * Holds the built-in role names; GetAllRoles returns a new list holding only Admin.
 */
using System.Collections.Generic;

namespace EVSANO.Security
{
    public class BaseRoles
    {
        public const string Admin = "ADMIN";

        public List<string> GetAllRoles()
        {
            return new List<string> { Admin };
        }
    }
}

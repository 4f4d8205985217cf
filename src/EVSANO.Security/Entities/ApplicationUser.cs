/*
 * An Identity user extended with name parts, a display name and a creation time, kept through the
 * application's EF Identity stores.
 */
using System;
using Microsoft.AspNetCore.Identity;

namespace EVSANO.Security.Entities
{
    public class ApplicationUser : IdentityUser
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string DisplayName { get; set; }

        public string Patronymic { get; set; }

        public DateTime CreationTime { get; set; }
    }
}

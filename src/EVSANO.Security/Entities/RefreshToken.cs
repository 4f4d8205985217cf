/*
 * An int-keyed entity with creation and change times, usable with the generic data store.
 */
using System;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.Security.Entities
{
    public class RefreshToken : IEntity<int>
    {
        public int Id { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime ChangedTime { get; set; }
    }
}

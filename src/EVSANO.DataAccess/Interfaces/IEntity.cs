/*
 * The timestamp contract for stored entities, with a keyed variant that adds a typed Id.
 */
using System;

namespace EVSANO.DataAccess.Interfaces
{
    public interface IEntity
    {
        DateTime CreationTime { get; set; }

        DateTime ChangedTime { get; set; }
    }

    public interface IEntity<TKey> : IEntity
    {
        TKey Id { get; set; }
    }
}

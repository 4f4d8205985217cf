/*
 * A unit of work, identified by an id, that the caller either commits or rolls back.
 */
using System;

namespace EVSANO.DataAccess.Interfaces
{
    public interface IDataTransaction
    {
        Guid TransactionId { get; }

        void Commit();

        void Rollback();
    }
}

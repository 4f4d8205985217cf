/*
 * Adapts an EF Core database transaction to IDataTransaction, forwarding the id, commit and
 * rollback unchanged.
 */
using System;
using Microsoft.EntityFrameworkCore.Storage;
using EVSANO.DataAccess.Interfaces;

namespace EVSANO.DataAccess.EF.Impl
{
    public class EfDataTransactionWrapper: IDataTransaction
    {
        /// <summary>
        /// The wrapper neither opens nor disposes this transaction; its creator owns that lifetime.
        /// </summary>
        private readonly IDbContextTransaction _efTransaction;
        
        public EfDataTransactionWrapper(IDbContextTransaction efTransaction)
        {
            _efTransaction = efTransaction;
        }
        
        public Guid TransactionId => _efTransaction.TransactionId;

        public void Commit()
        {
            _efTransaction.Commit();
        }

        public void Rollback()
        {
            _efTransaction.Rollback();
        }
    }
}

/*
 * A generic persistence contract: created and updated entities carry timestamps, a lookup is by
 * typed key, and listings come back as queryable sequences.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

namespace EVSANO.DataAccess.Interfaces
{
    public interface IDataStore
    {
        Task CreateAsync<T>(T entity) where T : class, IEntity;

        Task UpdateAsync<T>(T entity) where T : class, IEntity;

        Task DeleteAsync<T>(T entity) where T : class;

        Task<T> GetAsync<T, TKey>(TKey id) where T : class, IEntity<TKey>;

        IQueryable<T> GetAll<T>() where T : class;

        IQueryable<T> GetAllByType<T>(Type type);
    }
}

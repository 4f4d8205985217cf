/*
 * Implements the generic data store over the EF context. Create, update and delete stamp times
 * where relevant and save at once, while reads hand back the entity set as a queryable for callers
 * to compose. GetAllByType reaches the set for a runtime Type through EF internal interfaces and
 * casts its elements to T.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EVSANO.DataAccess.Interfaces;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;

namespace EVSANO.DataAccess.EF.Impl
{
    public class EfDataStore: IDataStore
    {
        internal readonly ApplicationDbContext DbContext;
        
        public EfDataStore(ApplicationDbContext context)
        {
            DbContext = context;
        }

        private async Task SaveChangesAsync()
        {
            await DbContext.SaveChangesAsync();
        }


        async Task IDataStore.CreateAsync<T>(T entity)
        {
            // The two stamps come from separate DateTime.Now calls in local time, so they can
            // differ by a few ticks.
            entity.CreationTime = DateTime.Now;
            entity.ChangedTime = DateTime.Now;
            await DbContext.Set<T>().AddAsync(entity);
            await SaveChangesAsync();
        }
        async Task IDataStore.UpdateAsync<T>(T entity)
        {
            entity.ChangedTime = DateTime.Now;
            // Update attaches the entity and marks it modified, so its columns are written even if
            // it was not tracked before.
            DbContext.Update(entity);
            await SaveChangesAsync();
        }

        async Task IDataStore.DeleteAsync<T>(T entity)
        {
            DbContext.Set<T>().Remove(entity);
            await SaveChangesAsync();
        }
        
        async Task<T> IDataStore.GetAsync<T, TKey>(TKey id)
        {
            // Returns null when no row has a matching Id.
            return await DbContext.Set<T>().FirstOrDefaultAsync(x => x.Id.Equals(id));
        }

        IQueryable<T> IDataStore.GetAll<T>()
        {
            return DbContext.Set<T>().AsQueryable();
        }

        IQueryable<T> IDataStore.GetAllByType<T>(Type type)
        {
            // Gets or creates the context's cached set for the given CLR type, then casts it so
            // callers can query it as T.
            var set = (IQueryable)((IDbSetCache)DbContext).GetOrAddSet(((IDbContextDependencies)DbContext).GetDependencies().SetSource, type);
            return set.Cast<T>().AsQueryable();
        }
    }
}

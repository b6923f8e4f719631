/*
 * Generic data-access contract for entity classes, keyed by Guid, with mostly asynchronous reads
 * and writes plus a few synchronous ones; the async queries take expression filters, Single a
 * plain delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Common.Interfaces
{
    public interface IRepository<T> where T : class
    {
        Task<T> GetAsync(Guid id);
        Task<T> GetSingleOrDefaultAsync();
        Task<IEnumerable<T>> GetAllAsync();
        Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> predicate);
        Task<bool> AnyAsync(Expression<Func<T, bool>> predicate);
        Task<int> GetMaxAsync(Expression<Func<T, int?>> selector);
        Task InsertAsync(T entity);
        Task<bool> TryDeleteAsync(Guid id);
        void Create(T entity);
        IEnumerable<T> GetAll();
        T Single(Func<T, bool> predicate);
        void Update(T entity);
    }
}

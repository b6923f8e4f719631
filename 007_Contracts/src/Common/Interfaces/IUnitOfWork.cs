/*
 * Gives a repository per entity type plus saving and transaction calls; a transaction opens with
 * BeginTransactionAsync and ends with CommitTransactionAsync or RollbackTransactionAsync.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Common.Interfaces
{
    public interface IUnitOfWork : IDisposable
    {
        IRepository<T> Repository<T>() where T : class;
        IRepository<T> RepositoryFromEntity<T>(T entity) where T : class;
        Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);
        Task BeginTransactionAsync(CancellationToken cancellationToken = default);
        Task CommitTransactionAsync(CancellationToken cancellationToken = default);
        Task RollbackTransactionAsync(CancellationToken cancellationToken = default);
        bool HasChanges();
        Task CommitAsync();
    }
}

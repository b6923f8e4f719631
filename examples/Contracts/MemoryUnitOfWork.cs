// The caller's part of the contracts, kept in memory: its database (IUnitOfWork with the stream tables) and mapper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Common.Interfaces;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Example
{
    /// <summary>
    /// Payload carried by each update; Text is its only content.
    /// </summary>
    public class Change
    {
        public string Text { get; set; }
    }

    /// <summary>
    /// Serves as both the pushed and the stored update type in the unit of work's generic
    /// arguments, with Change as the payload.
    /// </summary>
    public class Update : IUpdateEvent<Change>
    {
        public Guid Id { get; set; }
        public Guid StreamId { get; set; }
        public Guid SessionId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? SynchronizedAt { get; set; }
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }
        public Change Change { get; set; }
        public long ServerIndex { get; set; }
        public int ClientIndex { get; set; }
    }

    /// <summary>The caller's database, in memory.</summary>
    public class MemoryUnitOfWork : IStreamSyncUnitOfWork<Update, Update, Change>, IMapperService
    {
        /// <summary>
        /// One repository per entity type, created on first request and then reused, so repeated
        /// calls for the same T share the same entities.
        /// </summary>
        private readonly Dictionary<Type, object> _repositories = new Dictionary<Type, object>();

        public IList<Update> PushUpdates { get; } = new List<Update>();
        public List<Update> Updates { get; } = new List<Update>();
        /// <summary>
        /// DefaultIfEmpty makes an empty store give 0 instead of throwing; stored indexes 3 and 7
        /// give 7.
        /// </summary>
        public long MaxServerIndex => Updates.Select(u => u.ServerIndex).DefaultIfEmpty().Max();

        public IRepository<T> Repository<T>() where T : class
        {
            if (!_repositories.TryGetValue(typeof(T), out var repository))
            {
                _repositories[typeof(T)] = repository = new MemoryRepository<T>();
            }
            return (IRepository<T>)repository;
        }

        /// <summary>
        /// The entity is ignored; the repository is chosen by the static type T, not the runtime
        /// type.
        /// </summary>
        public IRepository<T> RepositoryFromEntity<T>(T entity) where T : class => Repository<T>();
        /// <summary>
        /// ToList takes a copy first, so passing PushUpdates itself does not change the list while
        /// it is being enumerated. Remove drops the first match by reference.
        /// </summary>
        public void RemovePushUpdates(IEnumerable<Update> pushUpdates) => pushUpdates.ToList().ForEach(u => PushUpdates.Remove(u));
        public void AddUpdates(Update newUpdateEvent) => Updates.Add(newUpdateEvent);
        public bool IsStreamIdExists(Guid streamId) => Updates.Any(u => u.StreamId == streamId);
        /// <summary>
        /// Nothing is buffered, so saving reports zero rows and the transaction methods below do
        /// nothing.
        /// </summary>
        public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Task.FromResult(0);
        public Task BeginTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task CommitTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public Task RollbackTransactionAsync(CancellationToken cancellationToken = default) => Task.CompletedTask;
        public bool HasChanges() => false;
        public Task CommitAsync() => Task.CompletedTask;
        public void Dispose() { }

        /// <summary>
        /// Shallow copy of every writable public property of TDest, read through the same
        /// PropertyInfo, so source must be a TDest or derived from it; reference values such as
        /// Change end up shared.
        /// </summary>
        public TDest Map<TSrc, TDest>(TSrc source, TDest destination)
        {
            foreach (var property in typeof(TDest).GetProperties().Where(p => p.CanWrite))
            {
                property.SetValue(destination, property.GetValue(source));
            }
            return destination;
        }

        private class MemoryRepository<T> : IRepository<T> where T : class
        {
            private readonly List<T> _entities = new List<T>();

            /// <summary>
            /// Entities must implement IEntityBase, or the lookups by id below throw
            /// InvalidCastException.
            /// </summary>
            private static Guid IdOf(T entity) => ((IEntityBase)entity).Id;

            public Task<T> GetAsync(Guid id) => Task.FromResult(_entities.SingleOrDefault(e => IdOf(e) == id));
            /// <summary>
            /// Returns null when empty and throws when more than one entity is stored.
            /// </summary>
            public Task<T> GetSingleOrDefaultAsync() => Task.FromResult(_entities.SingleOrDefault());
            public Task<IEnumerable<T>> GetAllAsync() => Task.FromResult<IEnumerable<T>>(_entities.ToList());
            public Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> predicate) => Task.FromResult<IEnumerable<T>>(_entities.Where(predicate.Compile()).ToList());
            public Task<bool> AnyAsync(Expression<Func<T, bool>> predicate) => Task.FromResult(_entities.Any(predicate.Compile()));
            /// <summary>
            /// Max skips nulls; values 2, null and 5 give 5, and an empty or all-null set gives 0.
            /// </summary>
            public Task<int> GetMaxAsync(Expression<Func<T, int?>> selector) => Task.FromResult(_entities.Select(selector.Compile()).Max() ?? 0);
            public Task InsertAsync(T entity) { _entities.Add(entity); return Task.CompletedTask; }
            /// <summary>
            /// Removes every entity with that id and reports true if at least one was removed.
            /// </summary>
            public Task<bool> TryDeleteAsync(Guid id) => Task.FromResult(_entities.RemoveAll(e => IdOf(e) == id) > 0);
            public void Create(T entity) => _entities.Add(entity);
            public IEnumerable<T> GetAll() => _entities.ToList();
            public T Single(Func<T, bool> predicate) => _entities.Single(predicate);
            /// <summary>
            /// Entities are held by reference, so changes made to them are already visible and
            /// there is nothing to write back.
            /// </summary>
            public void Update(T entity) { }
        }
    }

}

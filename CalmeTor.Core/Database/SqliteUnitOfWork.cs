/*
 * Adapts one open SQLite connection to IUnitOfWork. Each repository reads whole tables into memory
 * and filters them there. Writes go straight to the connection, so saving and committing have
 * nothing left to do.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Common.Interfaces;
using SQLite;

namespace CalmeTor.Core.Database
{
    /// <summary>The app's database as the SyncServer contracts use it: a table for each entity type they store.</summary>
    public class SqliteUnitOfWork : IUnitOfWork
    {
        private readonly SQLiteConnection _connection;

        public SqliteUnitOfWork(SQLiteConnection connection)
        {
            _connection = connection;
        }

        public IRepository<T> Repository<T>() where T : class
        {
            // Makes sure the table exists before use, keeping an existing one; ImplicitPK makes a
            // property named Id the key of a type without a key attribute.
            _connection.CreateTable(typeof(T), CreateFlags.ImplicitPK);
            return new Table<T>(_connection);
        }

        public IRepository<T> RepositoryFromEntity<T>(T entity) where T : class => Repository<T>();
        /// <summary>
        /// Inserts, updates and deletes are already written, so there is nothing to save and zero
        /// is returned.
        /// </summary>
        public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default) => Task.FromResult(0);
        /// <summary>
        /// Transactions run on the shared connection, so every repository of this unit takes part
        /// in the same one.
        /// </summary>
        public Task BeginTransactionAsync(CancellationToken cancellationToken = default) => Task.Run(() => _connection.BeginTransaction());
        public Task CommitTransactionAsync(CancellationToken cancellationToken = default) => Task.Run(() => _connection.Commit());
        public Task RollbackTransactionAsync(CancellationToken cancellationToken = default) => Task.Run(() => _connection.Rollback());
        public bool HasChanges() => false;
        public Task CommitAsync() => Task.CompletedTask;
        /// <summary>
        /// The connection belongs to the caller and stays open.
        /// </summary>
        public void Dispose() { }

        /// <summary>The rows of an entity type; queries run on the rows read.</summary>
        private sealed class Table<T> : IRepository<T> where T : class
        {
            private readonly SQLiteConnection _connection;

            public Table(SQLiteConnection connection)
            {
                _connection = connection;
            }

            public IEnumerable<T> GetAll()
            {
                var mapping = _connection.GetMapping(typeof(T));
                return _connection.Query(mapping, $"SELECT * FROM \"{mapping.TableName}\"").Cast<T>().ToList();
            }

            /// <summary>
            /// T must implement IEntityBase or the cast throws; more than one row with the id
            /// throws, and none gives null.
            /// </summary>
            public Task<T> GetAsync(Guid id) => Task.FromResult(GetAll().SingleOrDefault(e => ((IEntityBase)e).Id == id));
            public Task<T> GetSingleOrDefaultAsync() => Task.FromResult(GetAll().SingleOrDefault());
            public Task<IEnumerable<T>> GetAllAsync() => Task.FromResult(GetAll());
            public Task<IEnumerable<T>> GetAllAsync(Expression<Func<T, bool>> predicate) => Task.FromResult<IEnumerable<T>>(GetAll().Where(predicate.Compile()).ToList());
            public Task<bool> AnyAsync(Expression<Func<T, bool>> predicate) => Task.FromResult(GetAll().Any(predicate.Compile()));
            /// <summary>
            /// Max skips null selections and is null when none is left, which gives 0; for example,
            /// 3, null, 7 gives 7.
            /// </summary>
            public Task<int> GetMaxAsync(Expression<Func<T, int?>> selector) => Task.FromResult(GetAll().Select(selector.Compile()).Max() ?? 0);
            public Task InsertAsync(T entity) => Task.FromResult(_connection.Insert(entity));
            /// <summary>
            /// Deletes the row found, and is false when no row has the id or nothing was deleted.
            /// </summary>
            public Task<bool> TryDeleteAsync(Guid id) => Task.FromResult(GetAsync(id).Result is T entity && _connection.Delete(entity) > 0);
            public void Create(T entity) => _connection.Insert(entity);
            public T Single(Func<T, bool> predicate) => GetAll().Single(predicate);
            public void Update(T entity) => _connection.Update(entity);
        }
    }
}

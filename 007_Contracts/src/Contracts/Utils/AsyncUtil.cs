/*
 * Runs async delegates synchronously, for sync code such as GetSyncCredentials that must call
 * async repository methods.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SyncServer.Contracts.Utils
{
    public static class AsyncUtil
    {
        private static readonly TaskFactory _taskFactory = new TaskFactory(
            CancellationToken.None, TaskCreationOptions.None,
            TaskContinuationOptions.None, TaskScheduler.Default
        );

        public static void RunSync(Func<Task> task)
        {
            // StartNew on the default scheduler runs the delegate on the thread pool, away from
            // the caller's synchronization context. Unwrap then waits on the inner task, and
            // GetResult rethrows its exception without wrapping it.
            _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }

        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            return _taskFactory.StartNew(task).Unwrap().GetAwaiter().GetResult();
        }
    }
}

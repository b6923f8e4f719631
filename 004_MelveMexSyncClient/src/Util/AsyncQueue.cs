/*
 * Unbounded async queue. Enqueue hands an item straight to the oldest live waiter or buffers it,
 * and DequeueAsync returns a buffered item at once or a task that a later Enqueue completes.
 */
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace MelveMex.Sync.Client.Util
{
    public class AsyncQueue<TItem>
    {
        private readonly ConcurrentQueue<TItem> _bufferQueue =
            new ConcurrentQueue<TItem>();

        private readonly ConcurrentQueue<TaskCompletionSource<TItem>> _promisesQueue =
            new ConcurrentQueue<TaskCompletionSource<TItem>>();

        private readonly object _syncRoot = new object();

        public void Enqueue(TItem item)
        {
            TaskCompletionSource<TItem> nextPromise;
            while(_promisesQueue.TryDequeue(out nextPromise)) {
                // Waiters cancelled through their token are skipped and dropped, so the item goes
                // to the next waiter or to the buffer.
                if (!nextPromise.Task.IsCanceled && nextPromise.TrySetResult(item))
                    return;

                nextPromise = null;
            }

            // The final check and the buffering happen under the same lock that DequeueAsync holds
            // while it re-checks the buffer and registers a waiter.
            lock (_syncRoot) {
                if (_promisesQueue.TryDequeue(out nextPromise)) {
                    if (!nextPromise.Task.IsCanceled && nextPromise.TrySetResult(item))
                        return;
                }

                _bufferQueue.Enqueue(item);
            }
        }

        public Task<TItem> DequeueAsync(CancellationToken cancellationToken)
        {
            if (_bufferQueue.TryDequeue(out var bufferItem))
                return Task.FromResult(bufferItem);

            lock (_syncRoot) {
                if (_bufferQueue.TryDequeue(out bufferItem)) {
                    return Task.FromResult(bufferItem);
                }

                var promise = new TaskCompletionSource<TItem>();
                // Cancelling completes this waiter as cancelled; it stays in the queue until an
                // Enqueue skips it.
                cancellationToken.Register(() => { promise.TrySetCanceled(); });
                _promisesQueue.Enqueue(promise);
                return promise.Task;
            }
        }
    }
}

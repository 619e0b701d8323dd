/*
 * Holds an awaitable queue in which Add either hands an item straight to a pending taker or
 * enqueues it. Take and TakeAllAvailableWaitable return already-completed tasks when items are
 * queued, and pending tasks otherwise. All three queues are touched only under _key, and waiter
 * tasks are completed after the lock is released.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Utils.Collections
{
    public class AsyncProducerConsumerCollection<T>
    {
        private readonly object _key = new object();
        private readonly Queue<T> _collection = new Queue<T>();
        private readonly Queue<TaskCompletionSource<T>> _waiting = new Queue<TaskCompletionSource<T>>();
        private readonly Queue<TaskCompletionSource<T[]>> _waitingAll = new Queue<TaskCompletionSource<T[]>>();

        public void Add(T item)
        {
            TaskCompletionSource<T> completed = null;
            TaskCompletionSource<T[]> completedAll = null;
            lock (_key)
            {
                // Bulk waiters are served before single-item waiters, and a bulk waiter receives a
                // one-element array; with no waiter, an item already queued (by Equals) is not
                // added again.
                if (_waitingAll.Count > 0) completedAll = _waitingAll.Dequeue();
                else if (_waiting.Count > 0) completed = _waiting.Dequeue();
                else if (!_collection.Contains(item)) _collection.Enqueue(item);
            }
            // Results are set outside the lock so continuations that run inline don't execute
            // while _key is held.
            if (completedAll != null) completedAll.SetResult(new[] { item });
            if (completed != null) completed.TrySetResult(item);
        }

        /// <summary>
        /// Runs updater on the first queued match while holding the lock.
        /// </summary>
        public bool Contains(System.Func<T, bool> selector, System.Action<T> updater)
        {
            lock (_key)
            {
                // Only the first match in queue order is passed to updater, and it stays in the
                // queue.
                var existing = _collection.Where(selector).Take(1).ToArray();
                if (existing.Length == 0) return false;
                updater.Invoke(existing[0]);
                return true;
            }
        }

        public Task<T[]> TakeAllAvailableWaitable()
        {
            lock (_key)
            {
                if (_collection.Count > 0)
                {
                    // Drains the whole queue in one step, in queue order.
                    var items = _collection.ToArray();
                    _collection.Clear();
                    return Task.FromResult(items);
                }

                // With the queue empty, the caller gets a pending task that the next Add
                // completes.
                var waiter = new TaskCompletionSource<T[]>();
                _waitingAll.Enqueue(waiter);
                return waiter.Task;
            }
        }

        public Task<T> Take()
        {
            lock (_key)
            {
                if (_collection.Count > 0) return Task.FromResult(_collection.Dequeue());

                var waiter = new TaskCompletionSource<T>();
                _waiting.Enqueue(waiter);
                return waiter.Task;
            }
        }
    }
}

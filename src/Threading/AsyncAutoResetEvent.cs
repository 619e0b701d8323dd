/*
 * Lets callers await a signal asynchronously. Each Set releases one queued waiter in arrival order
 * or, when none is waiting, leaves the event signaled so the next WaitAsync completes at once and
 * clears it. All state changes happen under a lock on the wait queue.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Utils.Threading
{
    // https://blogs.msdn.microsoft.com/pfxteam/2012/02/11/building-async-coordination-primitives-part-2-asyncautoresetevent/
    public class AsyncAutoResetEvent
    {
        private static readonly Task CompletedTask = Task.FromResult(true);
        private readonly Queue<TaskCompletionSource<bool>> _waits = new Queue<TaskCompletionSource<bool>>();
        private bool _signaled;

        public Task WaitAsync()
        {
            lock (_waits)
            {
                if (_signaled)
                {
                    _signaled = false;
                    return CompletedTask;
                }

                var tcs = new TaskCompletionSource<bool>();
                _waits.Enqueue(tcs);

                return tcs.Task;
            }
        }

        public void Set()
        {
            TaskCompletionSource<bool> toRelease = null;

            lock (_waits)
            {
                if (_waits.Count > 0)
                    toRelease = _waits.Dequeue();
                else if (!_signaled)
                    _signaled = true;
            }

            // Completed outside the lock, so continuations that run synchronously do not execute
            // while the lock is held.
            if (toRelease != null)
                toRelease.SetResult(true);
        }
    }
}

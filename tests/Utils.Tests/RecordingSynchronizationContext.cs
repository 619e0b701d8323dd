/*
 * Gives tests a synchronization context whose posted work can be held and released on demand. Send
 * runs the callback inline, Post only queues it, and RunPosted drains the queue on the caller's
 * thread in arrival order. CreateOnOwnThread lets a test build an object on a thread where this
 * context is current.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Utils.Tests
{
    /// <summary>
    /// Runs Send at once and keeps each Post until RunPosted, counting both.
    /// </summary>
    public class RecordingSynchronizationContext : SynchronizationContext
    {
        private readonly Queue<Tuple<SendOrPostCallback, object>> _posted = new Queue<Tuple<SendOrPostCallback, object>>();

        public int Sent { get; private set; }

        public int PostedCount { get; private set; }

        public override void Send(SendOrPostCallback d, object state)
        {
            Sent++;
            d(state);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (_posted)
            {
                PostedCount++;
                _posted.Enqueue(Tuple.Create(d, state));
            }
        }

        public void RunPosted()
        {
            lock (_posted)
            {
                while (_posted.Count > 0)
                {
                    var item = _posted.Dequeue();
                    // Callbacks run while the lock is held. Because the lock is reentrant, a
                    // callback that posts from this thread adds an item that runs in this same
                    // drain.
                    item.Item1(item.Item2);
                }
            }
        }

        /// <summary>
        /// Runs create on a new thread whose synchronization context is this one.
        /// </summary>
        public T CreateOnOwnThread<T>(Func<T> create)
        {
            var result = default(T);
            var thread = new Thread(() =>
            {
                SetSynchronizationContext(this);
                result = create();
            });
            thread.Start();
            // Join makes the call synchronous, so result is read only after the thread has
            // finished writing it.
            thread.Join();
            return result;
        }
    }
}

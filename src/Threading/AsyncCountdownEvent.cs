/*
 * Once Signal has been called as many times as the constructor's count, sets an
 * AsyncManualResetEvent that WaitAsync callers await.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.Threading
{
    // https://blogs.msdn.microsoft.com/pfxteam/2012/02/12/building-async-coordination-primitives-part-5-asynccountdownevent/
    public class AsyncCountdownEvent
    {
        private readonly AsyncManualResetEvent _asyncResetEvent = new AsyncManualResetEvent();
        private int _count;

        public AsyncCountdownEvent(int initialCount)
        {
            if (initialCount <= 0)
                throw new ArgumentOutOfRangeException("initialCount");

            _count = initialCount;
        }

        public Task WaitAsync()
        {
            return _asyncResetEvent.WaitAsync();
        }

        public void Signal()
        {
            // This check and the decrement are not atomic together, so a racing call can still
            // drive the count negative; that case is caught below.
            if (_count <= 0)
                throw new InvalidOperationException();

            // Only the call that takes the count from 1 to 0 sets the event; with an initial count
            // of 2, the second Signal releases the waiters.
            int newCount = Interlocked.Decrement(ref _count);
            if (newCount == 0)
            {
                _asyncResetEvent.Set();
                return;
            }

            if (newCount < 0)
                throw new InvalidOperationException();
        }

        public Task SignalAndWait()
        {
            Signal();
            return WaitAsync();
        }
    }
}

using System.Threading.Tasks;

namespace Utils.Threading
{
    // https://blogs.msdn.microsoft.com/pfxteam/2012/02/11/building-async-coordination-primitives-part-1-asyncmanualresetevent/
    public class AsyncManualResetEvent
    {
        private volatile TaskCompletionSource<bool> _tcs = new TaskCompletionSource<bool>();

        public Task WaitAsync()
        {
            return _tcs.Task;
        }

        public void Set()
        {
            // Once set, the event stays set: every waiter, present or later, is released.
            _tcs.TrySetResult(true);
        }
    }
}

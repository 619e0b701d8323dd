/*
 * Adapts a WaitHandle to a Task<bool> that becomes true when the handle is signaled and false when
 * the timeout passes first. It uses a one-shot thread-pool wait instead of blocking a thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace Utils.Threading
{
    public static class WaitHandleExtensions
    {
        public static Task<bool> ToTask(this WaitHandle handle, TimeSpan timeout)
        {
            // A zero-timeout probe returns at once without registering anything when the handle is
            // already signaled.
            if (handle.WaitOne(0))
                return Task.FromResult(true);

            if (timeout == TimeSpan.Zero)
                return Task.FromResult(false);

            var tcs = new TaskCompletionSource<bool>();
            var threadPoolRegistration = ThreadPool.RegisterWaitForSingleObject(handle, 
                                                                                 CallBack, 
                                                                                 tcs, 
                                                                                 timeout, 
                                                                                 true);
            // Once the task finishes, the registration is removed so the thread pool stops
            // tracking the handle.
            tcs.Task.ContinueWith(_ => threadPoolRegistration.Unregister(null),
                                  TaskScheduler.Default);
            return tcs.Task;
        }

        private static void CallBack(object state, bool timedOut)
        {
            bool success = !timedOut;
            ((TaskCompletionSource<bool>)state).TrySetResult(success);
        }
    }
}

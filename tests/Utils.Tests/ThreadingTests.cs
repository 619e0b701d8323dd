/*
 * Tests the async signaling primitives, the wait-handle-to-task adapter and the
 * ReaderWriterLockSlim helpers. Most assertions check IsCompleted right after Set or Signal
 * without awaiting. That requires the primitives to complete their waiters synchronously inside
 * those calls.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Utils.Threading;
using Xunit;

namespace Utils.Tests
{
    public class ThreadingTests
    {
        [Fact]
        public void AutoResetEventReleasesOneWaiterPerSetAndStoresOneSignal()
        {
            var autoReset = new AsyncAutoResetEvent();
            var first = autoReset.WaitAsync();
            var second = autoReset.WaitAsync();
            autoReset.Set();
            Assert.True(first.IsCompleted);
            Assert.False(second.IsCompleted);
            autoReset.Set();
            Assert.True(second.IsCompleted);

            // Two Sets with no waiter leave a single stored signal: one WaitAsync consumes it, and
            // the next stays pending.
            autoReset.Set();
            autoReset.Set();
            Assert.True(autoReset.WaitAsync().IsCompleted);
            Assert.False(autoReset.WaitAsync().IsCompleted);
        }

        [Fact]
        public void CountdownEventCompletesAtZeroAndRefusesMisuse()
        {
            var countdown = new AsyncCountdownEvent(2);
            var waiting = countdown.WaitAsync();
            countdown.Signal();
            Assert.False(waiting.IsCompleted);
            // This second signal takes the count from 2 to 0, completing both the returned task
            // and the earlier waiter.
            Assert.True(countdown.SignalAndWait().IsCompleted);
            Assert.True(waiting.IsCompleted);
            // Signalling past zero and a starting count of 0 are both rejected.
            Assert.Throws<InvalidOperationException>(() => countdown.Signal());
            Assert.Throws<ArgumentOutOfRangeException>(() => new AsyncCountdownEvent(0));
        }

        [Fact]
        public async Task WaitHandleTaskTellsSignaledFromTimedOut()
        {
            using (var handle = new ManualResetEvent(false))
            {
                // A zero timeout on an unsignaled handle yields false without waiting. A manual
                // reset event stays signaled once set, so the final zero-timeout check yields
                // true.
                Assert.False(await handle.ToTask(TimeSpan.Zero));
                Assert.False(await handle.ToTask(TimeSpan.FromMilliseconds(50)));
                var waiting = handle.ToTask(TimeSpan.FromSeconds(10));
                handle.Set();
                Assert.True(await waiting);
                Assert.True(await handle.ToTask(TimeSpan.Zero));
            }
        }

        [Fact]
        public void LockHelpersHoldTheLockAndReleaseItWhenTheActionThrows()
        {
            var rwlock = new ReaderWriterLockSlim();
            rwlock.Write(() => Assert.True(rwlock.IsWriteLockHeld));
            Assert.Equal(5, rwlock.Read(() => rwlock.IsReadLockHeld ? 5 : 0));
            rwlock.ReadUpgradable(() => Assert.True(rwlock.IsUpgradeableReadLockHeld));

            // The helpers let the action's exception pass through unchanged and still release the
            // lock, which the next assertion checks.
            Assert.Throws<InvalidOperationException>(() => rwlock.Write(() => throw new InvalidOperationException()));
            Assert.Throws<InvalidOperationException>(() => rwlock.Read(() => throw new InvalidOperationException()));
            Assert.False(rwlock.IsWriteLockHeld || rwlock.IsReadLockHeld);
            Assert.Throws<ArgumentNullException>(() => rwlock.Write(null));
        }
    }
}

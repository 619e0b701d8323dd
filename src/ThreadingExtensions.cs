/*
 * Runs a delegate while holding a ReaderWriterLockSlim in write, read or upgradeable-read mode.
 * The finally block releases the lock even when the delegate throws. A null delegate is rejected
 * before the lock is taken, so that case never leaves a lock held.
 */
using System;
using System.Threading;

namespace Utils {
public static class ThreadingExtensions {
        /// <summary>
        /// Exclusive mode: blocks until no other thread holds the lock in any mode.
        /// </summary>
        public static void Write( this ReaderWriterLockSlim rwlock, Action action ) {
            if ( action == null ) throw new ArgumentNullException( "action" );
            rwlock.EnterWriteLock();
            try {
                action();
            } finally {
                rwlock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Shared mode: many readers may hold it at once, and writers wait.
        /// </summary>
        public static void Read( this ReaderWriterLockSlim rwlock, Action action ) {
            if ( action == null ) throw new ArgumentNullException( "action" );
            rwlock.EnterReadLock();
            try {
                action();
            } finally {
                rwlock.ExitReadLock();
            }
        }

        /// <summary>
        /// Same as Read, but returns the function's result after the lock is released.
        /// </summary>
        public static TResult Read<TResult>( this ReaderWriterLockSlim rwlock, Func<TResult> func ) {
            if ( func == null ) throw new ArgumentNullException( "func" );
            rwlock.EnterReadLock();
            try {
                return func();
            } finally {
                rwlock.ExitReadLock();
            }
        }

        /// <summary>
        /// Only one thread at a time may hold upgradeable mode; the action may call Write on the
        /// same lock to upgrade.
        /// </summary>
        public static void ReadUpgradable( this ReaderWriterLockSlim rwlock, Action action ) {
            if ( action == null ) throw new ArgumentNullException( "action" );
            rwlock.EnterUpgradeableReadLock();
            try {
                action();
            } finally {
                rwlock.ExitUpgradeableReadLock();
            }
        }
    }
}

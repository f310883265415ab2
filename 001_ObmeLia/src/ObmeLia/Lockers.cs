/*
 * Lets a ReaderWriterLockSlim be held through a using statement. Each LockerX extension enters one
 * lock mode, then returns a Locker whose Dispose calls the matching exit method captured as a
 * delegate. Locker also records the lock and the managed id of the thread that created it.
 * Disposer<T> forwards Dispose to the reference it wraps.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ObmeLia
{
    /// <summary>
    /// A default Disposer has a null Value, so disposing it throws NullReferenceException.
    /// </summary>
    readonly struct Disposer<T> : IDisposable where T : class, IDisposable
    {
        public readonly T Value;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Disposer(T value) => Value = value;

        public void Dispose() => Value.Dispose();
    }

    readonly struct Locker : IDisposable
    {
        public readonly int ThreadId;
        public readonly object Target;
        readonly Action disposer;

        public Locker(object target, Action disposer)
        {
            if (target == null)
                Throw.ArgumentNullException(ThrowArg.target);
            if (disposer == null)
                Throw.ArgumentNullException(nameof(disposer));

            // Captured at construction, which LockerX performs right after entering the lock, so
            // this is the thread holding it.
            ThreadId = Thread.CurrentThread.ManagedThreadId;
            Target = target;
            this.disposer = disposer;
        }

        /// <summary>
        /// Each call invokes the exit delegate again; disposing a Locker twice exits the lock
        /// twice. A default Locker has no delegate and throws.
        /// </summary>
        public void Dispose() => disposer();
    }

    static class LockerX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Locker GetReadLocker(this ReaderWriterLockSlim value)
        {
            value.EnterReadLock();
            // The lock is entered before the Locker exists, so the caller must reach the using for
            // the lock to be released.
            return new Locker(value, value.ExitReadLock);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Locker GetUpgradeableReadLocker(this ReaderWriterLockSlim value)
        {
            value.EnterUpgradeableReadLock();
            return new Locker(value, value.ExitUpgradeableReadLock);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Locker GetWriteLocker(this ReaderWriterLockSlim value)
        {
            value.EnterWriteLock();
            return new Locker(value, value.ExitWriteLock);
        }
    }
}

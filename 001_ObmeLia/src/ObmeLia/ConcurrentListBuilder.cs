/*
 * Wraps a ListBuilder<T> in a class so threads can share it, guarding each call with one
 * ReaderWriterLockSlim. Lookups (Contains, IndexOf) take the read lock so they can run at the same
 * time, while Add, Clear, Remove and AddIfNotPresent take the write lock and run alone. Disposal
 * runs at most once, from Dispose or the finalizer, guarded by an interlocked flag. It disposes
 * the builder under the write lock and then disposes the lock itself. Builder hands out a ref to
 * the field with no locking, so code using it directly must take GetLock itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace ObmeLia
{
    public sealed class ConcurrentListBuilder<T> : CriticalFinalizerObject
    {
        /// <summary>
        /// A struct field: Builder returns a ref to it, so each wrapped call changes this stored
        /// value rather than a copy.
        /// </summary>
        ListBuilder<T> b;
        /// <summary>
        /// 0 until disposal starts, then 1; only written through Interlocked.Exchange in
        /// DisposeCore.
        /// </summary>
        int disposed;
        readonly ReaderWriterLockSlim l = new ReaderWriterLockSlim();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ConcurrentListBuilder() { }

        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ~ConcurrentListBuilder() => DisposeCore();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReaderWriterLockSlim GetLock() => l;

        /// <summary>
        /// Reading or writing through this ref skips the lock; take GetLock first when other
        /// threads may be using the builder.
        /// </summary>
        public ref ListBuilder<T> Builder
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref b;
        }

        public bool IsDisposed
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Internal2.InterlockedRead(in disposed) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            try
            {
                // DisposeCore sits in finally, so the builder is still disposed if
                // SuppressFinalize throws.
                GC.SuppressFinalize(this);
            }
            finally { DisposeCore(); }
        }

        [SkipLocalsInit]
        void DisposeCore()
        {
            // Exchange returns the old value, so only the first caller sees 0; a second or
            // concurrent Dispose returns here and the builder is not disposed twice.
            if (Interlocked.Exchange(ref disposed, 1) != 0)
                return;

            // The using disposes the lock after ExitWriteLock in the finally has released it, so
            // the lock is never disposed while held here.
            using (var a = GetLock())
            {
                a.EnterWriteLock();
                try
                {
                    Builder.Dispose();
                }
                finally { a.ExitWriteLock(); }
            }
        }

        [SkipLocalsInit]
        public void Add(T item)
        {
            var a = GetLock();
            a.EnterWriteLock();
            try
            {
                Builder.Add(item);
            }
            finally { a.ExitWriteLock(); }
        }

        [SkipLocalsInit]
        public void Clear()
        {
            var a = GetLock();
            a.EnterWriteLock();
            try
            {
                Builder.Clear();
            }
            finally { a.ExitWriteLock(); }
        }

        [SkipLocalsInit]
        public bool Contains(T item)
        {
            var c = GetLock();
            c.EnterReadLock();
            try
            {
                return Builder.Contains(item);
            }
            finally { c.ExitReadLock(); }
        }

        [SkipLocalsInit]
        public bool Contains(T item, IEqualityComparer<T> comparer)
        {
            var c = GetLock();
            c.EnterReadLock();
            try
            {
                return Builder.Contains(item, comparer);
            }
            finally { c.ExitReadLock(); }
        }

        [SkipLocalsInit]
        public int IndexOf(T item)
        {
            var c = GetLock();
            c.EnterReadLock();
            try
            {
                return Builder.IndexOf(item);
            }
            finally { c.ExitReadLock(); }
        }

        [SkipLocalsInit]
        public int IndexOf(T item, IEqualityComparer<T> comparer)
        {
            var c = GetLock();
            c.EnterReadLock();
            try
            {
                return Builder.IndexOf(item, comparer);
            }
            finally { c.ExitReadLock(); }
        }

        [SkipLocalsInit]
        public bool Remove(T item)
        {
            var c = GetLock();
            c.EnterWriteLock();
            try
            {
                return Builder.Remove(item);
            }
            finally { c.ExitWriteLock(); }
        }

        [SkipLocalsInit]
        public bool Remove(T item, IEqualityComparer<T> comparer)
        {
            var c = GetLock();
            c.EnterWriteLock();
            try
            {
                return Builder.Remove(item, comparer);
            }
            finally { c.ExitWriteLock(); }
        }

        [SkipLocalsInit]
        public bool AddIfNotPresent(T item)
        {
            var c = GetLock();
            c.EnterWriteLock();
            try
            {
                return Builder.AddIfNotPresent(item);
            }
            finally { c.ExitWriteLock(); }
        }

        [SkipLocalsInit]
        public bool AddIfNotPresent(T item, IEqualityComparer<T> comparer)
        {
            var c = GetLock();
            c.EnterWriteLock();
            try
            {
                return Builder.AddIfNotPresent(item, comparer);
            }
            finally { c.ExitWriteLock(); }
        }
    }
}

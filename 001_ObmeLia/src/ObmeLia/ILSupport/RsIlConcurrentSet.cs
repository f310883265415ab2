/*
 * Wraps a HashSet<T> so several threads can share it: Count, lookups, CopyTo and the subset,
 * overlap and equality tests take the ReaderWriterLockSlim returned by GetLock in read mode, and
 * every change takes it in write mode. As a result, no reader ever sees the inner set while a
 * writer is changing it. The enumerator acquires the read lock when it is created and keeps it
 * until Dispose, so writers wait for as long as any enumeration is open. Operations that combine
 * two of these sets hold this set's lock first and then the other's. The mutating ones first copy
 * the other set under its own read lock.
 */
using ObmeLia.Memory;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace ObmeLia.ILSupport;

public sealed partial class RsIlConcurrentSet<T> : RsIlConcurrentSetBase<T>, ICollection, ISet<T>
{
    /// <summary>
    /// Assigned only by the constructors; every access goes through the lock from GetLock.
    /// </summary>
    private readonly HashSet<T> set;

    #region Constructors

    public RsIlConcurrentSet() => set = new HashSet<T>();
    public RsIlConcurrentSet(int capacity) => set = new HashSet<T>(capacity);
    public RsIlConcurrentSet(IEqualityComparer<T>? comparer) => set = new HashSet<T>(comparer);
    public RsIlConcurrentSet(int capacity, IEqualityComparer<T>? comparer) => set = new HashSet<T>(capacity, comparer);
    /// <summary>
    /// The collection overloads pass NoRecursion explicitly. A set built from a collection
    /// therefore never lets the same thread re-enter its lock.
    /// </summary>
    public RsIlConcurrentSet(IEnumerable<T>? collection) : this(LockRecursionPolicy.NoRecursion, collection, null) { }
    public RsIlConcurrentSet(IEnumerable<T>? collection, IEqualityComparer<T>? comparer) : this(LockRecursionPolicy.NoRecursion, collection, comparer) { }
    public RsIlConcurrentSet(LockRecursionPolicy recursionPolicy) : base(recursionPolicy) => set = new HashSet<T>();
    public RsIlConcurrentSet(LockRecursionPolicy recursionPolicy, int capacity) : base(recursionPolicy) => set = new HashSet<T>(capacity);
    public RsIlConcurrentSet(LockRecursionPolicy recursionPolicy, IEqualityComparer<T>? comparer) : base(recursionPolicy) => set = new HashSet<T>(comparer);
    public RsIlConcurrentSet(LockRecursionPolicy recursionPolicy, int capacity, IEqualityComparer<T>? comparer) : base(recursionPolicy) => set = new HashSet<T>(capacity, comparer);
    /// <summary>
    /// If collection is another concurrent set, its elements are copied under that set's read lock,
    /// so no writer changes it mid-copy. Any other enumerable goes straight to the HashSet
    /// constructor, which throws ArgumentNullException for null.
    /// </summary>
    public RsIlConcurrentSet(LockRecursionPolicy recursionPolicy, IEnumerable<T>? collection, IEqualityComparer<T>? comparer) : base(recursionPolicy)
    {
        if (collection is not IRsIlConcurrentSet<T> rsIlConcurrentSet)
        {
            set = new HashSet<T>(collection, comparer);
            return;
        }

        ReaderWriterLockSlim @lock = rsIlConcurrentSet.GetLock();
        @lock.EnterReadLock();
        try
        {
            HashSet<T>? otherCollection = rsIlConcurrentSet.GetSet();
            if (otherCollection is not null)
            {
                // The copy uses the comparer passed here, not the source's, and a null comparer
                // means the default comparer of T. Elements that were distinct under the source's
                // comparer can merge into one, so the copy may hold fewer elements.
                set = new HashSet<T>(otherCollection, comparer);
                return;
            }

            var enumerator = otherCollection!.GetEnumerator();
            otherCollection = new HashSet<T>(comparer);
            try
            {
                while (enumerator.MoveNext())
                {
                    var i = enumerator.Current;
                    if (i is not null)
                    {
                        otherCollection.Add(i);
                    }
                }
            }
            finally
            {
                enumerator.Dispose();
            }
            set = otherCollection;
        }
        finally
        {
            // The source's read lock is released on every path out of the try block, including the
            // early return above.
            @lock.ExitReadLock();
        }
    }

    #endregion

    #region Properties

    /// <summary>
    /// Read under the read lock, so it never observes the count while a writer is mid-change. The
    /// value can be stale as soon as the lock is released.
    /// </summary>
    public override int Count
    {
        get
        {
            ReaderWriterLockSlim @lock = GetLock();
            @lock.EnterReadLock();
            try
            {
                return set.Count;
            }
            finally
            {
                @lock.ExitReadLock();
            }
        }
    }
    bool ICollection<T>.IsReadOnly
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => false;
    }
    /// <summary>
    /// Read without the lock: the field is readonly, and a HashSet's comparer is fixed when the
    /// HashSet is built, so no writer can change it.
    /// </summary>
    public IEqualityComparer<T> Comparer
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => set.Comparer;
    }
    /// <summary>
    /// Both ICollection synchronization members throw InvalidOperationException instead of
    /// returning a value, so lock(SyncRoot) patterns can't be used with this set.
    /// </summary>
    object ICollection.SyncRoot
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => throw new InvalidOperationException();
    }
    bool ICollection.IsSynchronized
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => throw new InvalidOperationException();
    }

    #endregion

    #region Get Hash Set

    /// <summary>
    /// Returns the inner HashSet directly without taking any lock. The copy constructor reads it
    /// only while holding the read lock from GetLock.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override HashSet<T> GetSet() => set;

    #endregion

    #region Enumerator

    /// <summary>
    /// Creating the enumerator acquires the read lock. A foreach over the set therefore blocks
    /// writers until the loop ends and disposes the enumerator.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Enumerator GetEnumerator() => new(this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    protected override IEnumerator<T> GetEnumeratorImpl() => GetEnumerator();
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public partial struct Enumerator : IEnumerator<T>
    {
        /// <summary>
        /// Wraps the read-locked ReaderWriterLockSlim. Dispose reaches the lock through the Lock
        /// property to release it, and Verify uses it to check ownership.
        /// </summary>
        private readonly CriticalFinalizerReaderLock r;
        /// <summary>
        /// Enumerates the inner HashSet directly. It is valid only while the held read lock keeps
        /// writers out.
        /// </summary>
        private HashSet<T>.Enumerator e;
        /// <summary>
        /// Set at the start of Dispose, so a second Dispose returns at once and Verify rejects any
        /// further use.
        /// </summary>
        private bool disposed;

        #region Constructors

        /// <summary>
        /// Enters the read lock before creating the inner enumerator and keeps it on success. On
        /// failure it disposes whatever was created, releases the lock, resets this struct to
        /// default and rethrows.
        /// </summary>
        [SkipLocalsInit]
        public Enumerator(RsIlConcurrentSet<T> set)
        {
            // Fields are left unassigned here; each one is set explicitly in the try block below.
            Unsafe.SkipInit(out this);
            bool enumeratorCreated;
            var @lock = set.GetLock();
            // Records whether the inner enumerator exists, so the failure path disposes it only
            // when GetEnumerator succeeded.
            enumeratorCreated = false;
            @lock.EnterReadLock();
            try
            {
                e = set.set.GetEnumerator();
                enumeratorCreated = true;
                r = new CriticalFinalizerReaderLock(@lock);
                disposed = false;
            }
            catch (Exception e)
            {
                // Collects the original exception plus any raised by each cleanup step. The nested
                // finally blocks let every later step still run after an earlier one fails.
                ListBuilder<Exception> errors = new(e);
                CriticalFinalizerReaderLock? readerLock = null;
                try
                {
                    try
                    {
                        if (enumeratorCreated)
                        {
                            this.e.Dispose();
                        }
                    }
                    catch (Exception e1)
                    {
                        errors.Add(e1);
                    }
                    finally
                    {
                        try
                        {
                            // Releases the read lock taken above, since no working enumerator will
                            // exist to release it in Dispose.
                            @lock.ExitReadLock();
                        }
                        catch (Exception e2)
                        {
                            errors.Add(e2);
                        }
                        finally
                        {
                            try
                            {
                                readerLock = r;
                            }
                            catch (Exception e3)
                            {
                                errors.Add(e3);
                            }
                            finally
                            {
                                try
                                {
                                    // Clears every field, so the partly built struct holds no
                                    // inner enumerator or lock reference.
                                    this = default;
                                }
                                catch (Exception e4)
                                {
                                    errors.Add(e4);
                                }
                                finally
                                {
                                    try
                                    {
                                        // Suppresses finalization of the lock wrapper captured
                                        // before the clear, if one was created.
                                        if (readerLock is not null) GC.SuppressFinalize(readerLock);
                                    }
                                    catch (Exception e5)
                                    {
                                        errors.Add(e5);
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // If only GetEnumerator threw, errors holds one exception and it is rethrown
                    // as is. If ExitReadLock also threw, both go into an AggregateException.
                    throw errors.count == 1 ? errors.elem! : new AggregateException(errors.ToArray());
                }
            }
        }

        #endregion

        #region Helper

        /// <summary>
        /// Guards MoveNext, Reset and Current. A disposed enumerator throws
        /// ObjectDisposedException; otherwise the calling thread must hold the read lock, or
        /// SynchronizationLockException is thrown. IsReadLockHeld reports only the current thread's
        /// ownership, so using the enumerator from a thread other than the one that created it
        /// throws.
        /// </summary>
        private readonly void Verify()
        {
            if (disposed) Throw.ObjectDisposedException_Type<Enumerator>();
            else if (r.Lock.IsReadLockHeld) return;
            throw Error.SynchronizationLockException();
        }

        #endregion

        #region Move next

        public bool MoveNext()
        {
            Verify();
            return e.MoveNext();
        }

        /// <summary>
        /// Restarts the inner enumerator in place; the read lock stays held.
        /// </summary>
        public void Reset()
        {
            Verify();
            Internal2.Reset<HashSet<T>.Enumerator, T>(ref e);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// The first call marks the enumerator disposed, disposes the inner enumerator, then
        /// releases the read lock. The nested finally blocks still release the lock and suppress
        /// finalization even if the inner Dispose throws. Later calls return at once.
        /// </summary>
        [SkipLocalsInit]
        public void Dispose()
        {
            ref bool b = ref disposed;
            if(b) return;
            try
            {
                b = true;
            }
            finally
            {
                try
                {
                    e.Dispose();
                }
                finally
                {
                    var @lock = r;
                    try
                    {
                        var localSlim = @lock.Lock;
                        // Exits only when this thread holds a read lock, since ExitReadLock
                        // without one would throw SynchronizationLockException.
                        if(localSlim.IsReadLockHeld) localSlim.ExitReadLock();
                    }
                    finally
                    {
                        // Finalization of the lock wrapper is suppressed once the lock has been
                        // handled.
                        GC.SuppressFinalize(@lock);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Checked by Verify like MoveNext, so reading Current after Dispose throws instead of
        /// returning a value from the inner enumerator.
        /// </summary>
        public T Current
        {
            get
            {
                Verify();
                return e.Current;
            }
        }

        object IEnumerator.Current => Current!;

        #endregion
    }


    #endregion

    #region Modifications

    /// <summary>
    /// Returns false when an element equal under Comparer is already present. In that case the set
    /// keeps the stored element, not item.
    /// </summary>
    public bool Add(T item)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            return set.Add(item);
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// The lookup and the insert run under one write lock, so no other thread can add an equal
    /// element between them. It returns true with actualValue set to the stored element when one
    /// exists; otherwise it adds item and returns false with actualValue left at default. Example:
    /// with a case-insensitive comparer holding "Key", GetOrAdd("KEY") returns true and actualValue
    /// "Key".
    /// </summary>
    [SkipLocalsInit]
    public bool GetOrAdd(T item, out T actualValue)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            if (set.TryGetValue(item, out actualValue))
            {
                return true;
            }

            set.Add(item);
            return false;
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }
    
    /// <summary>
    /// The explicit ICollection&lt;T&gt;.Add discards the bool result of Add.
    /// </summary>
    void ICollection<T>.Add(T item) => Add(item);

    [SkipLocalsInit]
    public void Clear()
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            set.Clear();
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Takes the write lock because trimming rebuilds the inner storage.
    /// </summary>
    [SkipLocalsInit]
    public void TrimExcess()
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            set.TrimExcess();
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    public bool Remove(T item)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            return set.Remove(item);
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }


    /// <summary>
    /// The lookup and the removal share one write lock, so actualValue is exactly the element
    /// removed. On a miss it returns false and actualValue is default.
    /// </summary>
    [SkipLocalsInit]
    public bool GetAndRemove(T item, out T actualValue)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            if (!set.TryGetValue(item, out actualValue))
            {
                return false;
            }

            set.Remove(item);
            return true;
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// match runs once per element while the write lock is held, and other threads wait for the
    /// whole pass. If match calls back into this set on the same thread, the lock throws
    /// LockRecursionException unless it was built to allow recursion.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [SkipLocalsInit]
    public int RemoveWhere(Predicate<T> match)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            return set.RemoveWhere(match);
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Returns the stored element equal to equalValue, which may be a different object when
    /// Comparer treats distinct objects as equal. The read lock lets many lookups run at once.
    /// </summary>
    [SkipLocalsInit]
    public bool TryGetValue(T equalValue, out T actualValue)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            return set.TryGetValue(equalValue, out actualValue);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Looks up the stored element under the read lock, converts it to a lock object and enters
    /// that object's monitor before releasing the read lock.
    /// </summary>
    [SkipLocalsInit]
    public bool TryGetValueAndEnter<TEnter>(T equalValue, out T actualValue, Converter<T, TEnter> converter, ref TEnter? lockObj) where TEnter : class
    {
        // Checked before the read lock is taken, so a null converter throws without touching the
        // lock.
        if (converter is null)
        {
            Throw.ArgumentNullException(ThrowArg.converter);
        }
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        bool result;
        try
        {
            result = set.TryGetValue(equalValue, out actualValue);
            if (result)
            {
                TEnter converted = converter.Invoke(actualValue);
                lockObj = converted;
                // Monitor.Enter runs before the read lock is released, so no writer can remove the
                // element between the lookup and taking its monitor. Writers of this set wait
                // while Monitor.Enter blocks.
                Monitor.Enter(converted);
            }
        }
        finally
        {
            @lock.ExitReadLock();
        }

        // On true the caller owns the monitor on lockObj and must call Monitor.Exit on it. On
        // false, lockObj is left unchanged.
        return result;
    }

    [SkipLocalsInit]
    public bool Contains(T item)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            return set.Contains(item);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// The read lock keeps the element count stable during the copy. HashSet.CopyTo throws if the
    /// array lacks room from arrayIndex onward.
    /// </summary>
    public void CopyTo(T[] array, int arrayIndex)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            set.CopyTo(array, arrayIndex);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Only a T[] is accepted. Any other array is passed to Throw.New with InvalidCastException
    /// before any lock is taken.
    /// </summary>
    void ICollection.CopyTo(Array array, int arrayIndex)
    {
        if (array is not T[] arra)
        {
            Throw.New<InvalidCastException>();
            return;
        }
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            set.CopyTo(arra, arrayIndex);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Holds this set's write lock. When other is also a concurrent set, a copy taken under its read
    /// lock is merged, and the copy's read lock is held as well. Other enumerables are read without
    /// any locking.
    /// </summary>
    public void UnionWith(IEnumerable<T> other)
    {
        // Another concurrent set is first copied under its own read lock alone: waiting for it
        // while holding this set's write lock would deadlock two sets merged into each other.
        if (other is RsIlConcurrentSet<T> concurrentOther) other = new RsIlConcurrentSet<T>(concurrentOther, concurrentOther.Comparer);
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            // After the copy above, a concurrent other is always the fresh copy, which no other
            // thread can reach, so taking its read lock below never waits.
            if (other is not RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                // A plain enumerable is enumerated while this set's write lock is held.
                set.UnionWith(other);
                return;
            }
            
            ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
            @lock2.EnterReadLock();
            try
            {
                set.UnionWith(rsIlConcurrentSet.set);
            }
            finally
            {
                @lock2.ExitReadLock();
            }
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Same locking scheme as UnionWith: a write lock on this set, and a concurrent set other is
    /// copied first.
    /// </summary>
    public void IntersectWith(IEnumerable<T> other)
    {
        // A concurrent other is copied before the write lock is taken, as in UnionWith.
        if (other is RsIlConcurrentSet<T> concurrentOther) other = new RsIlConcurrentSet<T>(concurrentOther, concurrentOther.Comparer);
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            if (other is not RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                set.IntersectWith(other);
                return;
            }
            
            ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
            @lock2.EnterReadLock();
            try
            {
                set.IntersectWith(rsIlConcurrentSet.set);
            }
            finally
            {
                @lock2.ExitReadLock();
            }
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Uses the same locking as UnionWith. A concurrent other is copied under its own read lock
    /// first, then matching elements are removed from this set under its write lock.
    /// </summary>
    public void ExceptWith(IEnumerable<T> other)
    {
        if (other is RsIlConcurrentSet<T> concurrentOther) other = new RsIlConcurrentSet<T>(concurrentOther, concurrentOther.Comparer);
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            if (other is not RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                set.ExceptWith(other);
                return;
            }
            
            ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
            @lock2.EnterReadLock();
            try
            {
                set.ExceptWith(rsIlConcurrentSet.set);
            }
            finally
            {
                @lock2.ExitReadLock();
            }
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Keeps the elements found in exactly one of the two sets: with this = {1,2} and other =
    /// {2,3}, the result is {1,3}. Locking matches UnionWith.
    /// </summary>
    public void SymmetricExceptWith(IEnumerable<T> other)
    {
        if (other is RsIlConcurrentSet<T> concurrentOther) other = new RsIlConcurrentSet<T>(concurrentOther, concurrentOther.Comparer);
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterWriteLock();
        try
        {
            if (other is not RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                set.SymmetricExceptWith(other);
                return;
            }
            
            ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
            @lock2.EnterReadLock();
            try
            {
                set.SymmetricExceptWith(rsIlConcurrentSet.set);
            }
            finally
            {
                @lock2.ExitReadLock();
            }
        }
        finally
        {
            @lock.ExitWriteLock();
        }
    }

    /// <summary>
    /// Holds this set's read lock, then a concurrent other's read lock, so neither set changes
    /// during the comparison. Because both locks are read locks, other readers of either set are
    /// not blocked.
    /// </summary>
    public bool IsSubsetOf(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.IsSubsetOf(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            return set.IsSubsetOf(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Takes the same two read locks as IsSubsetOf. Example: {1,2,3} is a superset of {1,3} and
    /// also of itself.
    /// </summary>
    public bool IsSupersetOf(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.IsSupersetOf(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            return set.IsSupersetOf(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Proper means strictly larger: {1,2,3} is a proper superset of {1,3} but not of {1,2,3}.
    /// </summary>
    public bool IsProperSupersetOf(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.IsProperSupersetOf(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            return set.IsProperSupersetOf(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Strictly smaller counterpart of IsSubsetOf: {1,3} is a proper subset of {1,2,3}, but {1,2,3}
    /// is not a proper subset of itself.
    /// </summary>
    public bool IsProperSubsetOf(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.IsProperSubsetOf(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            return set.IsProperSubsetOf(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// True as soon as one element is shared: {1,2} and {2,5} overlap through 2.
    /// </summary>
    public bool Overlaps(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.Overlaps(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            // A non-concurrent other is enumerated under this set's read lock only.
            return set.Overlaps(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    /// <summary>
    /// Compares contents under this set's comparer, ignoring order and duplicates in other: {1,2}
    /// equals the sequence 2, 1, 1.
    /// </summary>
    public bool SetEquals(IEnumerable<T> other)
    {
        ReaderWriterLockSlim @lock = GetLock();
        @lock.EnterReadLock();
        try
        {
            if (other is RsIlConcurrentSet<T> rsIlConcurrentSet)
            {
                ReaderWriterLockSlim @lock2 = rsIlConcurrentSet.GetLock();
                @lock2.EnterReadLock();
                try
                {
                    return set.SetEquals(rsIlConcurrentSet.set);
                }
                finally
                {
                    @lock2.ExitReadLock();
                }
            }
            return set.SetEquals(other);
        }
        finally
        {
            @lock.ExitReadLock();
        }
    }

    #endregion
}

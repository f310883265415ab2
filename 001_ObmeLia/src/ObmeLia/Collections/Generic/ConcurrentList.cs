using ObmeLia.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Runtime;
using System.Runtime.CompilerServices;
using static ObmeLia.Collections.Generic.ConcurrentCollectionHelpers;

namespace ObmeLia.Collections.Generic;

/// <summary>
/// The list of <typeparamref name="T"/> with thread support for synchronization.<para>
/// Represents a strongly typed list of objects that can be accessed by index. Provides methods to search, sort, and manipulate lists.</para>
/// </summary>
public class ConcurrentList<T> : IList<T>, System.Collections.IList, IConcurrentList<T>, IConcurrentListBase, ObmeLia.Collections.IConcurrentList
{
    private readonly ReaderWriterLockSlim l;
    private readonly List<T> list;

    /// <summary>
    /// The timeout in milliseconds for the lock to be obtained. If the lock cannot be obtained within the timeout,
    /// the operation proceeds without holding the lock.
    /// </summary>
    [InterlockedField] private int millisecondsTimeout;

    /// <summary>
    /// The timeout in milliseconds for the lock to be obtained. If the lock cannot be obtained within the timeout,
    /// the operation proceeds without holding the lock.
    /// </summary>
    public int MillisecondsTimeout
    {
        // The timeout is read with an interlocked read, so each operation sees one whole value
        // even while another thread is replacing it.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => millisecondsTimeout.InterlockedRead();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set => Interlocked.Exchange(ref millisecondsTimeout, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConcurrentList{T}"/> class.
    /// </summary>
    public ConcurrentList()
    {
        // The list and the lock are owned by this instance for its whole life; neither is ever
        // reassigned after construction.
        list = [];
        l = new();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConcurrentList{T}"/> class.
    /// </summary>
    /// <param name="list">
    /// The list to be first added to the new <see cref="ConcurrentList{T}"/>. 
    /// If <see langword="null"/>, a new list will be initialized instead.
    /// </param>
    public ConcurrentList(List<T>? list)
    {
        // The caller's list is used as is, without a copy, so any code still holding a reference
        // to it can change it without taking this lock.
        this.list = list ?? [];
        l = new();
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConcurrentList{T}"/> class, with the
    /// <paramref name="recursionPolicy"/> of the newly created <see cref="ReaderWriterLockSlim"/>.
    /// </summary>
    /// <param name="list">
    /// The list to be first added to the new <see cref="ConcurrentList{T}"/>. 
    /// If <see langword="null"/>, a new list will be initialized instead.
    /// </param>
    /// <param name="recursionPolicy">
    /// One of the enumeration values that specifies the lock recursion policy of the new 
    /// <see cref="ReaderWriterLockSlim"/>.
    /// </param>
    public ConcurrentList(List<T>? list, LockRecursionPolicy recursionPolicy)
    {
        this.list = list ?? [];
        // With a recursion policy that allows recursion, the same thread may re-enter; by default,
        // nested entry on one thread throws.
        l = new(recursionPolicy);
    }

    /// <summary>
    /// Returns the underlying <see cref="ReaderWriterLockSlim"/> supporting this instance.
    /// </summary>
    /// <returns>Returns the underlying <see cref="ReaderWriterLockSlim"/> supporting this instance.</returns>
    [return: NotNull]
    public ReaderWriterLockSlim GetLock() => l;

    /// <summary>
    /// Returns the underlying <see cref="List{T}"/> supporting this instance.
    /// </summary>
    /// <returns>Returns the underlying <see cref="List{T}"/> supporting this instance.</returns>
    [return: NotNull]
    public List<T> GetList() => list;

    /// <summary>
    /// This explicit interface member hands out the same unguarded inner list as GetList().
    /// </summary>
    [return: NotNull]
    IList<T> IConcurrentList<T>.GetList() => GetList();

    [return: NotNull]
    System.Collections.IList ObmeLia.Collections.IConcurrentList.GetList() => GetList();

    /// <summary>
    /// Returns an enumerator that iterates through the list.
    /// </summary>
    /// <returns>An enumerator for the list.</returns>
    [return: NotNull]
    public Enumerator GetEnumerator() => new(this);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Gets the number of elements contained in the list. Does not include the capacity.
    /// </summary>
    public int Count
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            // When the timeout runs out, TryEnterReadLock returns false and the read goes ahead
            // without the lock, so the count can be stale or torn under concurrent writes.
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return GetList().Count;
            }
            finally
            {
                // The lock is released only if it was actually taken; releasing a lock that was
                // never entered would throw.
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// Gets or sets the capacity of inner array of this instance.
    /// </summary>
    public int Capacity
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return GetList().Capacity;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
        [SkipLocalsInit]
        set
        {
            var l = GetLock();
            // When the timeout runs out, the capacity change proceeds without exclusion from other
            // readers or writers.
            var lockWasTaken = l.TryEnterWriteLock(MillisecondsTimeout);
            try
            {
                GetList().Capacity = value;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitWriteLock();
            }
        }
    }

    /// <summary>
    /// Gets or sets the item at the specified index of this instance.
    /// </summary>
    public T this[int index]
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            // Any indexing error is raised by the inner list while the lock is held; the finally
            // block still releases it.
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return GetList()[index];
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
        [SkipLocalsInit]
        set
        {
            var l = GetLock();
            // When the timeout runs out, the element write proceeds without the write lock.
            var lockWasTaken = l.TryEnterWriteLock(MillisecondsTimeout);
            try
            {
                GetList()[index] = value;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitWriteLock();
            }
        }
    }
    object? System.Collections.IList.this[int index] 
    {
        get => this[index]; 
        set
        {
            // A null value is rejected only when T cannot hold null; in every other case the cast
            // below decides.
            Throw.IfNullAndNullsAreIllegalThenThrow<T>(value, ThrowArg.value);
            try
            {
                // A wrong type surfaces as an InvalidCastException from the cast and is turned
                // into an ArgumentException.
                this[index] = (T)value!;
            }
            catch (InvalidCastException)
            {
                throw Error.ArgumentException_WrongValueType<T>(value);
            }
        }
    }
    bool System.Collections.IList.IsFixedSize
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                // Each of these pass-through properties takes the same read lock with a timeout,
                // even though the inner list's answer to them does not change.
                return ((System.Collections.IList)GetList()).IsFixedSize;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }
    bool System.Collections.IList.IsReadOnly
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return ((System.Collections.IList)GetList()).IsReadOnly;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }
    bool ICollection<T>.IsReadOnly
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return ((ICollection<T>)GetList()).IsReadOnly;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }
    bool System.Collections.ICollection.IsSynchronized
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                return ((System.Collections.ICollection)GetList()).IsSynchronized;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }
    object System.Collections.ICollection.SyncRoot
    {
        [SkipLocalsInit]
        get
        {
            var l = GetLock();
            var lockWasTaken = l.TryEnterReadLock(MillisecondsTimeout);
            try
            {
                // This returns the inner list's SyncRoot, which is a different object from this
                // class's lock; locking on it does not exclude this class's members.
                return ((System.Collections.ICollection)GetList()).SyncRoot;
            }
            finally
            {
                if (lockWasTaken)
                    l.ExitReadLock();
            }
        }
    }

    /// <summary>
    /// Adds an object to the end of this list.
    /// </summary>
    /// <param name="item">The object to be added to the end of this list. The value can be null.</param>
    [SkipLocalsInit]
    public void Add(T item)
    {
        var l = GetLock();
        // Unlike the indexer and the properties, mutating methods wait for the lock with no
        // timeout.
        l.EnterWriteLock();
        try
        {
            GetList().Add(item);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }
    [SkipLocalsInit]
    int System.Collections.IList.Add(object? item)
    {
        // This check runs before the lock is taken, so a null that T cannot hold is rejected
        // without blocking.
        Throw.IfNullAndNullsAreIllegalThenThrow<T>(item, ThrowArg.item);
        int index;
        List<T> list;
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            list = GetList();
            try
            {
                // The cast happens inside the write lock; if it fails, the list is left unchanged
                // and the lock is still released by the outer finally block.
                list.Add((T)item!);
            }
            catch (InvalidCastException)
            {
                Throw.ArgumentException_WrongValueType<T>(item);
            }
            // The index is read while the write lock is still held, so it is the slot just filled,
            // for example Count 5 gives index 4.
            index = list.Count - 1;
        }
        finally
        {
            l.ExitWriteLock();
        }
        return index;
    }

    /// <summary>
    /// Adds the elements of the specified collection to the end of this list.
    /// </summary>
    /// <param name="collection">
    /// The collection whose elements should be added to the end of the <see cref="List{T}"/>.
    /// The collection itself cannot be null, but it can contain elements that are null, 
    /// if type T is a reference type.
    /// </param>
    [SkipLocalsInit]
    public void AddRange(IEnumerable<T> collection)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            // The source collection is enumerated while the write lock is held; if it is this same
            // instance, its enumerator asks for a read lock on the same thread, which the default
            // lock policy rejects.
            GetList().AddRange(collection);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Removes all elements from this list.
    /// </summary>
    [SkipLocalsInit]
    public void Clear()
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Clear();
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Determines whether this list contains a specific value.
    /// </summary>
    /// <returns>Returns <see langword="true"/> if the specified value is found; otherwise, <see langword="false"/>.</returns>
    [SkipLocalsInit]
    public bool Contains(T item)
    {
        bool res;
        var l = GetLock();
        // User callbacks such as predicates, converters and actions run while the read lock is
        // held, so a callback that writes to this list on the same thread will fail to get the
        // write lock.
        l.EnterReadLock();
        try
        {
            res = GetList().Contains(item);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    bool System.Collections.IList.Contains(object? item) 
        => Memory.Unsafe.IsCompatibleObject<T>(item) && Contains((T)item!);

    /// <summary>
    /// Converts the elements in this instance to a new List of another type, using the specified converter function.
    /// </summary>
    /// <param name="converter">
    /// A System.Converter`2 delegate that converts each element from one type to another type.
    /// </param>
    /// <typeparam name="TOutput">
    /// The type of the elements of the target array.
    /// </typeparam>
    /// <returns>
    /// A new <see cref="List{T}"/> of the target type containing the converted elements from the source <see cref="List{T}"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// converter is <see langword="null"/>.
    /// </exception>
    [SkipLocalsInit]
    public List<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter)
    {
        List<TOutput> res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().ConvertAll(converter);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Copies the entire <see cref="List{T}"/> to a compatible one-dimensional
    /// <paramref name="array"/>, starting at the beginning of the target array.
    /// </summary>
    /// <param name="array">
    ///  The one-dimensional <see cref="Array"/> that is the destination of the elements
    /// copied from this instance. The <see cref="Array"/> must have zero-based indexing.
    /// </param>
    /// <exception cref="ArgumentNullException">The <paramref name="array"/> is null.</exception>
    /// <exception cref="ArgumentException">
    /// The <paramref name="array"/> is multidimensional.<para>-or-</para>
    /// The number of elements in the source <see cref="List{T}"/> is greater than the number of elements that
    /// <paramref name="array"/> can contain.<para>-or-</para>
    /// Type <typeparamref name="T"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.
    /// </exception>
    [SkipLocalsInit]
    public void CopyTo(T[] array)
    {
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            GetList().CopyTo(array);
        }
        finally
        {
            l.ExitReadLock();
        }
    }

    /// <summary>
    /// Copies the entire <see cref="List{T}"/> to a compatible one-dimensional
    /// <paramref name="array"/>, starting at the specified index of the
    /// target array.<para>
    /// To copy only a range of elements from the source <see cref="List{T}"/> use the
    /// <see cref="CopyTo(int, T[], int, int)"/> or the
    /// <see cref="GetRange(int, int)"/> method.</para>
    /// </summary>
    /// <param name="array">
    /// The one-dimensional <see cref="Array"/> that is the destination of the elements
    /// copied from this instance. The <see cref="Array"/> must have zero-based indexing.
    /// </param>
    /// <param name="arrayIndex">
    /// The zero-based index in the target array at which copying begins.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// The <paramref name="array"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The <paramref name="array"/> is multidimensional.<para>-or-</para>
    /// The number of elements in the source <see cref="List{T}"/> is greater than the
    /// available space from <paramref name="arrayIndex"/> to the end of the destination
    /// <paramref name="array"/>.<para>-or-</para>
    /// Type <typeparamref name="T"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.
    /// </exception>
    [SkipLocalsInit]
    public void CopyTo(T[] array, int arrayIndex)
    {
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            GetList().CopyTo(array, arrayIndex);
        }
        finally
        {
            l.ExitReadLock();
        }
    }
    void System.Collections.ICollection.CopyTo(Array array, int arrayIndex)
    {
        // A null array passes this check and is rejected by the type check below.
        if (array is not null and { Rank: not 1 })
            Throw.ArgumentException_RankMultiDimNotSupported();

        // Only non-T[] arrays need the element-type check; a T[] goes straight to the copy.
        if (array is not T[])
        {
            // The element type is checked for assignability with T; if that check passes for an
            // array that is not actually a T[], the cast below can still fail.
            if (array is null || !TypeOf<T>.Value.IsAssignableFrom(array.GetType().GetElementType()))
                Throw.ArgumentException_IncompatibleArrayType();
        }
        CopyTo((T[])array, arrayIndex);
    }

    /// <summary>
    /// Copies a range of elements from the <see cref="List{T}"/> to a compatible one-dimensional
    /// <paramref name="array"/>, starting at the specified index of the target array.
    /// </summary>
    /// <param name="index">
    /// The zero-based index in the source <see cref="List{T}"/> at which copying begins.
    /// </param>
    /// <param name="array">
    /// The one-dimensional <see cref="Array"/> that is the destination of the elements
    /// copied from this instance. The <see cref="Array"/> must have zero-based indexing.
    /// </param>
    /// <param name="arrayIndex">
    /// The zero-based index in the target array at which copying begins.
    /// </param>
    /// <param name="count">
    /// The number of elements to copy.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// The <paramref name="array"/> is null.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The <paramref name="array"/> is multidimensional.<para>-or-</para>
    /// The number of elements from <paramref name="index"/> to the end of the source
    /// <see cref="List{T}"/> is greater than the available space from 
    /// <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/>.
    /// <para>-or-</para>
    /// Type <typeparamref name="T"/> cannot be cast automatically to the type of the destination <paramref name="array"/>.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="arrayIndex"/> is less than 0.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.
    /// </exception>
    [SkipLocalsInit]
    public void CopyTo(int index, T[] array, int arrayIndex, int count)
    {
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            GetList().CopyTo(index, array, arrayIndex, count);
        }
        finally
        {
            l.ExitReadLock();
        }
    }

    /// <summary>
    /// Determines whether the <see cref="List{T}"/> contains elements that match the conditions
    /// defined by the specified predicate.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the elements to search for.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if the <see cref="List{T}"/> contains one or more elements that match the
    /// conditions defined by the specified predicate; otherwise, <see langword="false"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public bool Exists(Predicate<T> match)
    {
        bool res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().Exists(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the first
    /// occurrence within the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The first element that matches the conditions defined by the specified predicate, if found; otherwise, the
    /// default value for type T.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public T? Find(Predicate<T> match)
    {
        T? res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().Find(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Retrieves all the elements that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the elements to search for.
    /// </param>
    /// <returns>
    /// A <see cref="List{T}"/> containing all the elements that match the conditions defined by the specified
    /// predicate, if found; otherwise, an empty <see cref="List{T}"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public List<T> FindAll(Predicate<T> match)
    {
        List<T> res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().FindAll(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence 
    /// within the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of an element that matches the conditions defined by match, if
    /// found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public int FindIndex(Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindIndex(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence 
    /// within the range of elements in the <see cref="List{T}"/> that extends from the specified index
    /// to the last element.
    /// </summary>
    /// <param name="startIndex">
    /// The zero-based starting index of the search.
    /// </param>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of an element that matches the conditions defined by 
    /// <paramref name="match"/> if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="startIndex"/> is outside the range of valid indexes for the 
    /// <see cref="List{T}"/> .
    /// </exception>
    [SkipLocalsInit]
    public int FindIndex(int startIndex, Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindIndex(startIndex, match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the first occurrence 
    /// within the range of elements in the <see cref="List{T}"/> that starts at the specified index and contains the specified number of elements.
    /// </summary>
    /// <param name="startIndex">
    /// The zero-based starting index of the search.
    /// </param>
    /// <param name="count">
    /// The number of elements in the section to search.
    /// </param>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of an element that matches the conditions defined by 
    /// <paramref name="match"/> if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="startIndex"/> is outside the range of valid indexes for the 
    /// <see cref="List{T}"/> .<para>-or-</para>
    /// <paramref name="count"/> is less than 0.<para>-or-</para>
    /// <paramref name="startIndex"/> and <paramref name="count"/> do not specify a valid section 
    /// in the <see cref="List{T}"/> .
    /// </exception>
    [SkipLocalsInit]
    public int FindIndex(int startIndex, int count, Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindIndex(startIndex, count, match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the last
    /// occurrence within the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The last element that matches the conditions defined by the specified predicate, if found; otherwise, the
    /// default value for type T.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public T? FindLast(Predicate<T> match)
    {
        T? res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().FindLast(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last
    /// occurrence within the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of an element that matches the conditions defined by match, if
    /// found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public int FindLastIndex(Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindLastIndex(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last
    /// occurrence within the range of elements in the <see cref="List{T}"/> that extends from the first element to the 
    /// specified index.
    /// </summary>
    /// <param name="startIndex">
    /// The zero-based starting index of the search.
    /// </param>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of an element that matches the conditions defined by 
    /// <paramref name="match"/> if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="startIndex"/> is outside the range of valid indexes for the 
    /// <see cref="List{T}"/> .
    /// </exception>
    [SkipLocalsInit]
    public int FindLastIndex(int startIndex, Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindLastIndex(startIndex, match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for an element that matches the conditions defined by the specified predicate, and returns the zero-based index of the last
    /// occurrence within the range of elements in the <see cref="List{T}"/> that contains the specified number of elements 
    /// and ends at the specified index.
    /// </summary>
    /// <param name="startIndex">
    /// The zero-based starting index of the backward search.
    /// </param>
    /// <param name="count">
    /// The number of elements in the section to search.
    /// </param>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the element to search
    /// for.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of an element that matches the conditions defined by 
    /// <paramref name="match"/> if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="startIndex"/> is outside the range of valid indexes for the 
    /// <see cref="List{T}"/> .<para>-or-</para>
    /// <paramref name="count"/> is less than 0.<para>-or-</para>
    /// <paramref name="startIndex"/> and <paramref name="count"/> do not specify a valid section 
    /// in the <see cref="List{T}"/>
    /// </exception>
    [SkipLocalsInit]
    public int FindLastIndex(int startIndex, int count, Predicate<T> match)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().FindLastIndex(startIndex, count, match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Performs the specified action on each element of the <see cref="List{T}"/>.
    /// </summary>
    /// <param name="action">
    /// The <see cref="Action{T}"/> delegate to perform on each element of the <see cref="List{T}"/>.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="action"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public void ForEach(Action<T> action)
    {
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            GetList().ForEach(action);
        }
        finally
        {
            l.ExitReadLock();
        }
    }

    /// <summary>
    /// Creates a shallow copy of a range of elements in the source <see cref="List{T}"/>.
    /// </summary>
    /// <param name="index">The zero-based <see cref="List{T}"/> index at which the range starts.</param>
    /// <param name="count">The number of elements in the range.</param>
    /// <returns>A shallow copy of a range of elements in the source <see cref="List{T}"/>.</returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> and <paramref name="count"/> do not denote a valid range of elements in the 
    /// <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public List<T> GetRange(int index, int count)
    {
        List<T> res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().GetRange(index, count);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first occurrence within 
    /// the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of item within the entire <see cref="List{T}"/>, 
    /// if found; otherwise, –1.
    /// </returns>
    [SkipLocalsInit]
    public int IndexOf(T item)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().IndexOf(item);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }
    int System.Collections.IList.IndexOf(object? item)
        => Memory.Unsafe.IsCompatibleObject<T>(item) ? IndexOf((T)item!) : -1;

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first 
    /// occurrence within the range of elements in the <see cref="List{T}"/> that extends 
    /// from the specified index to the last element.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <param name="index">
    /// The zero-based starting index of the search.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of item within the range of elements in the 
    /// <see cref="List{T}"/> that extends from index to the last element, if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// index is outside the range of valid indexes for the <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public int IndexOf(T item, int index)
    {
        int _index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            _index = GetList().IndexOf(item, index);
        }
        finally
        {
            l.ExitReadLock();
        }
        return _index;
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the first 
    /// occurrence within the range of elements in the <see cref="List{T}"/> that starts at the 
    /// specified index and contains the specified number of elements.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <param name="index">
    /// The zero-based starting index of the search.
    /// </param>
    /// <param name="count">
    /// The number of elements in the section to search.
    /// </param>
    /// <returns>
    /// The zero-based index of the first occurrence of item within the range of elements in the <see cref="List{T}"/> 
    /// that starts at index and contains count number of elements, if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is outside the range of valid indexes for the <see cref="List{T}"/>.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.<para>-or-</para>
    /// <paramref name="index"/> and <paramref name="count"/> do not specify a valid section in the <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public int IndexOf(T item, int index, int count)
    {
        int _index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            _index = GetList().IndexOf(item, index, count);
        }
        finally
        {
            l.ExitReadLock();
        }
        return _index;
    }

    /// <summary>
    /// Inserts an element into the <see cref="List{T}"/> at the specified index.
    /// </summary>
    /// <param name="index">The zero-based index at which item should be inserted.</param>
    /// <param name="item">The object to insert. The value can be null for reference types.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="index"/> is greater than <see cref="Count"/>.
    /// </exception>
    [SkipLocalsInit]
    public void Insert(int index, T item)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Insert(index, item);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }
    void System.Collections.IList.Insert(int index, object? item)
    {
        // As in Add, a null that T cannot hold is rejected before the lock is entered.
        Throw.IfNullAndNullsAreIllegalThenThrow<T>(item, ThrowArg.item);
        try
        {
            // The cast happens before Insert takes the lock, so a bad type never holds the write
            // lock.
            Insert(index, (T)item!);
        }
        catch (InvalidCastException)
        {
            Throw.ArgumentException_WrongValueType<T>(item);
        }
    }

    /// <summary>
    /// Inserts the elements of a collection into the <see cref="List{T}"/> at the specified index.
    /// </summary>
    /// <param name="index">
    /// The zero-based index at which the new elements should be inserted.
    /// </param>
    /// <param name="collection">
    /// The collection whose elements should be inserted into the <see cref="List{T}"/>.
    /// The collection itself cannot be null, but it can contain elements that are null, 
    /// if type T is a reference type.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="index"/> is greater than <see cref="Count"/>.
    /// </exception>
    [SkipLocalsInit]
    public void InsertRange(int index, IEnumerable<T> collection)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().InsertRange(index, collection);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence within 
    /// the entire <see cref="List{T}"/>.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of item within the entire <see cref="List{T}"/>, if 
    /// found; otherwise, –1.
    /// </returns>
    [SkipLocalsInit]
    public int LastIndexOf(T item)
    {
        int index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            index = GetList().LastIndexOf(item);
        }
        finally
        {
            l.ExitReadLock();
        }
        return index;
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence 
    /// within the range of elements in the <see cref="List{T}"/> that extends from the first 
    /// element to the specified index.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <param name="index">
    /// The zero-based starting index of the search.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of item within the range of elements in the 
    /// <see cref="List{T}"/> that extends from the first element to index, if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// index is outside the range of valid indexes for the <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public int LastIndexOf(T item, int index)
    {
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            // Returning from inside the try block is fine here; the finally block still releases
            // the read lock after the value is computed.
            return GetList().LastIndexOf(item, index);
        }
        finally
        {
            l.ExitReadLock();
        }
    }

    /// <summary>
    /// Searches for the specified object and returns the zero-based index of the last occurrence 
    /// within the range of elements in the <see cref="List{T}"/> that contains the specified 
    /// number of elements and ends at the specified index.
    /// </summary>
    /// <param name="item">
    /// The object to locate in the List. The value can be null for reference types.
    /// </param>
    /// <param name="index">
    /// The zero-based starting index of the backward search.
    /// </param>
    /// <param name="count">
    /// The number of elements in the section to search.
    /// </param>
    /// <returns>
    /// The zero-based index of the last occurrence of item within the range of elements in 
    /// the <see cref="List{T}"/> that contains count number of elements and ends at index, 
    /// if found; otherwise, –1.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is outside the range of valid indexes for the <see cref="List{T}"/>.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.<para>-or-</para>
    /// <paramref name="index"/> and <paramref name="count"/> do not specify a valid section in the <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public int LastIndexOf(T item, int index, int count)
    {
        int _index;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            _index = GetList().LastIndexOf(item, index, count);
        }
        finally
        {
            l.ExitReadLock();
        }
        return _index;
    }

    /// <summary>
    /// Removes the first occurrence of a specific object from this list.
    /// </summary>
    /// <param name="item">The object to remove from the list. The value can be null for reference types.</param>
    /// <returns>
    /// <see langword="true"/> if item was successfully removed from this list; otherwise, <see langword="false"/>. 
    /// This method also returns <see langword="false"/> if item is not found in the original list.
    /// </returns>
    [SkipLocalsInit]
    public bool Remove(T item)
    {
        bool removed;
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            removed = GetList().Remove(item);
        }
        finally
        {
            l.ExitWriteLock();
        }
        return removed;
    }
    void System.Collections.IList.Remove(object? item)
    {
        // An item of an incompatible type is ignored without error, matching the non-generic IList
        // behavior.
        if (Memory.Unsafe.IsCompatibleObject<T>(item))
            Remove((T)item!);
    }

    /// <summary>
    /// Removes all the elements that match the conditions defined by the specified predicate.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions of the elements to remove.
    /// </param>
    /// <returns>
    /// The number of elements removed from this <see cref="List{T}"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public int RemoveAll(Predicate<T> match)
    {
        int count;
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            count = GetList().RemoveAll(match);
        }
        finally
        {
            l.ExitWriteLock();
        }
        return count;
    }

    /// <summary>
    /// Removes the element at the specified index of the <see cref="List{T}"/>.
    /// </summary>
    /// <param name="index">
    /// The zero-based index of the element to remove.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="index"/> is equal to or greater than <see cref="Count"/>.
    /// </exception>
    [SkipLocalsInit]
    public void RemoveAt(int index)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().RemoveAt(index);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Removes a range of elements from the <see cref="List{T}"/>.
    /// </summary>
    /// <param name="index">The zero-based starting index of the range of elements to remove.</param>
    /// <param name="count">The number of elements to remove.</param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> and <paramref name="count"/> do not denote a valid range of elements in the 
    /// <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public void RemoveRange(int index, int count)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().RemoveRange(index, count);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Reverses the order of the elements in the entire <see cref="List{T}"/>.
    /// </summary>
    [SkipLocalsInit]
    public void Reverse()
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Reverse();
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Reverses the order of the elements in the specified range.
    /// </summary>
    /// <param name="index">
    /// The zero-based starting index of the range to reverse.
    /// </param>
    /// <param name="count">
    /// The number of elements in the range to reverse.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> and <paramref name="count"/> do not denote a valid range of elements in the 
    /// <see cref="List{T}"/>.
    /// </exception>
    [SkipLocalsInit]
    public void Reverse(int index, int count)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Reverse(index, count);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="List{T}"/> using the default comparer.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The default comparer <see cref="Comparer{T}.Default"/> cannot find an implementation of the
    /// <see cref="IComparable{T}"/> generic interface or the <see cref="IComparable"/>
    /// interface for type T.
    /// </exception>
    [SkipLocalsInit]
    public void Sort()
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Sort();
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="List{T}"/> using the specified comparer.
    /// </summary>
    /// <param name="comparer">
    /// The <see cref="IComparer{T}"/> implementation to use when comparing elements, or <see langword="null"/> 
    /// to use the default comparer <see cref="Comparer{T}.Default"/>.
    /// </param>
    /// <exception cref="ArgumentException">
    /// The implementation of <paramref name="comparer"/> caused an error during the sort. For example, 
    /// <paramref name="comparer"/> might not return 0 when comparing an item with itself.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// <paramref name="comparer"/> is <see langword="null"/>, and the default comparer 
    /// <see cref="Comparer{T}.Default"/> cannot find implementation of the <see cref="IComparable{T}"/> 
    /// generic interface or the <see cref="IComparable"/> interface for type T.
    /// </exception>
    [SkipLocalsInit]
    public void Sort(IComparer<T> comparer)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Sort(comparer);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Sorts the elements in a range of elements in <see cref="List{T}"/> using the specified comparer.
    /// </summary>
    /// <param name="index">
    /// The zero-based starting index of the range to sort.
    /// </param>
    /// <param name="count">
    /// The number of elements in the range to sort.
    /// </param>
    /// <param name="comparer">
    /// The <see cref="IComparer{T}"/> implementation to use when comparing elements, or <see langword="null"/>
    /// to use the default comparer <see cref="Comparer{T}.Default"/>.
    /// </param>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> is less than 0.<para>-or-</para>
    /// <paramref name="count"/> is less than 0.
    /// </exception>
    /// <exception cref="ArgumentOutOfRangeException">
    /// <paramref name="index"/> and <paramref name="count"/> do not denote a valid range of elements in the 
    /// <see cref="List{T}"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The implementation of <paramref name="comparer"/> caused an error during the sort. For example, 
    /// <paramref name="comparer"/> might not return 0 when comparing an item with itself.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// <paramref name="comparer"/> is <see langword="null"/>, and the default comparer 
    /// <see cref="Comparer{T}.Default"/> cannot find implementation of the <see cref="IComparable{T}"/> 
    /// generic interface or the <see cref="IComparable"/> interface for type T.
    /// </exception>
    [SkipLocalsInit]
    public void Sort(int index, int count, IComparer<T> comparer)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Sort(index, count, comparer);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Sorts the elements in the entire <see cref="List{T}"/> using the specified <see cref="Comparison{T}"/>.
    /// </summary>
    /// <param name="comparison">
    /// The <see cref="Comparison{T}"/> to use when comparing elements.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="comparison"/> is <see langword="null"/>.
    /// </exception>
    /// <exception cref="ArgumentException">
    /// The implementation of <paramref name="comparison"/> caused an error during the sort. For example, 
    /// <paramref name="comparison"/> might not return 0 when comparing an item with itself.
    /// </exception>
    [SkipLocalsInit]
    public void Sort(Comparison<T> comparison)
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            GetList().Sort(comparison);
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Copies the elements of this <see cref="List{T}"/> to a new <typeparamref name="T"/> array.
    /// </summary>
    /// <returns>An array containing copies of the elements of this instance.</returns>
    [SkipLocalsInit]
    public T[] ToArray()
    {
        T[] res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().ToArray();
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Sets the capacity to the actual number of elements in the <see cref="List{T}"/>, if that number
    /// is less than a threshold value.
    /// </summary>
    [SkipLocalsInit]
    public void TrimExcess()
    {
        var l = GetLock();
        l.EnterWriteLock();
        try
        {
            // The write lock is used because trimming reallocates the inner array.
            GetList().TrimExcess();
        }
        finally
        {
            l.ExitWriteLock();
        }
    }

    /// <summary>
    /// Determines whether every element in the <see cref="List{T}"/> matches the conditions
    /// defined by the specified predicate.
    /// </summary>
    /// <param name="match">
    /// The <see cref="Predicate{T}"/> delegate that defines the conditions to check against
    /// the elements.
    /// </param>
    /// <returns>
    /// <see langword="true"/> if every element in the <see cref="List{T}"/> matches the
    /// conditions defined by the specified predicate; otherwise, <see langword="false"/>. If the list
    /// has no elements, the return value is <see langword="true"/>.
    /// </returns>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="match"/> is null.
    /// </exception>
    [SkipLocalsInit]
    public bool TrueForAll(Predicate<T> match)
    {
        bool res;
        var l = GetLock();
        l.EnterReadLock();
        try
        {
            res = GetList().TrueForAll(match);
        }
        finally
        {
            l.ExitReadLock();
        }
        return res;
    }

    /// <summary>
    /// Enumerates the elements of a <see cref="ConcurrentList{T}"/>.
    /// </summary>
    public struct Enumerator : IEnumerator<T>
    {
        /// <summary>
        /// <inheritdoc cref="Collections.Generic.List{T}" path="/exception[@cref='InvalidOperationException']"/>
        /// </summary>
        private void Verify()
        {
            // The enumerator is usable only before Dispose, and only while the calling thread
            // still holds the read lock.
            if (!disposed)
            {
                // The read-lock check is per thread, so using the enumerator on a thread other
                // than the one that created it fails here.
                if (r.Lock.IsReadLockHeld) return;
            }
            else Throw.ObjectDisposedException_Type<Enumerator>();
            // This is reached only when the enumerator is not disposed but the current thread does
            // not hold the read lock.
            throw Error.SynchronizationLockException();
        }

        private readonly CriticalFinalizerReaderLock r;

        /// <summary>
        /// Enumerator.
        /// </summary>
        private List<T>.Enumerator e;

        /// <summary>
        /// Disposed.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initializes an instance of <see cref="ConcurrentList{T}.Enumerator"/>.
        /// </summary>
        /// <param name="list">The list to enumerate.</param>
        [SkipLocalsInit]
        public Enumerator(ConcurrentList<T> list)
        {
            // The read lock is taken here and, on success, stays held for the whole life of the
            // enumerator; it is released only by Dispose, so an enumerator that is never disposed
            // keeps writers blocked on this thread's lock.
            var ls = list.GetLock();
            var enumeratorCreated = false;
            ls.EnterReadLock();
            try
            {
                // The inner List enumerator is created while the read lock is held, so no writer
                // can change the list between this point and Dispose on the same thread's lock.
                e = list.list.GetEnumerator();
                // This flag records that the inner enumerator exists, so the failure path disposes
                // it only when it was actually created.
                enumeratorCreated = true;
                // The lock is wrapped so that a finalizer can still reach it if the enumerator is
                // dropped without Dispose.
                r = new(ls);
                disposed = false;
            }
            catch (Exception ex)
            {
                // Every exception raised while unwinding is collected here, so a failure in one
                // cleanup step does not hide the first exception or skip the steps after it.
                ListBuilder<Exception> exceptions = new(ex);
                CriticalFinalizerReaderLock? readerLock = null;
                try
                {
                    if (enumeratorCreated)
                        e.Dispose();
                }
                catch (Exception exx)
                {
                    exceptions.Add(exx);
                }
                finally
                {
                    try
                    {
                        // The read lock taken above must be released on failure; otherwise the
                        // constructor would throw while still holding it.
                        ls.ExitReadLock();
                    }
                    catch (Exception exx)
                    {
                        exceptions.Add(exx);
                    }
                    finally
                    {
                        try
                        {
                            // This takes the wrapper created before the failure, if any, so its
                            // finalizer can be suppressed below; the lock was already released
                            // above, so the finalizer has nothing left to release.
                            readerLock = r;
                        }
                        catch (Exception exx)
                        {
                            exceptions.Add(exx);
                        }
                        finally
                        {
                            try
                            {
                                // The struct is reset so that no partly built state remains after
                                // the constructor throws.
                                this = default;
                            }
                            catch (Exception exx)
                            {
                                exceptions.Add(exx);
                            }
                            finally
                            {
                                try
                                {
                                    if (readerLock is not null)
                                        GC.SuppressFinalize(readerLock);
                                }
                                catch (Exception exx)
                                {
                                    exceptions.Add(exx);
                                }
                                finally
                                {
                                    // A single failure is rethrown as it is; two or more are
                                    // thrown together as an AggregateException.
                                    throw exceptions.count is 1 ? exceptions.elem : new AggregateException(exceptions.ToArray());
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// <inheritdoc cref="Collections.Generic.List{T}.Enumerator.MoveNext"
        /// path="/exception[@cref='InvalidOperationException']"/>
        /// </summary>
        public bool MoveNext()
        {
            // Each step checks the lock first, because List's own version check can be trusted
            // only while writers are excluded.
            Verify();
            return e.MoveNext();
        }

        /// <summary>
        /// Restarts the list's enumerator in place; the read lock stays held.
        /// </summary>
        public void Reset()
        {
            Verify();
            Internal2.Reset<List<T>.Enumerator, T>(ref e);
        }

        [SkipLocalsInit]
        public void Dispose()
        {
            // The flag is changed through a ref so that the assignment reaches this struct's own
            // field.
            ref var d = ref disposed;
            if (!d)
            {
                try
                {
                    // The flag is set before any release, so a second Dispose call does nothing
                    // even if a release step below throws.
                    d = true;
                }
                finally
                {
                    try
                    {
                        // Each release step sits in its own finally block, so a throwing inner
                        // Dispose still lets the lock be released.
                        e.Dispose();
                    }
                    finally
                    {
                        var r = this.r;
                        try
                        {
                            var l = r.Lock;
                            // The lock is released only if this thread still holds it; calling
                            // Dispose on another thread leaves the lock untouched.
                            if (l.IsReadLockHeld)
                                l.ExitReadLock();
                        }
                        finally
                        {
                            // The finalizer is suppressed even when releasing the lock throws,
                            // because the release is no longer the finalizer's job.
                            GC.SuppressFinalize(r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// <inheritdoc cref="Collections.Generic.List{T}.Enumerator.Current" path="/exception[@cref='InvalidOperationException']"/>
        /// </summary>
        public T Current
        {
            // Current is checked in the same way as MoveNext, since reading it after Dispose or on
            // the wrong thread is not guarded by the lock.
            get { Verify(); return e.Current; }
        }
        /// <summary>
        /// The null-forgiving operator only silences the warning; a null element is still returned
        /// boxed as null.
        /// </summary>
        object System.Collections.IEnumerator.Current => Current!;
    }
}

/*
 * Wraps one HashSet and one ReaderWriterLockSlim so that several threads can share a set. Queries
 * take the read lock, so many can run at once. Mutations take the write lock and exclude
 * everything else. Every lock is released in a finally block. Enumeration is the exception: the
 * Enumerator takes a read lock when it is created and keeps it until Dispose, so writers wait for
 * the whole loop. GetOrAdd uses the upgradeable read lock so that its check and its add happen as
 * one step.
 */
using ObmeLia.Memory;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;

namespace ObmeLia.Collections.Generic;

public class ConcurrentSet<T> : IEnumerable<T>, ISet<T>, IConcurrentSet<T>
{
	/*
	'l' has a readonly modifier on it because it should never be replaced in any circumstance,
	at least within this class.

	This is very important since read or write locks are often waited for when other threads have an
	acquired read or write lock, and if the ReaderWriterLockSlim itself is replaced, the new one can be
	acquired even if there is a waiting read/write lock from before the swap.

	As such, having it be readonly is needed for the code to work correctly and logically.
	*/
	private readonly ReaderWriterLockSlim l;

	/// <summary>
	/// Every member reaches this through GetSet under l. A set passed to a constructor is stored as
	/// the same reference, so code holding that reference elsewhere can change it without the lock.
	/// </summary>
	private readonly HashSet<T> set;

	/// <summary>
	/// Starts at 0. It is read only by Count, Comparer and IsReadOnly; every other operation waits
	/// on the lock with no timeout.
	/// </summary>
	[ObmeLia.Threading.InterlockedField]
	private int millisecondsTimeout;

	public ConcurrentSet() => (this.set, l) = (new(), new());
	/// <summary>
	/// A null set is replaced by a new empty one, with that HashSet's default comparer.
	/// </summary>
	public ConcurrentSet(HashSet<T> set) => (this.set, l) = ((set ?? new HashSet<T>()), new());
	public ConcurrentSet(HashSet<T> set, LockRecursionPolicy recursionPolicy) => (this.set, l) = ((set ?? new HashSet<T>()), new(recursionPolicy));
	public ConcurrentSet(IEqualityComparer<T>? comparer) => (this.set, l) = (new(comparer), new());

	/// <summary>
	/// Exposes the lock so a caller can hold it around several calls, but the lock's recursion
	/// policy then decides whether those calls may enter it again.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	public ReaderWriterLockSlim GetLock() => l;

	/// <summary>
	/// Returns the live set itself, so a caller must hold the matching lock while using it.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	public HashSet<T> GetSet() => set;

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	ISet<T> IConcurrentSet<T>.GetSet() => GetSet();

	/// <summary>
	/// The struct takes the read lock immediately, so a foreach blocks Add, Remove and the other
	/// writers until the loop ends and Dispose runs.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	[return: NotNull]
	public Enumerator GetEnumerator() => new(this);

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	IEnumerator<T> IEnumerable<T>.GetEnumerator() => GetEnumerator();

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	public int MillisecondsTimeout
	{
		// Interlocked access lets another thread change the timeout without tearing or caching.
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		get => Internal2.InterlockedRead(in millisecondsTimeout);
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		set => Interlocked.Exchange(ref millisecondsTimeout, value);
	}

	public int Count
	{
		[SkipLocalsInit]
		get
		{
			bool lockTaken;
			int c;
			ReaderWriterLockSlim l = GetLock();

			// With the default timeout of 0, this does not wait: if a writer holds the lock,
			// lockTaken is false and the count is read without it.
			lockTaken = l.TryEnterReadLock(MillisecondsTimeout);
			try
			{
				c = GetSet().Count;
			}
			finally
			{
				// Only a lock that was actually obtained is released, because exiting an unheld
				// read lock throws.
				if (lockTaken) l.ExitReadLock();
			}

			return c;
		}
	}

	public IEqualityComparer<T> Comparer
	{
		[SkipLocalsInit]
		get
		{
			bool lockTaken;
			IEqualityComparer<T> c;
			ReaderWriterLockSlim l = GetLock();

			lockTaken = l.TryEnterReadLock(MillisecondsTimeout);
			try
			{
				c = GetSet().Comparer;
			}
			finally
			{
				if (lockTaken) l.ExitReadLock();
			}

			return c;
		}
	}

	bool ICollection<T>.IsReadOnly
	{
		[SkipLocalsInit]
		get
		{
			bool lockTaken, isReadOnly;
			ReaderWriterLockSlim l = GetLock();

			lockTaken = l.TryEnterReadLock(MillisecondsTimeout);
			try
			{
				isReadOnly = ((ICollection<T>)GetSet()).IsReadOnly;
			}
			finally
			{
				if (lockTaken) l.ExitReadLock();
			}

			return isReadOnly;
		}
	}

	/// <summary>
	/// Holds a read lock for its lifetime, so every call must come from the thread that created it,
	/// and Dispose must run to let writers in.
	/// </summary>
	public struct Enumerator : IEnumerator<T>
	{
		private readonly CriticalFinalizerReaderLock r;
		private HashSet<T>.Enumerator e;

		private bool disposed;

		/// <summary>
		/// IsReadLockHeld is tracked per thread, so using the enumerator from another thread fails
		/// here.
		/// </summary>
		private readonly void Verify()
		{
			if (disposed) Throw.ObjectDisposedException_Type<Enumerator>();
			if (!r.Lock.IsReadLockHeld) throw Error.SynchronizationLockException();
		}

		[SkipLocalsInit]
		public Enumerator(ConcurrentSet<T> list)
		{
			// Lets the constructor assign fields in its own order and reset this to default on
			// failure without first zeroing the struct.
			ObmeLia.Memory.Unsafe.SkipInit(out this);

			bool enumeratorCreated;
			ReaderWriterLockSlim l = list.GetLock();

			enumeratorCreated = false;
			// Waits with no timeout, unlike Count, because the lock must be held before the
			// enumerator is taken.
			l.EnterReadLock();
			try
			{
				this.e = list.GetSet().GetEnumerator();
				enumeratorCreated = true;
				this.r = new(l);
				this.disposed = false;
			}
			catch (Exception ex)
			{
				// Gathers the first failure plus any failure during cleanup, so no error is lost
				// while the lock is released.
				var errors = new ListBuilder<Exception>(ex);
				CriticalFinalizerReaderLock? readerLock = null;
				try
				{
					try
					{
						if (enumeratorCreated) e.Dispose();
					}
					catch (Exception exx)
					{
						errors.Add(exx);
					}
					finally
					{
						try
						{
							l.ExitReadLock();
						}
						catch (Exception exx)
						{
							errors.Add(exx);
						}
						finally
						{
							try
							{
								// r is copied out before this is reset to default, since the reset
								// clears it and the finalizer could no longer be suppressed.
								readerLock = r;
							}
							catch (Exception exx)
							{
								errors.Add(exx);
							}
							finally
							{
								try
								{
									this = default;
								}
								catch (Exception exx)
								{
									errors.Add(exx);
								}
								finally
								{
									try
									{
										if (readerLock != null) GC.SuppressFinalize(readerLock);
									}
									catch (Exception exx)
									{
										errors.Add(exx);
									}
								}
							}
						}
					}
				}
				finally
				{
					// A lone error is rethrown as it is; two or more are wrapped in an
					// AggregateException.
					throw errors.count != 1 ? new AggregateException(errors.ToArray()) : errors.elem;
				}
			}
		}

		public bool MoveNext()
		{
			Verify();
			return e.MoveNext();
		}

		/// <summary>
		/// Restarts the set's enumerator in place; the read lock stays held.
		/// </summary>
		public void Reset()
		{
			Verify();
			Internal2.Reset<HashSet<T>.Enumerator, T>(ref e);
		}

		[SkipLocalsInit]
		public void Dispose()
		{
			// A ref is used because this is a struct, so the flag is written into this enumerator
			// and not into a copy.
			ref bool t = ref disposed;
			if (!t)
			{
				try
				{
					// Setting the flag in try lets the finally run the release steps; a second
					// Dispose sees true and does nothing.
					t = true;
				}
				finally
				{
					try
					{
						e.Dispose();
					}
					finally
					{
						var l = r;
						try
						{
							ReaderWriterLockSlim l2 = l.Lock;
							// The lock is released only if this thread holds it, so disposing on
							// another thread leaves the lock alone.
							if (l2.IsReadLockHeld) l2.ExitReadLock();
						}
						finally
						{
							GC.SuppressFinalize(l);
						}
					}
				}
			}
		}

		public T Current
		{
			get
			{
				Verify();
				return e.Current;
			}
		}

		object? IEnumerator.Current => Current;
	}

	[SkipLocalsInit]
	public bool Add(T item)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		// Returns false when an equal element is already present, per the set's comparer.
		l.EnterWriteLock();
		try
		{
			ret = GetSet().Add(item);
		}
		finally
		{
			l.ExitWriteLock();
		}
		return ret;
	}
	/// <summary>
	/// Same as Add above; the ICollection contract has no result, so it is dropped.
	/// </summary>
	[SkipLocalsInit]
	void ICollection<T>.Add(T item)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().Add(item);
		}
		finally
		{
			l.ExitWriteLock();
		}
	}

	[SkipLocalsInit]
	public void UnionWith(IEnumerable<T> other)
	{
		ReaderWriterLockSlim l = GetLock();

		// other is enumerated while the write lock is held, so it must not be this set or its
		// enumerator, which would need the read lock on this thread.
		l.EnterWriteLock();
		try
		{
			GetSet().UnionWith(other);
		}
		finally
		{
			l.ExitWriteLock();
		}
	}
	[SkipLocalsInit]
	public void IntersectWith(IEnumerable<T> other)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().IntersectWith(other);
		}
		finally
		{
			l.ExitWriteLock();
		}
	}
	[SkipLocalsInit]
	public void ExceptWith(IEnumerable<T> other)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().ExceptWith(other);
		}
		finally
		{
			l.ExitWriteLock();
		}
	}
	[SkipLocalsInit]
	public void SymmetricExceptWith(IEnumerable<T> other)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().SymmetricExceptWith(other);
		}
		finally
		{
			l.ExitWriteLock();
		}
	}

	[SkipLocalsInit]
	public bool IsSubsetOf(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		// Read lock only: other is read and this set is not changed, so comparisons can run
		// alongside each other.
		l.EnterReadLock();
		try
		{
			ret = GetSet().IsSubsetOf(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public bool IsSupersetOf(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().IsSupersetOf(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public bool IsProperSupersetOf(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().IsProperSupersetOf(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public bool IsProperSubsetOf(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().IsProperSubsetOf(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public bool Overlaps(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().Overlaps(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public bool SetEquals(IEnumerable<T> other)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().SetEquals(other);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}

	[SkipLocalsInit]
	public void Clear()
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().Clear();
		}
		finally
		{
			l.ExitWriteLock();
		}
	}

	[SkipLocalsInit]
	public bool Contains(T item)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().Contains(item);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public void CopyTo(T[] array)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			GetSet().CopyTo(array);
		}
		finally
		{
			l.ExitReadLock();
		}
	}
	[SkipLocalsInit]
	public void CopyTo(T[] array, int arrayIndex)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			GetSet().CopyTo(array, arrayIndex);
		}
		finally
		{
			l.ExitReadLock();
		}
	}
	[SkipLocalsInit]
	public void CopyTo(T[] array, int arrayIndex, int count)
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			GetSet().CopyTo(array, arrayIndex, count);
		}
		finally
		{
			l.ExitReadLock();
		}
	}

	[SkipLocalsInit]
	public bool Remove(T item)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			ret = GetSet().Remove(item);
		}
		finally
		{
			l.ExitWriteLock();
		}
		return ret;
	}
	/// <summary>
	/// Reports the stored element that was removed, which can differ from item when the comparer is
	/// not reference equality; lookup and removal share one write lock.
	/// </summary>
	[SkipLocalsInit]
	public bool GetAndRemove(T item, [MaybeNullWhen(false)] out T actualValue)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();
		HashSet<T> set;

		l.EnterWriteLock();
		try
		{
			set = GetSet();
			// Removing by item finds the same stored element, because TryGetValue has just matched
			// it under the same comparer with no writer able to intervene.
			if (ret = set.TryGetValue(item, out actualValue))
				set.Remove(item);
		}
		finally
		{
			l.ExitWriteLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public int RemoveWhere(Predicate<T> match)
	{
		int ret;
		ReaderWriterLockSlim l = GetLock();

		// match runs under the write lock, so it must not call back into this set.
		l.EnterWriteLock();
		try
		{
			ret = GetSet().RemoveWhere(match);
		}
		finally
		{
			l.ExitWriteLock();
		}
		return ret;
	}
	[SkipLocalsInit]
	public void TrimExcess()
	{
		ReaderWriterLockSlim l = GetLock();

		l.EnterWriteLock();
		try
		{
			GetSet().TrimExcess();
		}
		finally
		{
			l.ExitWriteLock();
		}
	}

	[SkipLocalsInit]
	public bool TryGetValue(T equalValue, [MaybeNullWhen(false)] out T actualValue)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();

		l.EnterReadLock();
		try
		{
			ret = GetSet().TryGetValue(equalValue, out actualValue);
		}
		finally
		{
			l.ExitReadLock();
		}
		return ret;
	}

	[SkipLocalsInit]
	public bool GetOrAdd(T value, [MaybeNullWhen(false)] out T result)
	{
		bool ret;
		ReaderWriterLockSlim l = GetLock();
		HashSet<T> set;

		// Only one thread can hold the upgradeable lock at a time, so no other GetOrAdd can add
		// the same value between the lookup and the add.
		l.EnterUpgradeableReadLock();
		try
		{
			set = GetSet();
			if (set.TryGetValue(value, out result))
			{
				// true means an existing element was found and is returned in result; false means
				// value was added and result is value itself.
				ret = true;
			}
			else
			{
				// Upgrading from the upgradeable lock is allowed without recursion support; plain
				// readers are drained before the add runs.
				l.EnterWriteLock();
				try
				{
					set.Add(value);
					result = value;
					ret = false;
				}
				finally
				{
					l.ExitWriteLock();
				}
			}
		}
		finally
		{
			l.ExitUpgradeableReadLock();
		}

		return ret;
	}

	[SkipLocalsInit]
	public T[] ToArray()
	{
		T[] ret;
		ReaderWriterLockSlim l = GetLock();

		// Returns a snapshot copy taken under the read lock, so it stays valid after later
		// changes.
		l.EnterReadLock();
		try
		{
			ret = GetSet().ToArray();
		}
		finally
		{
			l.ExitReadLock();
		}

		return ret;
	}
}

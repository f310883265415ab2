using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Threading;
using static System.Diagnostics.DebuggerBrowsableState;
using static System.Runtime.CompilerServices.MethodImplOptions;

internal sealed partial class ConcurrentSet<T> : ConcurrentSetBase, ISet<T> {

	private readonly HashSet<T> h;

	public ConcurrentSet() {
		h = new HashSet<T>();
	}

	public ConcurrentSet(int capacity) {
		h = new HashSet<T>(capacity);
	}

	public ConcurrentSet(IEqualityComparer<T> comparer) {
		h = new HashSet<T>(comparer);
	}

	public ConcurrentSet(IEnumerable<T> collection) : this(collection, null) { }

	public ConcurrentSet(IEnumerable<T> collection, IEqualityComparer<T> comparer) {
		// A plain source is copied without locking; only another ConcurrentSetBase has a lock to
		// hold while it is read.
		if(!(collection is ConcurrentSetBase)) {
			h = new HashSet<T>(collection, comparer);
			return;
		}
		ReaderWriterLockSlim l = ((ConcurrentSetBase)collection).l;
		l.EnterReadLock();
		try {
			IEnumerable en = ((ConcurrentSetBase)collection).GetSet();
			// Fast path when the source set already holds T; otherwise elements not of type T are
			// skipped rather than failing the cast.
			if(en is IEnumerable<T>) {
				h = new HashSet<T>((IEnumerable<T>)en, comparer);
				return;
			}
			IEnumerator of_en = en.GetEnumerator();
			HashSet<T> set = new HashSet<T>(comparer);
			try {
				while(of_en.MoveNext()) {
					object obj_en = of_en.Current;
					if(!(obj_en is T)) continue;
					set.Add((T)obj_en);
				}
			}
			finally {
				(of_en as IDisposable)?.Dispose();
			}
			h = set;
		}
		finally {
			l.ExitReadLock();
		}
	}

	public override int Count { get {
			ReaderWriterLockSlim l = this.l;
			l.EnterReadLock();
			try {
				return h.Count;
			}
			finally {
				l.ExitReadLock();
			}
		}
	}

	public IEqualityComparer<T> Comparer { [MethodImpl(AggressiveInlining)] get => h.Comparer; }

	bool ICollection<T>.IsReadOnly { [MethodImpl(AggressiveInlining)] get => false; }

	/// <summary>
	/// Returns the inner set unguarded; callers must hold this set's lock while they use it.
	/// </summary>
	[MethodImpl(AggressiveInlining)]
	protected internal override IEnumerable GetSet() {
		return h;
	}

	/// <summary>
	/// The enumerator holds the read lock until disposed, so a foreach that ends early must still
	/// dispose it, and this thread cannot write to the set meanwhile.
	/// </summary>
	[MethodImpl(AggressiveInlining)]
	public Enumerator GetEnumerator() {
		return new Enumerator(this);
	}

	[MethodImpl(AggressiveInlining)]
	protected override IEnumerator GetEnumeratorImpl() {
		return new Enumerator(this);
	}

	[MethodImpl(AggressiveInlining)]
	IEnumerator<T> IEnumerable<T>.GetEnumerator() {
		return new Enumerator(this);
	}

	[MethodImpl(AggressiveInlining)]
	IEnumerator IEnumerable.GetEnumerator() {
		return new Enumerator(this);
	}

	public bool Add(T item) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			return h.Add(item);
		}
		finally {
			l.ExitWriteLock();
		}
	}

	/// <summary>
	/// Returns true with the stored element if an equal one exists, else adds item and returns
	/// false; lookup and add share one write lock, so no other thread can add in between.
	/// </summary>
	public bool GetOrAdd(T item, out T actualValue) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			if(h.TryGetValue(item, out actualValue)) return true;
			h.Add(item);
			return false;
		}
		finally {
			l.ExitWriteLock();
		}
	}

	void ICollection<T>.Add(T item) {
		Add(item);
	}

	public void Clear() {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			h.Clear();
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public void TrimExcess() {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			h.TrimExcess();
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public bool Remove(T item) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			return h.Remove(item);
		}
		finally {
			l.ExitWriteLock();
		}
	}

	/// <summary>
	/// Reports the stored element that was removed, which can differ from item when the comparer is
	/// not reference equality.
	/// </summary>
	public bool GetAndRemove(T item, out T actualValue) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			if(!h.TryGetValue(item, out actualValue)) return false;
			h.Remove(item);
			return true;
		}
		finally {
			l.ExitWriteLock();
		}
	}

	[MethodImpl(NoInlining)]
	public int RemoveWhere(Predicate<T> match) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			return h.RemoveWhere(match);
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public bool TryGetValue(T equalValue, out T actualValue) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			return h.TryGetValue(equalValue, out actualValue);
		}
		finally {
			l.ExitReadLock();
		}
	}

	/// <summary>
	/// On success lockObj is entered with Monitor before the read lock is released, so the found
	/// element cannot be handed over unguarded; the caller must exit that monitor. On a miss
	/// lockObj is left unchanged.
	/// </summary>
	public bool TryGetValueAndEnter<TEnter>(T equalValue, out T actualValue, Converter<T, TEnter> converter, ref TEnter lockObj) where TEnter : class {
		if(converter is null) Throw.ArgumentNullException(nameof(converter));
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			bool result = h.TryGetValue(equalValue, out actualValue);
			if(result) {
				Monitor.Enter(lockObj = converter(actualValue));
			}
			return result;
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool Contains(T item) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			return h.Contains(item);
		}
		finally {
			l.ExitReadLock();
		}
	}

	public void CopyTo(T[] array, int arrayIndex) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			h.CopyTo(array, arrayIndex);
		}
		finally {
			l.ExitReadLock();
		}
	}

	public void UnionWith(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			// Only a ConcurrentSet of the same T is read under its own lock. Two threads combining
			// the same two sets in opposite directions can each hold one lock and wait for the
			// other.
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					h.UnionWith(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				h.UnionWith(other);
			}
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public void IntersectWith(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					h.IntersectWith(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				h.IntersectWith(other);
			}
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public void ExceptWith(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					h.ExceptWith(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				h.ExceptWith(other);
			}
		}
		finally {
			l.ExitWriteLock();
		}
	}

	public void SymmetricExceptWith(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterWriteLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					h.SymmetricExceptWith(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				h.SymmetricExceptWith(other);
			}
		}
		finally {
			l.ExitWriteLock();
		}
	}

	/// <summary>
	/// Both locks here are read locks, so two such calls on the same pair of sets do not block each
	/// other.
	/// </summary>
	public bool IsSubsetOf(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.IsSubsetOf(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.IsSubsetOf(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool IsSupersetOf(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.IsSupersetOf(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.IsSupersetOf(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool IsProperSupersetOf(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.IsProperSupersetOf(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.IsProperSupersetOf(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool IsProperSubsetOf(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.IsProperSubsetOf(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.IsProperSubsetOf(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool Overlaps(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.Overlaps(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.Overlaps(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public bool SetEquals(IEnumerable<T> other) {
		ReaderWriterLockSlim l = this.l;
		l.EnterReadLock();
		try {
			if(other is ConcurrentSet<T>) {
				ReaderWriterLockSlim l_ = ((ConcurrentSetBase)other).l;
				l_.EnterReadLock();
				try {
					return h.SetEquals(((ConcurrentSet<T>)other).h);
				}
				finally {
					l_.ExitReadLock();
				}
			}
			else {
				return h.SetEquals(other);
			}
		}
		finally {
			l.ExitReadLock();
		}
	}

	public partial struct Enumerator : IEnumerator<T> {

		private readonly CriticalFinalizerReaderLock r;
		private HashSet<T>.Enumerator e;

		private bool disposed;

		private void Verify() {
			if(disposed) Throw.ObjectDisposedException_Type<ConcurrentSet<T>.Enumerator>();
			// Read locks belong to a thread, so moving the enumerator to another thread is caught
			// here instead of reading the set unguarded.
			if(!r.l.IsReadLockHeld) throw new SynchronizationLockException("Enumeration operation may not execute because object synchronization method was called from an unsynchronized block of code.");
		}

		[System.Security.SecuritySafeCritical]
		public void Dispose() {
			// A second Dispose does nothing, so the read lock is never exited twice.
			if(disposed) return;
			try {
				disposed = true;
				e.Dispose();
			}
			finally {
				ReaderWriterLockSlim l = r.l;
				try {
					// Checking first avoids an exception when the current thread no longer holds
					// the read lock.
					if(l.IsReadLockHeld) l.ExitReadLock();
				}
				finally {
					GC.SuppressFinalize(r);
				}
			}
		}

		public bool MoveNext() {
			Verify();
			return e.MoveNext();
		}

		public T Current { get {
				Verify();
				return e.Current;
			}
		}

		object IEnumerator.Current { get => Current; }

	}

}

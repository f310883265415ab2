/*
 * Implements a FIFO queue shared between threads as a circular doubly linked list: head.prev is
 * the tail, and an empty queue keeps one self-linked node whose value is null. Every node owns
 * three ReaderWriterLockSlim instances, one for the node, one for its next link and one for its
 * prev link, and the queue's l, n and p fields mirror the current head's. Enqueue, TryDequeue and
 * Remove take locks with zero-timeout tries, release everything and spin on any failure, and bump
 * version on success. NodeEnumerator walks the circle holding a read lock on its current node and
 * throws once version changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using ObmeLia;

#nullable enable

/// <summary>
/// count and version are changed only through Interlocked.Add; version lets an enumerator detect
/// changes made after it started.
/// </summary>
internal sealed class ConcurrentLinkedQueue : IEnumerable<ConcurrentLinkedQueue.Node>, IEnumerable<object>
{
    /// <summary>
    /// Oldest node; its prev is the tail. In an empty queue it is a single node linked to itself
    /// with a null value.
    /// </summary>
    internal Node head;
    /// <summary>
    /// Read through Interlocked.CompareExchange so each retry sees the newest set; TryDequeue and
    /// Remove reassign them only while still holding the old head's locks.
    /// </summary>
    internal ReaderWriterLockSlim l, n, p;
    private int count;
    private int version;

    /// <summary>
    /// List node that owns its three locks: l guards the node as a whole, n its next link, p its
    /// prev link. Deriving from CriticalFinalizerObject gives it a finalizer that disposes those
    /// locks when Dispose was not called.
    /// </summary>
    public sealed class Node : CriticalFinalizerObject, IDisposable
    {
        public readonly ReaderWriterLockSlim n, p, l;

        /// <summary>
        /// A null value in the head is how Enqueue, TryDequeue and the enumerator recognise an
        /// empty queue.
        /// </summary>
        public object? value;
        public Node? next, prev;
        /// <summary>
        /// The enumerator skips any node where this or removed2 is nonzero.
        /// </summary>
        public int   removed;
        /// <summary>
        /// Claim flag set with Interlocked.Exchange by TryDequeue and Remove; the caller that turns
        /// it from 0 to 1 owns the unlinking, and TryDequeue puts it back to 0 when it has to back
        /// off.
        /// </summary>
        internal int removed2;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Node( )
        {
            l = new ReaderWriterLockSlim( );
            n = new ReaderWriterLockSlim( );
            p = new ReaderWriterLockSlim( );
        }

        /// <summary>
        /// Hands the three new locks back through out parameters, so the queue can point its own l,
        /// n and p fields straight at the new head's locks.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Node( out ReaderWriterLockSlim l, out ReaderWriterLockSlim N, out ReaderWriterLockSlim P )
        {
            var r = new ReaderWriterLockSlim( );

            this.l = r;
            l      = r;

            r      = new ReaderWriterLockSlim( );
            n      = r;
            N      = r;

            r      = new ReaderWriterLockSlim( );
            p      = r;
            P      = r;
        }

        /// <summary>
        /// The nested try/finally disposes each of the three locks even if disposing an earlier one
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ~Node( )
        {
            try
            {
                l.Dispose( );
            }
            finally
            {
                try
                {
                    n.Dispose( );
                }
                finally
                {
                    p.Dispose( );
                }
            }
        }

        /// <summary>
        /// Suppresses finalization first, then disposes the locks with the same nesting as the
        /// finalizer.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose( )
        {
            try
            {
                GC.SuppressFinalize( this );
            }
            finally
            {
                try
                {
                    l.Dispose( );
                }
                finally
                {
                    try
                    {
                        n.Dispose( );
                    }
                    finally
                    {
                        p.Dispose( );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Starts with a single sentinel node linked to itself, with a null value and count at 0.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ConcurrentLinkedQueue( )
    {
        Node q = new Node( out l, out n, out p );

        q.next = q;
        q.prev = q;

        head = q;
    }

    /// <summary>
    /// The sentinel holds value from the start, so count begins at 1 and no extra node is
    /// allocated.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ConcurrentLinkedQueue( object value )
    {
        Node q = new Node( out l, out n, out p );

        q.next = q;
        q.prev = q;

        q.value = value;

        head  = q;
        count = 1;
    }

    /// <summary>
    /// Adds value at the tail, just before the head in the circle; an empty queue's sentinel takes
    /// the value itself. Locks are tried as in TryDequeue: head l for writing, then the head's prev
    /// link and the tail's next link; on any failure all are released and the attempt restarts.
    /// </summary>
    public void Enqueue( object value )
    {
        // Backoff between attempts; SpinOnce moves from busy spinning to yielding as attempts
        // accumulate.
        var w = new SpinWait( );

        // Refs to the queue's lock fields, so every attempt reads the current locks instead of
        // ones captured before the head moved.
        ref var l = ref this.l;
        ref var v = ref p;
        while(true)
        {
            // CompareExchange with null as both arguments is only an atomic read; it would write
            // null solely if the field were already null.
            ReaderWriterLockSlim QL = Interlocked.CompareExchange( ref l, null, null ), LP, TN;
            // A zero timeout never blocks, so a thread holding one lock never waits on another and
            // lock orders cannot deadlock; a failed try falls through to retry.
            if(QL.TryEnterWriteLock( 0 ))
            {
                try
                {
                    // The head's prev-link lock is needed because the new node becomes head.prev.
                    if(!(LP = Interlocked.CompareExchange( ref v, null, null )).TryEnterWriteLock( 0 ))
                        goto retry;

                    try
                    {
                        Node h = head;
                        // Empty queue: the sentinel takes the value directly and no node is
                        // allocated.
                        if(h.value == null)
                            h.value = value;
                        else
                        {
                            Node t = h.prev!;
                            // With one node the tail is the head, whose next lock is taken here too.
                            if(!(TN = t.n).TryEnterWriteLock( 0 ))
                                goto retry;

                            try
                            {
                                // Splices the new node between tail t and head h. Example: with h
                                // and t as the only nodes, the circle h→t→h becomes h→t→a→h.
                                var a = new Node( );
                                a.value = value;
                                a.next  = h;
                                a.prev  = t;
                                t.next  = a;
                                h.prev  = a;
                            }
                            finally
                            {
                                TN.ExitWriteLock( );
                            }
                        }

                        // count and version change only after the links are complete, while the
                        // locks are still held.
                        Interlocked.Add( ref count, 1 );
                        Interlocked.Add( ref version, 1 );
                        return;
                    }
                    finally
                    {
                        LP.ExitWriteLock( );
                    }
                }
                finally
                {
                    QL.ExitWriteLock( );
                }
            }

        // By the time control reaches here, the finally blocks have released every lock taken in
        // the failed attempt.
        retry:

            w.SpinOnce( );
        }
    }

    /// <summary>
    /// Removes and returns the head's value, or returns null without changing anything when the
    /// queue is empty. It holds the head's l for writing and its next and prev locks for reading,
    /// then write-locks the two links that get rewired: the new head's prev lock and the tail's
    /// next lock.
    /// </summary>
    public object? TryDequeue( )
    {
        var          w = new SpinWait( );
        Node         b, a;
        ReaderWriterLockSlim L, R;

        // l, r and v alias the queue's l, n and p fields, so assigning to them below moves the
        // queue onto the new head's locks.
        ref var   l = ref this.l;
        ref var   r = ref n;
        ref var   v = ref p;
        while(true)
        {
            ReaderWriterLockSlim QL = Interlocked.CompareExchange( ref l, null, null ), QR, LP;
            object? value;
            if(QL.TryEnterWriteLock( 0 ))
            {
                try
                {
                    if(!(QR = Interlocked.CompareExchange( ref r, null, null )).TryEnterReadLock( 0 ))
                        goto retry;

                    try
                    {
                        if(!(LP = Interlocked.CompareExchange( ref v, null, null )).TryEnterReadLock( 0 ))
                            goto retry;

                        try
                        {
                            ref Node head = ref this.head;
                            b = head;

                            // The l lock was read before locking and may belong to a head that was
                            // replaced meanwhile; if it no longer matches the current head, the
                            // attempt starts over.
                            if(!ReferenceEquals( b.l, QL ))
                                goto retry;

                            value = b.value;
                            if(value != null)
                            {
                                // Claims the head against a concurrent Remove; if Remove already
                                // owns it, the loop retries until that removal has moved the head.
                                if(Interlocked.Exchange( ref b.removed2, 1 ) != 0)
                                    goto retry;

                                a = b.next;
                                // The head is the only node: a fresh empty sentinel replaces it
                                // instead of an unlink, and the queue's lock fields switch to its
                                // locks while the old ones are still held.
                                if(ReferenceEquals( b, a ))
                                {
                                    a       = new Node( out l, out r, out v );
                                    a.next  = a;
                                    a.prev  = a;
                                    head    = a;
                                }
                                else
                                {
                                    R = a.p;
                                    if(!R.TryEnterWriteLock( 0 ))
                                    {
                                        // Undoes the claim so a later attempt or a Remove can take
                                        // the node again.
                                        Interlocked.Exchange( ref b.removed2, 0 );
                                        goto retry;
                                    }

                                    try
                                    {
                                        // m is the tail; its next link and the new head's prev
                                        // link are the two pointers rewritten.
                                        var m = b.prev;

                                        L = m.n;
                                        if(!L.TryEnterWriteLock( 0 ))
                                        {
                                            Interlocked.Exchange( ref b.removed2, 0 );
                                            goto retry;
                                        }

                                        try
                                        {
                                            // Example: with head b, then a, then tail m, the
                                            // circle b→a→m→b becomes a→m→a and a becomes head.
                                            a.prev  = m;
                                            m.next  = a;
                                            head    = a;

                                            // The lock fields move to a's locks before the finally
                                            // blocks release the old head's locks, so threads
                                            // spinning on the old ones re-read the fields and find
                                            // the new set.
                                            v = R;
                                            l = a.l;
                                            r = a.n;
                                        }
                                        finally
                                        {
                                            L.ExitWriteLock( );
                                        }
                                    }
                                    finally
                                    {
                                        R.ExitWriteLock( );
                                    }
                                }

                                // Runs in both branches but not for an empty queue, whose value
                                // was null.
                                Interlocked.Add( ref count, -1 );
                                Interlocked.Add( ref version, 1 );
                            }
                        }
                        finally
                        {
                            LP.ExitReadLock( );
                        }
                    }
                    finally
                    {
                        QR.ExitReadLock( );
                    }
                }
                finally
                {
                    QL.ExitWriteLock( );
                }

                // Returned only after every lock is released; null means the queue was empty.
                return value;
            }

        retry:

            w.SpinOnce( );
        }
    }

    /// <summary>
    /// Unlinks node from anywhere in the circle. The removed2 claim comes first, so a second Remove
    /// of the same node returns at once and a concurrent TryDequeue of it retries. It write-locks
    /// node.l, takes node's own link locks upgradeably and write-locks the neighbours' facing link
    /// locks; only when node is the head are its own link locks raised to write and the queue's
    /// lock fields moved.
    /// </summary>
    public void Remove( Node node )
    {
        var   w = new SpinWait( );
        Node m, a;
        bool isHead;

        // h aliases the head field, so assigning h moves the queue's head.
        ref var   h = ref head;

        if(Interlocked.Exchange( ref node.removed2, 1 ) != 0)
            return;

        ReaderWriterLockSlim S, T, U, Q, R;

        while(true)
        {
	        if((Q = node.l).TryEnterWriteLock( 0 ))
	        {
				try 
				{
                    // Upgradeable mode lets this thread later take the write lock on the same lock
                    // without releasing it, which happens only when node is the head.
                    if((S = node.n).TryEnterUpgradeableReadLock( 0 ))
					{
                        try
						{
                            if((T = node.p).TryEnterUpgradeableReadLock( 0 ))
							{
                                try
								{
                                    a = node.next;
                                    // U is the next node's prev lock and R below is the previous
                                    // node's next lock; for a lone node both are node's own link
                                    // locks.
                                    U = a.p;
                                    if(U.TryEnterWriteLock( 0 ))
						            {
                                        try
							            {
                                            m = node.prev;
                                            R = m.n;
                                            if(R.TryEnterWriteLock( 0 ))
                                            {
                                                try
                                                {
                                                    // node is alone: a fresh empty sentinel replaces it
                                                    // and the queue's lock fields switch to its locks,
                                                    // as in TryDequeue.
                                                    if(ReferenceEquals( node, a ))
                                                    {
                                                        a       = new Node( out l, out n, out p );
                                                        a.next  = a;
                                                        a.prev  = a;
                                                        h = a;
                                                    }
                                                    else
                                                    {
                                                        // Each goto here leaves only the try blocks whose
                                                        // locks this attempt already holds, so their finally
                                                        // blocks release exactly those.
                                                        if(isHead = ReferenceEquals( h, node ))
														{
                                                            if(!S.TryEnterWriteLock( 0))
                                                            {
                                                                 goto retry;
                                                            }
                                                        }
                                                        try
                                                        {
                                                            if(isHead && !T.TryEnterWriteLock( 0))
                                                            {
                                                                 goto retry;
                                                            }

                                                            try
                                                            {
                                                                // Bypasses node in both directions; node's own next
                                                                // and prev are left pointing at its old neighbours.
                                                                a.prev  = m;
                                                                m.next  = a;

                                                                if(isHead)
                                                                {
                                                                    h = a;
                                                                    // The new head's locks become the queue's lock
                                                                    // fields; U is a.p.
                                                                    p = U;
                                                                    l = a.l;
                                                                    n = a.n;
                                                                }
                                                            }
                                                            finally
                                                            {
                                                                if(isHead)
                                                                {
                                                                    T.ExitWriteLock( );
                                                                }
                                                            }
                                                        }
                                                        finally 
														{
                                                            if(isHead)
															{
                                                                S.ExitWriteLock( );
                                                            }
                                                        }
                                                    }

                                                    // Reached for every claimed node, including the
                                                    // lone-node case.
                                                    Interlocked.Add( ref count, -1 );
                                                    Interlocked.Add( ref version, 1 );

                                                    return;
                                                }
                                                finally
                                                {
                                                    R.ExitWriteLock( );
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            U.ExitWriteLock( );
                                        }
			                        }
                                }
                                finally
								{
                                    T.ExitUpgradeableReadLock( );
                                }
                             }
                         }
                         finally
						 {
                             S.ExitUpgradeableReadLock( );
                         }
                     }
                }
                finally
                {
                    Q.ExitWriteLock();
                }
            }

            retry:
            w.SpinOnce();
        }
    }

	/// <summary>
	/// Returning the struct type lets foreach over the queue run without boxing; the interface
	/// implementations below box it.
	/// </summary>
	public NodeEnumerator GetEnumerator( ) => new NodeEnumerator( this );
	public ValueEnumerator GetValueEnumerator( ) => new ValueEnumerator( this );

    IEnumerator<Node> IEnumerable<Node>.GetEnumerator( ) => new NodeEnumerator( this );
	IEnumerator<object> IEnumerable<object>.GetEnumerator( ) => new ValueEnumerator( this );
	/// <summary>
	/// The non-generic enumerator yields Node objects, not values.
	/// </summary>
	IEnumerator IEnumerable.GetEnumerator( ) => new NodeEnumerator( this );

    /// <summary>
    /// Exposes each node's value; all locking and version checks come from the wrapped
    /// NodeEnumerator.
    /// </summary>
    public struct ValueEnumerator : IEnumerator<object>
    {
        NodeEnumerator e;
        
        public ValueEnumerator( ConcurrentLinkedQueue q ) => e = new NodeEnumerator( q );        

        public object Current => e.Current.value;
        
        public bool MoveNext( ) => e.MoveNext( );
        public void Dispose( ) => e.Dispose( );
        public void Reset() => e.Reset();
    }

    /// <summary>
    /// Between MoveNext calls it holds a read lock on the current node's l, which keeps Enqueue and
    /// TryDequeue spinning while that node is the head and keeps Remove of that node spinning,
    /// since each needs that lock for writing. The held lock sits in a CriticalFinalizerReaderLock
    /// in field L, and Dispose releases it.
    /// </summary>
    public struct NodeEnumerator : IEnumerator<Node>
    {
        private bool completed;
        private Node current;
        private readonly ConcurrentLinkedQueue q;
        /// <summary>
        /// Snapshot of the queue's version; any later Enqueue, or any TryDequeue or Remove that
        /// takes out a node, makes MoveNext and Reset throw.
        /// </summary>
        private readonly int version;

        CriticalFinalizerReaderLock L;

        public NodeEnumerator( ConcurrentLinkedQueue q )
        {
            this.q = q;
            completed = false;
            current = null;
            L = null;
            version = Interlocked.CompareExchange( ref q.version, 0, 0 );
        }

        public Node Current
        {
            get
            {
                // The error factory receives 1 after enumeration has ended and 0 when no node is
                // current yet.
                if(!completed && current != null)
                    return current;
                throw Error.InvalidOperationException_Enumeration( (byte)(completed ? 1 : 0) );
            }
        }

        object IEnumerator.Current => Current;

        public bool MoveNext( )
        {
            var w = new SpinWait( );

            Node a;
            ReaderWriterLockSlim L;

            var q = this.q;

            // Checked on every call, including the first.
            if(Interlocked.CompareExchange( ref q.version, 0, 0 ) != version)
                throw Error.InvalidOperationException_EnumOpCantHappen( );

            if(!completed)
            {
                ref Node head = ref q.head, current = ref this.current;
                a = current;

                // Continuing: the current node's l read lock is still held from the previous call.
                if(a != null)
                    L = a.l;
                else
                {
                    // First call: spins for a read lock on the head's l, re-reading the queue
                    // field each time because it moves with the head.
                    ref ReaderWriterLockSlim LR = ref q.l;
                    while(!(L = Interlocked.CompareExchange( ref LR, null, null )).TryEnterReadLock( 0 ))
                        w.SpinOnce( );

                    // A null head value means the queue is empty, so the enumeration ends at once.
                    if((a = head).value == null)
                    {
                        L.ExitReadLock( );
                        goto to_end;
                    }

                    // The head itself is the first candidate; check decides whether it can be
                    // returned.
                    goto check;
                }

            retry:

                try
                {
                    // next is read under the node's next-link read lock so no thread rewires it
                    // mid-read; reaching the node itself (lone node) or the head again means one
                    // full turn is done.
                    ReaderWriterLockSlim n;
                    (n = a.n).EnterReadLock( );

                    try
                    {
                        Node prev = a;

                        a = a.next;

                        if(ReferenceEquals( prev, a ) || ReferenceEquals( head, a ))
                            goto to_end;
                    }
                    finally
                    {
                        n.ExitReadLock( );
                    }
                }
                finally
                {
                    // The previous node's l is released only after its next has been read, and
                    // this also runs when the walk ends, so no lock stays held then.
                    L.ExitReadLock( );

					GC.SuppressFinalize( this.L ) ;

					this.L = null;
                }

                (L = a.l).EnterReadLock( );

            check:

                this.L = new CriticalFinalizerReaderLock( L );
                // A node claimed by TryDequeue or Remove is skipped by going back to retry, which
                // steps on to its next while still holding its l.
                if((Interlocked.CompareExchange( ref a.removed, 0, 0 ) | Interlocked.CompareExchange( ref a.removed2, 0, 0 )) != 0)
                    goto retry;

                // The node's l read lock stays held until the next MoveNext, Reset or Dispose.
                current = a;

                return true;
            }

            // Already completed: returns false without touching any lock.
            return false;

        to_end:

            completed = true;
            current   = null;

            return false;
        }

        /// <summary>
        /// Allowed only while version is unchanged; releases any held lock and clears current, so
        /// the next MoveNext starts again at the head.
        /// </summary>
        public void Reset( )
        {
            if(Interlocked.CompareExchange( ref q.version, 0, 0 ) == version)
            {
                Dispose( );
                completed = false;

                return;
            }

            throw Error.InvalidOperationException_EnumOpCantHappen( );
        }

        /// <summary>
        /// Clears the field before releasing, and suppresses the wrapper's finalization even if
        /// ExitReadLock throws; a repeated call finds the field null and only marks completion.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose( )
        {
            completed = true;
            current   = null;

            CriticalFinalizerReaderLock L;
            ref var r = ref this.L;
            if((L = r) != null)
            {
                try
                {
                     r = null;
                     L.Lock.ExitReadLock();
                }
                finally
                {
                    GC.SuppressFinalize( L );
                }
            }
        }
    }
}

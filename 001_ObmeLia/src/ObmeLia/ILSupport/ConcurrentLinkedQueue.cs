using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace ObmeLia.ILSupport;

/// <summary>
/// <para>
/// A concurrent doubly linked list presented as a queue.
/// </para>
/// </summary>
internal sealed class ConcurrentLinkedQueue : IEnumerable<object>, IEnumerable<ConcurrentLinkedQueue.Node>
{
    /// <summary>
    /// <para>
    /// The lock for the head node.
    /// <br />
    /// <br />
    /// <b>Necessary lock depth:</b> 0.
    /// </para>
    /// </summary>
    private ReaderWriterLockSlim l;
    /// <summary>
    /// <para>
    /// The lock for the head node's next link.
    /// <br />
    /// <br />
    /// <b>Necessary lock depth:</b> 1.
    /// </para>
    /// </summary>
    private ReaderWriterLockSlim n;
    /// <summary>
    /// <para>
    /// The lock for the head node's previous link.
    /// <br />
    /// <br />
    /// <b>Necessary lock depth:</b> 2.
    /// </para>
    /// </summary>
    private ReaderWriterLockSlim p;
    /// <summary>
    /// <para>
    /// The head node.
    /// </para>
    /// </summary>
    private Node head;
    /// <summary>
    /// <para>
    /// The number of elements in the queue.
    /// </para>
    /// </summary>
    private int count;
    /// <summary>
    /// <para>
    /// The version number, incremented on every change.
    /// </para>
    /// </summary>
    private int version;

    /// <summary>
    /// <para>
    /// Initializes a new instance of the <see cref="ConcurrentLinkedQueue"/> class.
    /// </para>
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public
    ConcurrentLinkedQueue(
    ) {
        // The queue always holds at least one node. An empty queue is a single self-linked node
        // whose value is null, so head is never null and every path can lock head without a null
        // check.
        var node = new Node(
                out this.l,
                out this.n,
                out this.p
            );
        // A lone node points to itself in both directions. The enumerator and the removal paths
        // test for this self-link to recognise the one-node case.
        node.next = node;
        node.prev = node;
        // The out parameters above copy the head node's three locks into l, n and p. These fields
        // must always be the same instances as head.l, head.n and head.p, because every path that
        // replaces head updates them together.
        this.head = node;
    }

    /// <summary>
    /// <para>
    /// Initializes a new instance of the <see cref="ConcurrentLinkedQueue"/> class.
    /// </para>
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public
    ConcurrentLinkedQueue(
        object value
    ) {
        // Same layout as the empty constructor, but the single node carries the value and count
        // starts at 1.
        var node = new Node(
                out this.l,
                out this.n,
                out this.p
            );
        node.next = node;
        node.prev = node;
        // A null value here leaves a node that TryDequeue and the enumerator treat as an empty
        // queue, even though count is 1.
        node.value = value;
        this.head = node;
        this.count = 1;
    }

    /// <summary>
    /// <para>
    /// Retrieves and removes an element from the head of the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// The element removed, or <see langword="null" /> if the queue is empty.
    /// </returns>
    [SkipLocalsInit]
    public object? TryDequeue(
    ) {
        // Takes the head node's lock for writing so that only one write operation can access the head node at a time.
        ref var l = ref this.l;
        // These are refs to the queue's lock fields, not copies. The single-node branch below
        // writes new locks through them via the out arguments, and the multi-node branch assigns
        // them directly.
        ref var n = ref this.n;
        ref var p = ref this.p;
        // Every lock below is tried with a zero timeout and never waited on. When any attempt
        // fails, all locks already held are released and the loop spins and retries, so two
        // threads taking locks in different orders cannot deadlock.
        var spinWait = new SpinWait();

        while (true) {
            // The field is read again on every attempt because a competing dequeue may have moved
            // head and swapped the lock fields since the last try.
            var lSlim = Internal2.InterlockedRead(
                    in l
                );
            if (lSlim.TryEnterWriteLock(0)) {
                try {
                    var nSlim = Internal2.InterlockedRead(
                            in n
                        );
                    if (nSlim.TryEnterReadLock(0)) {
                        try {
                            var pSlim = Internal2.InterlockedRead(
                                    in p
                                );
                            if (pSlim.TryEnterReadLock(0)) {
                                try {
                                    ref Node
                                        head =
                                            ref this.head;
                                    var head2 =
                                        head;
                                    // A competing dequeue may have moved head after lSlim was
                                    // read; the lock held must be the head's own.
                                    if (!ReferenceEquals(
                                            head2.l,
                                            lSlim
                                        )) {
                                        continue;
                                    }
                                    var value =
                                        head2.value;
                                    // A null value marks the empty sentinel, so an empty queue
                                    // returns null immediately without a claim and without
                                    // changing count or version.
                                    if (value is null) {
                                        return null;
                                    }

                                    // Claims the head node against a concurrent Remove of the same
                                    // node. If the claim is already taken, nothing is unlinked and
                                    // the loop spins until the other operation has replaced head.
                                    if (Interlocked.Exchange(
                                            ref head2.removed2,
                                            1
                                        ) == 0) {
                                        var next = head2.next;
                                        var unlinked = false;

                                        // Replaces the head node with an empty node if it is the only node. Otherwise, unlinks it and makes the next node the head node.
                                        if (ReferenceEquals(
                                                head2,
                                                next
                                            )) {
                                            // The only node is being dequeued, so it is replaced
                                            // by a fresh self-linked empty node. The out arguments
                                            // write the new node's locks into the queue's l, n and
                                            // p through the refs taken above.
                                            next = new Node(
                                                    out l,
                                                    out n,
                                                    out p
                                                );
                                            next.next = next;
                                            next.prev = next;
                                            head = next;
                                            unlinked = true;
                                        } else {
                                            var nextP = next.p;
                                            // Rewiring needs write access to the neighbours'
                                            // links: next.prev is guarded by next.p and prev.next
                                            // by prev.n. If either try fails, unlinked stays false
                                            // and the claim is undone below.
                                            if (nextP.TryEnterWriteLock(0)) {
                                                try {
                                                    Node prev =
                                                        head2.prev;
                                                    var prevN = prev.n;
                                                    if (prevN.TryEnterWriteLock(0)) {
                                                        try {
                                                            next.prev = prev;
                                                            prev.next = next;
                                                            head = next;
                                                            // The queue's lock fields must follow the new head
                                                            // so that later callers lock the node that is
                                                            // actually at the front.
                                                            p = nextP;
                                                            l = next.l;
                                                            n = next.n;
                                                            unlinked = true;
                                                        }
                                                        finally {
                                                            prevN.ExitWriteLock();
                                                        }
                                                    }
                                                }
                                                finally {
                                                    nextP.ExitWriteLock();
                                                }
                                            }
                                        }

                                        // Count and version change only after a successful unlink,
                                        // so a failed attempt leaves them untouched.
                                        if (unlinked) {
                                            // Decrements the count of items in the queue and increments the version number to indicate that a change has occurred.
                                            Interlocked.Add(
                                                ref this.count,
                                                -1
                                            );
                                            Interlocked.Add(
                                                ref this.version,
                                                1
                                            );
                                            // The write lock on the old head's l is still held
                                            // when this returns; the finally blocks release it on
                                            // the way out.
                                            return value;
                                        }

                                        // Releases the claim after a lock attempt fails, so that
                                        // this loop or a Remove call can claim the node again on
                                        // the next pass.
                                        Interlocked.Exchange(
                                            ref head2.removed2,
                                            0
                                        );
                                    }
                                }
                                finally {
                                    pSlim.ExitReadLock();
                                }
                            }
                        }
                        finally {
                            nSlim.ExitReadLock();
                        }
                    }
                }
                finally {
                    lSlim.ExitWriteLock();
                }
            }

            spinWait.SpinOnce();
        }
    }
    /// <summary>
    /// <para>
    /// Removes the specified node from the concurrent queue.
    /// </para>
    /// </summary>
    [SkipLocalsInit]
    public void Remove(
        Node node
    ) {
        var spinWait = new SpinWait();
        ref Node
            head =
                ref this.head;

        // The claim is taken once, before the loop. A second call for the same node, or a call for
        // a node already being dequeued, returns at once without changing count or version.
        if (Interlocked.Exchange(
                ref node.removed2,
                1
            ) != 0) {
            return;
        }

        while (true) {
            // The node's own locks are read directly. They are never replaced for a given node,
            // unlike the queue's head lock fields.
            var lSlim = node.l;
            if (lSlim.TryEnterWriteLock(0)) {
                try {
                    var nSlim = node.n;
                    // Upgradeable read locks are enough while the node is not the head. They are
                    // upgraded to write locks only below, when the queue's head fields must also
                    // change.
                    if (nSlim.TryEnterUpgradeableReadLock(0)) {
                        try {
                            var pSlim = node.p;
                            if (pSlim.TryEnterUpgradeableReadLock(0)) {
                                try {
                                    Node next = node.next;
                                    var nextP = next.p;
                                    // Same neighbour locking as in TryDequeue: next.p guards
                                    // next.prev and prev.n guards prev.next, both tried without
                                    // waiting.
                                    if (nextP.TryEnterWriteLock(0)) {
                                        try {
                                            Node prev =
                                                node.prev;
                                            var prevN = prev.n;
                                            if (prevN.TryEnterWriteLock(0)) {
                                                try {
                                                    var unlinked = false;

                                                    // Handles an edge-case where the node being removed is the last node in the queue.
                                                    if (ReferenceEquals(
                                                            node,
                                                            next
                                                        )) {
                                                        // Removing the last node leaves the queue empty, so
                                                        // a new self-linked sentinel becomes head. Its locks
                                                        // are written straight into the queue's fields.
                                                        next = new Node(
                                                                out this.l,
                                                                out this.n,
                                                                out this.p
                                                            );
                                                        next.next = next;
                                                        next.prev = next;
                                                        head = next;
                                                        unlinked = true;
                                                    } else {
                                                        // Whether this node is the head decides if the
                                                        // queue's head and lock fields must change with the
                                                        // links.
                                                        var isEqualHead =
                                                            ReferenceEquals(
                                                                head,
                                                                node
                                                            );

                                                        // The short-circuit skips the upgrade for a non-head
                                                        // node. For the head, a failed upgrade leaves
                                                        // unlinked false and the whole attempt is retried
                                                        // after releasing every lock.
                                                        if (!isEqualHead || nSlim.TryEnterWriteLock(0)) {
                                                            try {
                                                                if (!isEqualHead || pSlim.TryEnterWriteLock(0)) {
                                                                    try {
                                                                        next.prev = prev;
                                                                        prev.next = next;

                                                                        if (isEqualHead) {
                                                                            head = next;
                                                                            // The head lock fields must move with head, as in
                                                                            // TryDequeue, or later callers would lock the
                                                                            // removed node.
                                                                            this.p = nextP;
                                                                            this.l = next.l;
                                                                            this.n = next.n;
                                                                        }
                                                                        unlinked = true;
                                                                    }
                                                                    finally {
                                                                        if (isEqualHead) {
                                                                            pSlim.ExitWriteLock();
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            finally {
                                                                if (isEqualHead) {
                                                                    nSlim.ExitWriteLock();
                                                                }
                                                            }
                                                        }
                                                    }

                                                    // Unlike TryDequeue, the claim is not released when
                                                    // an attempt fails, because it was taken outside the
                                                    // loop and the loop keeps retrying until the unlink
                                                    // succeeds.
                                                    if (unlinked) {
                                                        // Decrements the count of items in the queue and increments the version number to indicate that the queue has been modified.
                                                        Interlocked.Add(
                                                            ref this.count,
                                                            -1
                                                        );
                                                        Interlocked.Add(
                                                            ref this.version,
                                                            1
                                                        );
                                                        return;
                                                    }
                                                }
                                                finally {
                                                    prevN.ExitWriteLock();
                                                }
                                            }
                                        }
                                        finally {
                                            nextP.ExitWriteLock();
                                        }
                                    }
                                }
                                finally {
                                    pSlim.ExitUpgradeableReadLock();
                                }
                            }
                        }
                        finally {
                            nSlim.ExitUpgradeableReadLock();
                        }
                    }
                }
                finally {
                    lSlim.ExitWriteLock();
                }
            }

            // Reached after any failed lock attempt; every lock taken in that attempt has already
            // been released by its finally block.
            spinWait.SpinOnce();
        }
    }
    /// <summary>
    /// <para>
    /// Retrieves an enumerator that iterates through the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// A <see cref="NodeEnumerator"/> that can be used to iterate through the concurrent queue.
    /// </returns>
    public NodeEnumerator GetEnumerator(
    ) =>
        new(
            this
        );
    /// <summary>
    /// <para>
    /// Retrieves an enumerator that iterates through the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// A <see cref="ValueEnumerator"/> that can be used to iterate through the concurrent queue.
    /// </returns>
    public ValueEnumerator GetValueEnumerator(
    ) =>
        new(
            this
        );

    /// <summary>
    /// <para>
    /// Retrieves an enumerator that iterates through the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// A <see cref="NodeEnumerator"/> that can be used to iterate through the concurrent queue.
    /// </returns>
    IEnumerator<Node>
    IEnumerable<Node>.
    GetEnumerator(
    ) =>
        new NodeEnumerator(
            this
        );
    /// <summary>
    /// <para>
    /// Retrieves an enumerator that iterates through the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// A <see cref="ValueEnumerator"/> that can be used to iterate through the concurrent queue.
    /// </returns>
    IEnumerator<object>
    IEnumerable<object>.
    GetEnumerator(
    ) =>
        new ValueEnumerator(
            this
        );
    /// <summary>
    /// <para>
    /// Retrieves an enumerator that iterates through the concurrent queue.
    /// </para>
    /// </summary>
    /// <returns>
    /// A <see cref="NodeEnumerator"/> that can be used to iterate through the concurrent queue.
    /// </returns>
    IEnumerator
    IEnumerable.
    GetEnumerator(
    ) =>
        new NodeEnumerator(
            this
        );

    /// <summary>
    /// <para>
    /// A node that uses three reader-writer lock slims.
    /// </para>
    /// </summary>
    public sealed class Node :
        CriticalFinalizerObject,
        IDisposable
    {
        /// <summary>
        /// <para>
        /// The lock for this node.
        /// </para>
        /// </summary>
        internal ReaderWriterLockSlim l;
        /// <summary>
        /// <para>
        /// The lock for the next link.
        /// </para>
        /// </summary>
        internal ReaderWriterLockSlim n;
        /// <summary>
        /// <para>
        /// The lock for the previous link.
        /// </para>
        /// </summary>
        internal ReaderWriterLockSlim p;
        /// <summary>
        /// <para>
        /// The next node.
        /// </para>
        /// </summary>
        internal Node next;
        /// <summary>
        /// <para>
        /// The previous node.
        /// </para>
        /// </summary>
        internal Node prev;
        /// <summary>
        /// <para>
        /// The stored value.
        /// </para>
        /// </summary>
        internal object? value;
        /// <summary>
        /// <para>
        /// Nonzero when the node is removed.
        /// </para>
        /// </summary>
        internal int removed;
        /// <summary>
        /// <para>
        /// Nonzero when the node is claimed for removal.
        /// </para>
        /// </summary>
        internal int removed2;

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="Node"/> class. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public
        Node(
        ) {
            // Each node owns three separate locks: l for the node itself, n for its next link and
            // p for its previous link. A link change therefore locks only the two neighbours
            // involved.
            this.l = new();
            this.n = new();
            this.p = new();
        }
        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="Node"/> class. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public
        Node(
            out ReaderWriterLockSlim l,
            out ReaderWriterLockSlim N,
            out ReaderWriterLockSlim P
        ) {
            ReaderWriterLockSlim lSlim;
            ReaderWriterLockSlim nSlim;
            ReaderWriterLockSlim pSlim;
            // The new locks are handed back through the out arguments so that a caller can store
            // them in the queue's head lock fields in one step.
            l = this.l = (lSlim = new());
            N = this.n = (nSlim = new());
            P = this.p = (pSlim = new());
        }
        /// <summary>
        /// <para>
        /// Finalizes an instance of the <see cref="Node"/> class. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        ~Node(
        ) {
            // The nested finally blocks make sure each of the three locks is disposed even if an
            // earlier Dispose call throws.
            try {
                this.l.Dispose();
            }
            finally {
                try {
                    this.n.Dispose();
                }
                finally {
                    this.p.Dispose();
                }
            }
        }
        /// <summary>
        /// <para>
        /// Suppresses finalization for this instance of the <see cref="Node"/> class. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void
        Dispose(
        ) {
            // Finalization is suppressed first, so the locks are not disposed a second time by the
            // finalizer after this call.
            try {
                GC.SuppressFinalize(
                    this
                );
            }
            finally {
                try {
                    this.l.Dispose();
                }
                finally {
                    try {
                        this.n.Dispose();
                    }
                    finally {
                        this.p.Dispose();
                    }
                }
            }
        }
    }
    /// <summary>
    /// <para>
    /// A struct representing enumerator that iterates through a concurrent queue based on its value.
    /// </para>
    /// </summary>
    public struct ValueEnumerator : IEnumerator<object>
    {
        /// <summary>
        /// <para>
        /// The backing <see cref="NodeEnumerator"/>.
        /// </para>
        /// </summary>
        private NodeEnumerator
            e;

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="ValueEnumerator"/> struct. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public
        ValueEnumerator(
            ConcurrentLinkedQueue
                q
        ) =>
            this.e = new(
                    q
                );

        /// <summary>
        /// <para>
        /// Retrieves the current value in the enumeration.
        /// </para>
        /// </summary>
        public readonly object
        Current {
            // Returns the value of the node the inner enumerator has positioned on. It throws in
            // the same cases as NodeEnumerator.Current.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get =>
                this.e.Current.value;
        }

        /// <summary>
        /// <para>
        /// Moves to the next position in the enumeration, if possible. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        /// <returns>
        /// True if the enumerator was successfully advanced to the next element, false if the enumerator has reached the end of the enumeration.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool
        MoveNext(
        ) =>
            this.e.MoveNext(
            );
        /// <summary>
        /// <para>
        /// Releases all resources used by the current instance. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void
        Dispose(
        ) =>
            this.e.Dispose(
            );
        /// <summary>
        /// <para>
        /// Resets the enumerator and moves it to the starting position in the queue. Uses <see cref="MethodImplOptions.AggressiveInlining"/>.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void
        Reset(
        ) =>
            this.e.Reset(
            );
    }
    /// <summary>
    /// <para>
    /// A struct representing an enumerator that iterates through a concurrent queue based on its node.
    /// </para>
    /// </summary>
    public struct NodeEnumerator : IEnumerator<Node>
    {
        /// <summary>
        /// <para>
        /// A backing reference to a <see cref="ConcurrentLinkedQueue"/>.
        /// </para>
        /// </summary>
        private ConcurrentLinkedQueue
            q;
        /// <summary>
        /// <para>
        /// The version number of the current (enumerating) state of the concurrent queue.
        /// </para>
        /// </summary>
        private int
            version;
        /// <summary>
        /// <para>
        /// Whether the enumerator has completed enumeration.
        /// </para>
        /// </summary>
        private bool
            completed;
        /// <summary>
        /// <para>
        /// The current node.
        /// </para>
        /// </summary>
        private Node?
            current;
        /// <summary>
        /// <para>
        /// The lock for reading the current node.
        /// </para>
        /// </summary>
        private CriticalFinalizerReaderLock?
            l;

        /// <summary>
        /// <para>
        /// Initializes a new instance of the <see cref="NodeEnumerator"/> struct.
        /// </para>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public
        NodeEnumerator(
            ConcurrentLinkedQueue
                q
        ) {
            this.q =
                q;
            // Any change made after this snapshot makes MoveNext and Reset throw instead of
            // walking a list that has been rewired.
            this.version =
                Internal2.InterlockedRead(
                    in q.version
                );
            this.completed =
                false;
            this.current =
                null;
            // While an item is current, the enumerator holds a read lock on that node's l.
            // Unlinking takes a write lock on that lock, so the node cannot be removed while it is
            // the current item.
            this.l =
                null;
        }

        /// <summary>
        /// <para>
        /// Retrieves the current node in the enumeration.
        /// </para>
        /// </summary>
        public readonly Node
        Current {
            [SkipLocalsInit]
            get {
                var completed =
                    this.completed;
                if (
                    !completed
                    &&
                    this.current is var current
                    &&
                    current is not null
                ) {
                    return
                        current;
                }

                // The argument tells the two failure cases apart: 1 after enumeration has
                // completed, 0 before the first successful MoveNext.
                throw Error.
                    InvalidOperationException_Enumeration(
                        completed
                        ?
                        (byte)1
                        :
                        (byte)0
                    );
            }
        }
        object
        IEnumerator.
            Current
        {
            get =>
                this.Current;
        }

        /// <summary>
        /// <para>
        /// Moves to the next position in the enumeration, if possible.
        /// </para>
        /// </summary>
        /// <returns>
        /// True if the enumerator was successfully advanced to the next element, false if the enumerator has reached the end of the enumeration.
        /// </returns>
        [SkipLocalsInit]
        public bool
        MoveNext(
        ) {
            var q =
                this.q;
            if (
                Internal2.InterlockedRead(
                    in q.version
                )
                !=
                this.version
            ) {
                // Argument 2 means the queue changed after the enumerator was created.
                throw Error.
                    InvalidOperationException_Enumeration(
                        2
                    );
            }

            if (
                this.completed
            ) {
                return
                    false;
            }

            ref var
                head =
                    ref q.head;
            ReaderWriterLockSlim
                l3;
            var next2 =
                this.current;
            bool advance;
            if (
                next2
                is not
                null
            ) {
                // Continuing from the current node, whose read lock is still held from the
                // previous call.
                l3 =
                    next2.l;
                advance =
                    true;
            } else {
                ref var
                    l =
                        ref q.l;

                var spinLock =
                    new SpinWait(
                    );
                // On the first call the queue's head lock is read again on every try, because a
                // dequeue may swap it. The loop spins until a read lock is taken.
                while (
                    (
                        l3 =
                            Internal2.InterlockedRead(
                                in l
                            )
                    )
                    .TryEnterReadLock(
                        0
                    )
                    is false
                )
                {
                    spinLock.
                    SpinOnce(
                    );
                }

                next2 =
                    head;
                // An empty sentinel means there is nothing to enumerate, so the lock is released
                // at once and enumeration completes.
                if (
                    next2.value is null
                ) {
                    l3.
                    ExitReadLock(
                    );
                    this.completed =
                        true;
                    this.current =
                        null;
                    return
                        false;
                }

                // The head itself is the first candidate, so the first pass checks it without
                // stepping forward.
                advance =
                    false;
            }

            while (true) {
                if (
                    advance
                ) {
                    bool reachedEnd;
                    try {
                        var l2 = next2.n;
                        // The next link is read under the node's n read lock so that a concurrent
                        // unlink cannot change it during the read.
                        l2.EnterReadLock();

                        try {
                            Node next3 = next2;
                            next2 = next2.next;
                            // The walk ends on a self-linked node or on wrapping back to head.
                            // Head is read again here, so a head change during the walk also
                            // decides where it stops.
                            reachedEnd =
                                ReferenceEquals(next3, next2)
                                ||
                                ReferenceEquals(head, next2);
                        }
                        finally {
                            l2.ExitReadLock();
                        }
                    }
                    finally {
                        // The previous node's read lock is released before the next node's lock is
                        // taken, so at most one node lock is held between steps.
                        l3.ExitReadLock();
                        GC.
                        SuppressFinalize(
                                this.l!
                            );
                        this.l =
                            null;
                    }

                    if (
                        reachedEnd
                    ) {
                        this.completed =
                            true;
                        this.current =
                            null;
                        return
                            false;
                    }

                    (
                        l3 =
                            next2.l
                    )
                    .EnterReadLock(
                    );
                }

                // The wrapper keeps the read lock so that Dispose can release it later. Its
                // finalizer is suppressed once the lock has been released normally.
                this.l =
                    new(
                        l3
                    );

                // Nodes that are marked removed or claimed for removal are skipped, so an item
                // being dequeued or removed at the same moment is not yielded.
                var removedCombined =
                    Internal2.InterlockedRead(
                        in next2.removed
                    )
                    |
                    Internal2.InterlockedRead(
                        in next2.removed2
                    );
                if (
                    removedCombined
                    is
                    0
                ) {
                    this.current =
                        next2;
                    return
                        true;
                }

                advance =
                    true;
            }
        }
        /// <summary>
        /// <para>
        /// Resets the enumerator and moves it to the starting position in the queue.
        /// </para>
        /// </summary>
        public void
        Reset(
        ) {
            // Reset is refused after any change, with the same error as MoveNext, because the
            // version snapshot would no longer match.
            if (
                Internal2.InterlockedRead(
                    in this.q.version
                )
                is var version0
                &&
                version0
                ==
                this.version
            ) {
                // Reset clears the position and releases a read lock that may still be
                // held on the current node.
                this.Dispose(
                );
                this.completed =
                    false;
                return;
            }

            throw Error.
                InvalidOperationException_Enumeration(
                    2
                );
        }
        /// <summary>
        /// <para>
        /// Releases all resources used by the current instance.
        /// </para>
        /// </summary>
        [SkipLocalsInit]
        public void
        Dispose(
        ) {
            // Marks the enumeration as complete and releases the read lock that is currently held, if any.
            this.completed =
                true;
            this.current =
                null;
            ref var
                l =
                    ref this.l;
            // The lock is released only if one is held, so calling Dispose again, or after
            // enumeration completed, does nothing.
            if (
                l
                is
                CriticalFinalizerReaderLock l0
            ) {
                try {
                    // The field is cleared before the lock is released, so a repeated Dispose
                    // cannot release the same lock twice even if ExitReadLock throws.
                    l =
                        null;

                    l0.Lock.ExitReadLock(
                    );
                }
                finally {
                    GC.
                    SuppressFinalize(
                            l0
                        );
                }
            }
        }
    }
#nullable restore
}

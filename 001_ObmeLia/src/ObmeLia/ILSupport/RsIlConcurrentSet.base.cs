using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
namespace ObmeLia.ILSupport;
public abstract partial class
RsIlConcurrentSetBase<T> :
IEnumerable<T>,
IRsIlConcurrentSet<T>,
IRsIlConcurrentSetBase
{
    /// <summary>
    /// Assigned once by the constructors and never replaced, so every user waits on the same lock.
    /// </summary>
    private readonly ReaderWriterLockSlim l;

    public abstract int Count { get; }

    /// <summary>
    /// Returns the inner set unguarded; callers must hold the lock from GetLock while they use it.
    /// </summary>
    public abstract HashSet<T> GetSet();

    protected abstract IEnumerator<T> GetEnumeratorImpl();

    /// <summary>
    /// Every set instance owns one lock, created here with the default recursion policy.
    /// </summary>
    public
    RsIlConcurrentSetBase() :
    base() =>
        this.l =
            new();
    /// <summary>
    /// The recursion policy is fixed when the set is created and applies to all users of the lock
    /// returned by GetLock.
    /// </summary>
    public
    RsIlConcurrentSetBase(
        LockRecursionPolicy
            recursionPolicy
    ) :
    base() =>
        this.l =
            new(
                    recursionPolicy
                );

    /// <summary>
    /// Returns the same lock instance every time, so external callers coordinate on the set's own
    /// lock.
    /// </summary>
    [return: NotNull]
    public ReaderWriterLockSlim
    GetLock(
    ) =>
        this.l;

    [MethodImpl(
            MethodImplOptions.
            AggressiveInlining
        )
    ]
    IEnumerator<T>
    IEnumerable<T>.GetEnumerator(
    ) =>
        this.
        GetEnumeratorImpl(
        );
    [MethodImpl(
            MethodImplOptions.
            AggressiveInlining
        )
    ]
    IEnumerator
    IEnumerable.GetEnumerator(
    ) =>
        this.
        GetEnumeratorImpl(
        );
}

using System.Collections.Generic;

namespace ObmeLia.ILSupport;

/// <summary>
/// A set of <typeparamref name="T"/> guarded by its lock; GetSet returns the unguarded inner set,
/// to be read only while the lock is held.
/// </summary>
public interface IRsIlConcurrentSet<T> : IRsIlConcurrentSetBase
{
    HashSet<T> GetSet();
}

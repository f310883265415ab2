namespace ObmeLia.Collections.Generic;

/// <summary>
/// A list guarded by its own lock; the list returned by GetList is the unguarded inner list.
/// </summary>
public interface IConcurrentList<T>
{
    IList<T> GetList();
}

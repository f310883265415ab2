namespace ObmeLia.Collections;

/// <summary>
/// The non-generic view of a list guarded by its own lock; GetList returns the unguarded inner
/// list.
/// </summary>
public interface IConcurrentList
{
    System.Collections.IList GetList();
}

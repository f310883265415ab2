namespace ObmeLia.Collections.Generic;

/// <summary>
/// A set guarded by its own lock; the set returned by GetSet is the unguarded inner set.
/// </summary>
public interface IConcurrentSet<T>
{
	ISet<T> GetSet();
}

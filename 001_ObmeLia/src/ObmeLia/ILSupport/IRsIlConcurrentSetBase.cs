using System.Threading;

namespace ObmeLia.ILSupport;

/// <summary>
/// A set guarded by a reader-writer lock that callers can take themselves.
/// </summary>
public interface IRsIlConcurrentSetBase
{
    ReaderWriterLockSlim GetLock();
}

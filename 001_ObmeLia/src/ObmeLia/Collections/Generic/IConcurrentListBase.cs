namespace ObmeLia.Collections.Generic;

/// <summary>
/// A list guarded by a reader-writer lock that callers can take themselves.
/// </summary>
public interface IConcurrentListBase
{
    ReaderWriterLockSlim GetLock();
}

using System.Runtime.CompilerServices;

namespace ObmeLia.Collections.Generic;

/// <summary>
/// Helpers shared by the concurrent collections.
/// </summary>
internal static class ConcurrentCollectionHelpers
{
    /// <summary>
    /// Reads the field with an interlocked operation, so the value is never torn or cached.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int InterlockedRead(this in int location) => Internal2.InterlockedRead(in location);
}

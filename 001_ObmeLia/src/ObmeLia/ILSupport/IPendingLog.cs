using System.Diagnostics.CodeAnalysis;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Where a pending entry was first referenced, so an entry still pending after the last file
    /// is reported with its file and position. Position may return a reference into a struct
    /// that implements it.
    /// </summary>
    public interface IPendingLog
    {
        string FileName { get; }

        ref Position Position { [UnscopedRef] get; }
    }
}

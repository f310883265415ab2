using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Common base for items stored in RvaData.Elements. Its critical finalizer lets Blob release
    /// its stream.
    /// </summary>
    public abstract class RvaDataItem : CriticalFinalizerObject
    {
    }
    /// <summary>
    /// An RvaData entry that splices in another block's bytes. Data stays null until the reference
    /// is resolved, and WriteData skips null targets.
    /// </summary>
    public sealed class RvaDataRefItem : RvaDataItem, IPending, IPendingLog
    {
        public RvaData Data;
        internal bool IsError;
        public readonly string Name;
        string fileName;
        Position position;
        public string FileName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => fileName;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => fileName = value;
        }

        public ref Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRefItem() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRefItem(string name, string fileName, Position position) : this(name, fileName, in position) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaDataRefItem(string name, string fileName, in Position position)
        {
            Name = name;
            this.fileName = fileName;
            this.position = position;
        }
    }
}

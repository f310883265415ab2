using dnlib.DotNet;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A property referenced before its declaration was read. Key is the reference; Value, when set,
    /// is the placeholder definition that the declaration completes later.
    /// </summary>
    internal struct PendingPropertyDef : IPending, IPendingLog
    {
        public IMemberRef Key;
        public PropertyDef? Value;
        string fileName;
        Position position;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingPropertyDef(IMemberRef key) : this() => Key = key;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingPropertyDef(PropertyDef value, string fileName, in Position position)
        {
            Key = value;
            Value = value;
            this.fileName = fileName;
            this.position = position;
        }

        public readonly IMemberRef ValueOrKey
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Value ?? Key;
        }

        public readonly string FileName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => fileName;
        }

        [UnscopedRef]
        public ref Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref position;
        }
    }
}

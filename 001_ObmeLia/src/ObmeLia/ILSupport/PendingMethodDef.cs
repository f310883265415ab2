using dnlib.DotNet;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A method referenced before its declaration was read. Key is the reference; Value, when set,
    /// is the placeholder definition that the declaration completes later.
    /// </summary>
    internal struct PendingMethodDef : IPending, IPendingLog
    {
        public IMethodDefOrRef Key;
        public MethodDef? Value;
        string fileName;
        Position position;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingMethodDef(IMethodDefOrRef key) : this() => Key = key;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PendingMethodDef(MethodDef value, string fileName, in Position position)
        {
            Key = value;
            Value = value;
            this.fileName = fileName;
            this.position = position;
        }

        public readonly IMethodDefOrRef ValueOrKey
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

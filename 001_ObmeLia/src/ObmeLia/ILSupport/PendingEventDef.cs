using dnlib.DotNet;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// An event referenced before its declaration was read, as its comparer sees it: Key is
    /// the reference; Value, when set, is the placeholder definition that the declaration completes.
    /// </summary>
    internal struct PendingEventDef
    {
        public IMemberRef Key;
        public EventDef? Value;

        public readonly IMemberRef ValueOrKey
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Value ?? Key;
        }
    }
}

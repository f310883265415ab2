/*
 * Mutable singly linked node: a ulong c plus an optional link p to another node, null ending the
 * chain.
 */
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    internal sealed class PrevPos
    {
        public ulong c;
        public PrevPos? p;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public PrevPos(ulong c, PrevPos? p) => (this.c, this.p) = (c, p);
    }
}

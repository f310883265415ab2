using System.Collections.Generic;
using System.Runtime.CompilerServices;
using dnlib.DotNet.Emit;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A range of a method body, "start to end" by labels, or by instruction indexes for a scope
    /// block. The end is exclusive: it names the first instruction after the range.
    /// </summary>
    struct IndexOrLabelBlock
    {
        public Label? StartLabel;
        public Label? EndLabel;
        public int StartIndex;
        public int EndIndex;
        public bool Init;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IndexOrLabelBlock(Label startLabel, Label endLabel)
            => (StartLabel, EndLabel, StartIndex, EndIndex, Init) = (startLabel, endLabel, -1, -1, true);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IndexOrLabelBlock(int startIndex, int endIndex)
            => (StartLabel, EndLabel, StartIndex, EndIndex, Init) = (null, null, startIndex, endIndex, true);

        /// <summary>
        /// Returns the first instruction of the range and gives the one after it in end; null stands
        /// for the end of the method.
        /// </summary>
        [SkipLocalsInit]
        public readonly Instruction? GetTargets(IList<Instruction> instructions, out Instruction? end, ref CilBuilder builder)
        {
            end = new IndexOrLabel { Label = EndLabel, Index = EndIndex, Init = Init }.GetTarget(instructions, ref builder);
            return new IndexOrLabel { Label = StartLabel, Index = StartIndex, Init = Init }.GetTarget(instructions, ref builder);
        }
    }
}

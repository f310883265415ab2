using System.Collections.Generic;
using System.Runtime.CompilerServices;
using dnlib.DotNet.Emit;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A position in a method body given by a label, or by the index of an instruction (a scope
    /// block's start). The default value, with Init false, stands for none, e.g. no filter.
    /// </summary>
    struct IndexOrLabel
    {
        public Label? Label;
        public int Index;
        public bool Init;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IndexOrLabel(Label label) => (Label, Index, Init) = (label, -1, true);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IndexOrLabel(int index) => (Label, Index, Init) = (null, index, true);

        /// <summary>
        /// Null when not set, or when the position is after the last instruction.
        /// </summary>
        [SkipLocalsInit]
        public readonly Instruction? GetTarget(IList<Instruction> instructions, ref CilBuilder builder)
            => !Init ? null
                : Label is not null ? Label.GetTarget(Label, instructions, ref builder)
                : Index != instructions.Count ? instructions[Index] : null;
    }
}

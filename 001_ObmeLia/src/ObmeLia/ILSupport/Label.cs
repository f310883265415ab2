using System.Collections.Generic;
using System.Runtime.CompilerServices;
using dnlib.DotNet.Emit;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// A named position in a method body. Labels compare by name; CilBuilder keeps one instance
    /// per name, whose TargetIndex is the index of the instruction the label stands before, or -1
    /// while it is not defined yet.
    /// </summary>
    sealed class Label
    {
        public readonly string Name;
        public int TargetIndex;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Label(string name, int targetIndex)
        {
            Name = name;
            TargetIndex = targetIndex;
        }

        /// <summary>
        /// Resolves the label through the builder's labels to its instruction. A label after the
        /// last instruction gives null, which ends an exception block at the end of the method.
        /// </summary>
        /// <exception cref="IlFormatException">No label of that name is defined.</exception>
        [SkipLocalsInit]
        public static Instruction? GetTarget(Label label, IList<Instruction> instructions, ref CilBuilder builder)
        {
            var index = builder.GetTargetIndex(label);
            if (index < 0)
                throw new IlFormatException("Label not defined. Name: '" + label.Name + '\'');
            return index != instructions.Count ? instructions[index] : null;
        }
    }
}

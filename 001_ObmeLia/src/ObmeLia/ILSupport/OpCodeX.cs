using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using dnlib.DotNet.Emit;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Looks up IL instruction names ("nop", "ldarg.0", "tail." ...) by their exact, case-sensitive
    /// spelling, as dnlib's opcode tables name them.
    /// </summary>
    public static class OpCodeX
    {
        private static readonly Dictionary<string, OpCode> opCodes = OpCodes.OneByteOpCodes.Concat(OpCodes.TwoByteOpCodes)
            .Where(opCode => opCode.Code != Code.UNKNOWN1 && opCode.Code != Code.UNKNOWN2)
            .ToDictionary(opCode => opCode.Name);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsDefined(string? value)
            => value != null && opCodes.ContainsKey(value);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TryParse(string? value, [MaybeNullWhen(false)] out OpCode result)
        {
            if (value != null)
                return opCodes.TryGetValue(value, out result);
            result = null;
            return false;
        }
    }
}

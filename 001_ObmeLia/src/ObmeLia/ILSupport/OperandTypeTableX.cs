/*
 * Maps a CLR type, or the runtime type of a boxed value, to an OperandTypeTable category.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    public static class OperandTypeTableX
    {
        public const OperandTypeTable MinValue = OperandTypeTable.Int32,
                                      MaxValue = OperandTypeTable.ByRef;

        /// <summary>
        /// Only the upper bound is checked, so any value at or below ByRef passes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Verify(this OperandTypeTable value)
            => value <= MaxValue;

        public static OperandTypeTable GetOperandTypeTable([MaybeNull] Type value)
        {
            // A null type gives None, whereas the object overload maps null to O.
            if (value is null) return OperandTypeTable.None;
            // Signed and unsigned forms share a category. Any type not listed, such as short or
            // bool, falls through to O.
            if (typeof(int) == value || typeof(uint) == value) return OperandTypeTable.Int32;
            if (typeof(long) == value || typeof(ulong) == value) return OperandTypeTable.Int64;
            if (typeof(float) == value || typeof(double) == value) return OperandTypeTable.F;
            if (typeof(nint) == value || typeof(nuint) == value) return OperandTypeTable.NativeInt32;
            // By-ref types and the reflection Pointer wrapper both map to ByRef.
            if (value.IsByRef || typeof(System.Reflection.Pointer) == value) return OperandTypeTable.ByRef;
            else return OperandTypeTable.O;
        }

        public static OperandTypeTable GetOperandTypeTable([MaybeNull] object value)
        {
            if (value is null) return OperandTypeTable.O;
            switch (value)
            {
                case int   _:
                case uint  _: return OperandTypeTable.Int32;

                case long  _:
                case ulong _: return OperandTypeTable.Int64;

                case float  _:
                case double _: return OperandTypeTable.F;

                case nint  _:
                case nuint _: return OperandTypeTable.NativeInt32;

                // A boxed value is never a by-ref, so only a reflection Pointer yields ByRef here.
                case System.Reflection.Pointer _: return OperandTypeTable.ByRef;
            }
            return OperandTypeTable.O;
        }
    }
}

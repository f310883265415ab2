using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using dnlib.DotNet;
using dnlib.DotNet.Emit;
using static ObmeLia.Comparison.Equality.Generic.EqualityX;

namespace ObmeLia.ILSupport
{
    static partial class EqualityX
    {
        /// <summary>
        /// Two constants are equal only when their element types match and their boxed values
        /// compare equal under that type's rules. Two nulls count as equal.
        /// </summary>
        public static bool ConstantEquals(Constant a, Constant b)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            if (a.Type != b.Type)
                return false;

            object va = a.Value;
            object vb = b.Value;

            // The unboxing casts below assume each Value's boxed type matches its Type. A mismatch
            // throws InvalidCastException instead of returning false.
            switch (a.Type)
            {
                case ElementType.String: return string.Equals((string)va, (string)vb);
                case ElementType.Boolean: return (bool)va == (bool)vb;
                case ElementType.Char: return (char)va == (char)vb;
                case ElementType.I1: return (sbyte)va == (sbyte)vb;
                case ElementType.U1: return (byte)va == (byte)vb;
                case ElementType.I2: return (short)va == (short)vb;
                case ElementType.U2: return (ushort)va == (ushort)vb;
                case ElementType.I4: return (int)va == (int)vb;
                case ElementType.U4: return (uint)va == (uint)vb;
                case ElementType.I8: return (long)va == (long)vb;
                case ElementType.U8: return (ulong)va == (ulong)vb;
                // Floats go through SingleEquals and doubles through DoubleEquals, so NaN equals
                // NaN. Plain == would make a NaN constant unequal to itself.
                case ElementType.R4: return SingleEquals((float)va, (float)vb);
                case ElementType.R8: return DoubleEquals((double)va, (double)vb);
                case ElementType.Void: return true;
                // End and Object constants use reference equality on the boxed values. Two
                // distinct boxes holding the same value are unequal, while two nulls are equal.
                case ElementType.End:
                case ElementType.Object: return va == vb;
            }

            // Element types not listed above fall back to object.Equals. Two null values are
            // equal, and a null value on only one side is unequal.
            if (!ReferenceEquals(va, vb))
            {
                if (va is null)
                    return false;

                return va.Equals(vb);
            }

            return true;

        }

        /// <summary>
        /// The native types must match first, and the cast in each case relies on that. A native
        /// type with no case here returns false.
        /// </summary>
        public static bool MarshalTypeEquals(MarshalType a, MarshalType b, ModuleDef source)
        {
            if (ReferenceEquals(a, b))
                return true;

            if (a is null || b is null)
                return false;

            if (a.NativeType != b.NativeType)
                return false;

            switch (a.NativeType)
            {
                case NativeType.SafeArray:
                    {
                        var x = (SafeArrayMarshalType)a;
                        var y = (SafeArrayMarshalType)b;

                        if (x.VariantType != y.VariantType)
                            return false;

                        // The user-defined subtype is resolved and compared in the context of the
                        // source module.
                        var c = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes, source);
                        return c.Equals(x.UserDefinedSubType, y.UserDefinedSubType);
                    }

                case NativeType.Array:
                    {
                        var x = (ArrayMarshalType)a;
                        var y = (ArrayMarshalType)b;

                        // A negative ParamNumber, Size or Flags means the value is unset. Any two
                        // unset values are equal, and set versus unset is unequal. For example, -1
                        // and -5 match, but -1 and 0 do not.
                        if (x.ParamNumber > -1)
                        {
                            if (x.ParamNumber != y.ParamNumber)
                                return false;
                        }
                        else if (y.ParamNumber > -1)
                            return false;

                        if (x.Size > -1)
                        {
                            if (x.Size != y.Size)
                                return false;
                        }
                        else if (y.Size > -1)
                            return false;

                        if (x.ElementType != y.ElementType)
                            return false;

                        if (x.Flags >= 0)
                            return x.Flags == y.Flags;

                        return y.Flags < 0;
                    }

                case NativeType.FixedArray:
                    {
                        var x = (FixedArrayMarshalType)a;
                        var y = (FixedArrayMarshalType)b;

                        if (x.ElementType != y.ElementType)
                            return false;

                        if (x.Size >= 0)
                            return x.Size == y.Size;

                        return y.Size < 0;
                    }

                case NativeType.FixedSysString:
                    {
                        var x = (FixedSysStringMarshalType)a;
                        var y = (FixedSysStringMarshalType)b;

                        if (x.Size >= 0)
                            return x.Size == y.Size;

                        return y.Size < 0;
                    }

                case NativeType.IntF:
                case NativeType.IUnknown:
                case NativeType.IDispatch:
                    {
                        var x = (InterfaceMarshalType)a;
                        var y = (InterfaceMarshalType)b;

                        // A negative IidParamIndex means no index. Both sides must be unset, or
                        // both must be set to the same index.
                        int first = x.IidParamIndex;
                        int second = y.IidParamIndex;

                        if (first >= 0)
                            return first == second;

                        return second < 0;
                    }

                case NativeType.CustomMarshaler:
                    {
                        var x = (CustomMarshalType)a;
                        var y = (CustomMarshalType)b;

                        // The marshaler type, native type name, cookie and GUID must all match.
                        var c = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes, source);
                        if (!c.Equals(x.CustomMarshaler, y.CustomMarshaler))
                            return false;

                        if (!UTF8String.Equals(x.NativeTypeName, y.NativeTypeName))
                            return false;

                        if (!UTF8String.Equals(x.Cookie, y.Cookie))
                            return false;

                        return UTF8String.Equals(x.Guid, y.Guid);
                    }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), SecuritySafeCritical]
        unsafe public static bool SingleEquals(float a, float b)
        {
            // Shifting left by one drops the sign bit. Any NaN then exceeds 0xFF000000, because
            // its exponent is all ones and its mantissa is nonzero. Infinity lands exactly on
            // 0xFF000000. For example, 0x7FC00000 << 1 = 0xFF800000. So every NaN equals every
            // other NaN, and +0 equals -0 through a == b.
            return a == b || (*(uint*)&a << 1 > 0xFF000000 && *(uint*)&b << 1 > 0xFF000000);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), SecuritySafeCritical]
        unsafe public static bool DoubleEquals(double a, double b)
        {
            // This is the double version of the same NaN test. 0x7FF8000000000000 << 1 =
            // 0xFFF0000000000000, which is greater than 0xFFE0000000000000, while infinity shifts
            // to exactly that bound.
            return a == b || (*(ulong*)&a << 1 > 0xFFE0000000000000UL && *(ulong*)&b << 1 > 0xFFE0000000000000UL);
        }

        [SecurityCritical]
        unsafe public static bool CANamedArgumentEquals(void* reader, CANamedArgument cA, CANamedArgument cB, ModuleDef src, ModuleDef dst)
        {
            if (ReferenceEquals(cA, cB))
                return true;

            if (cA is null || cB is null)
                return false;

            if (cA.IsField != cB.IsField)
                return false;

            // ToSystemStringOrEmpty makes a null name equal an empty name.
            if (!string.Equals(UTF8String.ToSystemStringOrEmpty(cA.Name), UTF8String.ToSystemStringOrEmpty(cB.Name)))
                return false;

            TypeSig typeA = cA.Type;
            TypeSig typeB = cB.Type;

            var comparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes, src);
            // The type is compared first in the source module's context. If that fails and a
            // destination module is given, the comparison is retried in the destination's context,
            // so a type that only resolves there can still match.
            if (!comparer.Equals(typeA, typeB))
            {
                if (dst is null)
                    return false;

                comparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes, dst);
                if (!comparer.Equals(typeA, typeB))
                    return false;
            }

            return CAArgumentEquals(reader, cA.Argument, cB.Argument, src, dst);
        }

        /// <summary>
        /// The hash ignores type scope and the argument value. Arguments that are equal under the
        /// scoped comparison therefore still get the same hash. Null hashes to 0.
        /// </summary>
        public static int CANamedArgumentGetHashCode(CANamedArgument c)
        {
            if (c is null)
                return 0;

            var comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers | SigComparerOptions.IgnoreMultiDimensionalArrayLowerBoundsAndSizes);
            return comparer.GetHashCode(c.Type) ^
                   UTF8String.ToSystemStringOrEmpty(c.Name).GetHashCode() ^
                   c.IsField.GetHashCode();
        }
    }
}

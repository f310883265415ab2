/*
 * Provides array copying that accepts 64-bit and native-sized counts, along with low-level helpers
 * used across the library: prime and integer-square-root math for hash sizing, interlocked reads,
 * a pool of reusable StringBuilder objects, and classes that overlay the memory of strings and
 * arrays. The int, uint, long and ulong Copy overloads validate and narrow their arguments before
 * passing them to the nuint overloads. The nuint overload hands 32-bit-sized counts to Array.Copy,
 * moves raw bytes for same-typed single-dimensional arrays, and otherwise copies element by
 * element. That element-wise path calls non-public Array members bound once by reflection in the
 * static constructor, and falls back to GetValue and SetValue when a binding is absent.
 * StringBuilderCache keeps one builder per thread and spills extra builders into a queue shared by
 * all threads.
 */
using ObmeLia.Runtime.InteropServices;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Threading;

namespace ObmeLia
{
    using static Internal2;
    using static ObmeLia.Memory.Unsafe;
    public static partial class ArrayX
    {
        internal static readonly bool ArrayDelegatesMissing;
        /// <summary>
        /// Each delegate is null when its reflected member was not found, and every call site
        /// checks for null before invoking it.
        /// </summary>
        private static readonly Func<Array, Array, bool> _Array_IsSimpleCopy;
        private static readonly Action<Array, int, Array, int, int> _Array_CopySlow;
        private static readonly Action<Array, object?, nint> _Array_InternalSetValue;
        /// <summary>
        /// True when the native unsigned value survives a round trip through uint, that is, it has
        /// no bits above bit 31; 0x1_0000_0000 fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsIndex32(nuint value) => (uint)value == value;
        /// <summary>
        /// Signed form: true when the value lies within the int range, so -1 passes and 2^31 fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsIndex32(nint value) => (int)value == value;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static uint ToIndex32(nuint value) => (uint)value;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static int ToIndex32(nint value) => (int)value;
        public static void Copy(Array source, Array destination, int count) => Copy(source, destination, (nuint)count);
        public static void Copy(Array source, int sourceIndex, Array destination, int destinationIndex, int count) => Copy(source, (nuint)sourceIndex, destination, (nuint)destinationIndex, (nuint)count);
        public static void Copy(Array source, Array destination, uint count) => Copy(source, destination, (nuint)count);
        public static void Copy(Array source, uint sourceIndex, Array destination, uint destinationIndex, uint count) => Copy(source, (nuint)sourceIndex, destination, (nuint)destinationIndex, (nuint)count);
        public static void Copy(Array source, Array destination, long count)
        {
            // A negative count is rejected before the cast, since (ulong)-1 would otherwise reach
            // the size check as 18446744073709551615.
            if (count < 0) Throw.ArgumentOutOfRangeException_NeedNonNegNum(ThrowArg.count);
            Copy(source, destination, (ulong)count);
        }
        public static void Copy(Array source, long sourceIndex, Array destination, long destinationIndex, long count)
        {
            // OR-ing the three signed values gives a negative result exactly when any of them is
            // negative, because only a negative operand carries the sign bit. The conditional then
            // names the first negative argument, in the order sourceIndex, destinationIndex,
            // count.
            if ((sourceIndex | destinationIndex | count) < 0) Throw.ArgumentOutOfRangeException_NeedNonNegNum(sourceIndex < 0 ? ThrowArg.sourceIndex : destinationIndex < 0 ? ThrowArg.destinationIndex : ThrowArg.count);
            Copy(source, (ulong)sourceIndex, destination, (ulong)destinationIndex, (ulong)count);
        }
        public static void Copy(Array source, Array destination, ulong count)
        {
            // On 64-bit platforms nuint holds every ulong, so this never throws; on 32-bit
            // platforms a count above uint.MaxValue loses bits in the cast and is rejected.
            if ((nuint)count != count) Throw.ArgumentOutOfRangeException_HugeArrayNotSupported();
            Copy(source, destination, (nuint)count);
        }
        public static void Copy(Array source, ulong sourceIndex, Array destination, ulong destinationIndex, ulong count)
        {
            // OR-ing the three values lets one narrowing test cover them all: a bit above the
            // nuint width in any of them stays in the OR, the cast drops it, and the comparison
            // fails.
            if (((nuint)(sourceIndex | destinationIndex | count)) != (sourceIndex | destinationIndex | count)) Throw.ArgumentOutOfRangeException_HugeArrayNotSupported();
            Copy(source, (nuint)sourceIndex, destination, (nuint)destinationIndex, (nuint)count);
        }
        /// <summary>
        /// Counts that pass IsIndex32, or any count when the RuntimeInformationX switch is on, go
        /// to Array.Copy, which does its own null and range checks. Only the remaining counts reach
        /// the null checks and paths below.
        /// </summary>
        [SkipLocalsInit]
        public static unsafe void Copy(Array source, Array destination, nuint count)
        {
            if (RuntimeInformationX.UseOriginalForArrays() || ArrayX.IsIndex32(count))
            {
                Array.Copy(source, destination, (int)ArrayX.ToIndex32(count));
                return;
            }
            if (source is null || destination is null)
            {
                Throw.ArgumentNullException(source is null ? ThrowArg.source : ThrowArg.destination);
            }
            Type arrayType;
            nuint cbCount;
            // The raw byte move is used only when both arrays share one type, are
            // single-dimensional and hold at least count elements. Anything else goes to the
            // element-wise path.
            if ((arrayType = source.GetType()) == destination.GetType() &&
                arrayType.IsSZArray &&
                source.GetLengthNu() >= count && destination.GetLengthNu() >= count)
            {
                Type elementType = arrayType.GetElementType()!;
                // Byte length is the element size times count; for an int[] and count 5 that is 4
                // × 5 = 20 bytes.
                cbCount = (nuint)RuntimeHelpers.SizeOf(elementType.TypeHandle) * count;
                // Both references point at element zero, so the move always starts at the
                // beginning of each array.
                ref byte sourceData = ref GetArrayDataReference(source);
                ref byte destinationData = ref GetArrayDataReference(destination);

                // Elements that are or contain object references must be copied with write
                // barriers so the garbage collector sees the new references; plain data can be
                // moved as raw bytes.
                if (elementType.IsReferenceOrContainsReferences())
                {
                    Memory.Unsafe.BulkMoveWithWriteBarrier(ref destinationData, ref sourceData, cbCount);
                }
                else
                {
                    Memory.Unsafe.Memmove(ref destinationData, ref sourceData, cbCount);
                }
            }
            else
            {
                // Passing each array's lower bound as the start index makes CopyImpl's offset
                // zero, so its checks reduce to count against each array's length.
                CopyImpl(source, (uint)source.GetLowerBound(0), destination, (uint)destination.GetLowerBound(0), count, reliable: false);
            }
        }
        /// <summary>
        /// Checks the range against both arrays, from each one's lower bound, as Array.Copy does,
        /// then copies element by element.
        /// </summary>
        private static void CopyImpl(Array source, uint sourceIndex, Array destination, uint destinationIndex, nuint count, bool reliable)
        {
            // Offset from the lower bound plus count must not exceed the length. For example,
            // lower bound 0, index 0 and count 10 against a source of length 8 throws for source.
            if (sourceIndex - (uint)source.GetLowerBound(0) + count > source.GetLengthNu()) throw Error.ArgumentException_LongerThanArray(ThrowArg.source);
            if (destinationIndex - (uint)destination.GetLowerBound(0) + count > destination.GetLengthNu()) throw Error.ArgumentException_LongerThanArray(ThrowArg.destination);
            // With uint indexes and a nuint count, overload resolution picks the nuint CopySlow
            // below.
            CopySlow(source, sourceIndex, destination, destinationIndex, count);
        }
        /// <summary>
        /// The native index is widened to long so the GetValue overload that takes a 64-bit index
        /// is used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static object? InternalGetValue(Array array, nint index) => array.GetValue((long)index);
        /// <summary>
        /// The reflected delegate takes the value before the index, matching the bound member's
        /// parameter order. The array goes in as the first argument because the delegate binds an
        /// instance method as an open delegate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void InternalSetValue(Array array, nint index, object? value)
        {
            if (_Array_InternalSetValue is not null) _Array_InternalSetValue(array, value, index);
            else array.SetValue(value, (long)index);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Clear(Array array) => Array.Clear(array);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Clear(Array array, int index, int length) => Array.Clear(array, index, length);
        /// <summary>
        /// Reports false when the reflected member was not bound, rather than throwing.
        /// </summary>
        private static bool IsSimpleCopy(Array sourceArray, Array destinationArray) => _Array_IsSimpleCopy?.Invoke(sourceArray, destinationArray) ?? false;
        /// <summary>
        /// Uses the runtime's own element-wise copy when it is bound. Otherwise it reads and writes
        /// one element at a time through GetValue and SetValue, advancing both indexes together;
        /// count-- != 0 runs the body exactly count times for count ≥ 0.
        /// </summary>
        private static void CopySlow(Array sourceArray, int sourceIndex, Array destinationArray, int destinationIndex, int count)
        {
            if (_Array_CopySlow is not null) _Array_CopySlow(sourceArray, sourceIndex, destinationArray, destinationIndex, count);
            else
            {
                while (count-- != 0)
                {
                    destinationArray.SetValue(sourceArray.GetValue(sourceIndex++), destinationIndex++);
                }
            }
        }
        /// <summary>
        /// Native-sized twin of the int overload: the reflected path narrows every argument to int,
        /// while the fallback goes through InternalGetValue and InternalSetValue.
        /// </summary>
        private static unsafe void CopySlow(Array sourceArray, nuint sourceIndex, Array destinationArray, nuint destinationIndex, nuint count)
        {
            if (_Array_CopySlow is not null) _Array_CopySlow(sourceArray, (int)sourceIndex, destinationArray, (int)destinationIndex, (int)count);
            else
            {
                while (count-- != 0)
                {
                    InternalSetValue(destinationArray, (nint)destinationIndex++, InternalGetValue(sourceArray, (nint)sourceIndex++));
                }
            }
        }
        /// <summary>
        /// Binds three members declared on Array itself by name and exact parameter list, searching
        /// public and non-public members; IsSimpleCopy and CopySlow are static, while
        /// InternalSetValue is an instance method. A name that is not found yields a null
        /// MethodInfo and therefore a null delegate.
        /// </summary>
        [SkipLocalsInit]
        static ArrayX()
        {
            Type t_Array = TypeOf<Array>.Value;
            Type t_Int32 = TypeOf<int>.Value;
            _Array_IsSimpleCopy = CreateDelegate<Func<Array, Array, bool>>(GetMethod(t_Array, "IsSimpleCopy", InitArray<Type>(t_Array, t_Array), BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            _Array_CopySlow = CreateDelegate<Action<Array, int, Array, int, int>>(GetMethod(t_Array, "CopySlow", InitArray<Type>(t_Array, t_Int32, t_Array, t_Int32, t_Int32), BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
            _Array_InternalSetValue = CreateDelegate<Action<Array, object?, nint>>(GetMethod(t_Array, "InternalSetValue", InitArray<Type>(TypeOf<object>.Value, TypeOf<nint>.Value), BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));
            // True when at least one reflected member failed to bind.
            ArrayDelegatesMissing = (_Array_IsSimpleCopy is null ||
                                     _Array_CopySlow is null ||
                                     _Array_InternalSetValue is null);
        }
        /// <summary>
        /// Passes no binder and no parameter modifiers and accepts any calling convention, so only
        /// the name, flags and exact parameter types select the method; Type.GetMethod returns null
        /// when nothing matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static MethodInfo? GetMethod(Type type, string name, Type[] types, BindingFlags flags) => type.GetMethod(name, flags, default, CallingConventions.Any, types, default);
        /// <summary>
        /// Returns default when method is null. Otherwise Delegate.CreateDelegate binds it and
        /// throws on a signature mismatch; with throwOnBindFailure false, the null result passes
        /// through the as-cast instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T? CreateDelegate<T>(MethodInfo? method, bool throwOnBindFailure = true) where T : Delegate
            => method is null
            ? default
            : Delegate.CreateDelegate(TypeOf<T>.Value, method, throwOnBindFailure) as T;
    }
    internal static partial class Internal2
    {
        /// <summary>
        /// PtrSizeShift is the base-2 logarithm of PtrSize: 1 &lt;&lt; 2 = 4.
        /// </summary>
        public static readonly byte PtrSizeShift = 2;
        public static readonly byte PtrSize = 4;
        public static readonly Type TypeOf_Void = typeof(void);
        public static readonly Type TypeOf_TypedReference = typeof(TypedReference);
        public static readonly Type TypeOf_ArgIterator = typeof(ArgIterator);
        public static readonly Type TypeOf_RuntimeArgumentHandle = typeof(RuntimeArgumentHandle);
        /// <summary>
        /// GetType on a Type object returns the runtime's concrete class for type objects, which
        /// IsRuntimeProvided compares against.
        /// </summary>
        public static readonly Type TypeOf_RuntimeType = typeof(Type).GetType(); // actual type
        public static readonly Type TypeOf_Object = typeof(object);
        public static readonly Type TypeOf_ValueType = typeof(ValueType);
        public static readonly Type TypeOf_Enum = typeof(Enum);
        public static readonly Type TypeOf_String = typeof(string);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToString2(this nuint value) => value.ToString();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToString2(this nint value) => value.ToString();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static unsafe nuint GetLengthNu<T>(this T[] array) => (nuint)(Unsafe.As<PinnedArray>(array).Length);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static unsafe nint GetLengthN<T>(this T[] array) => (nint)(Unsafe.As<PinnedArray>(array).Length);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref T GetArrayDataReference<T>(T[] array) => ref MemoryMarshal.GetArrayDataReference(array);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref byte GetArrayDataReference(Array array) => ref MemoryMarshal.GetArrayDataReference(array);
        /// <summary>
        /// Turns a readonly reference into a writable one to the same location, for the interlocked
        /// reads below.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ref T Deref<T>(in T source) => ref Unsafe.AsRef(in source);
        /// <summary>
        /// True when the object behind UnderlyingSystemType is an instance of the runtime's own
        /// type class or a subclass of it, not some other Type implementation.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsRuntimeProvided(this Type type) => TypeOf_RuntimeType.IsAssignableFrom(type.UnderlyingSystemType.GetType());
        /// <summary>
        /// Same test for a caller that already holds the underlying system type, skipping that
        /// property read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsRuntimeProvided2(this Type underlyingSystemType) => TypeOf_RuntimeType.IsAssignableFrom(underlyingSystemType.GetType());
        /// <summary>
        /// True only for void, TypedReference, ArgIterator and RuntimeArgumentHandle, compared by
        /// Type equality, so no other type matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsSpecialType(Type type) => TypeOf_Void == type
                                                      || TypeOf_TypedReference == type
                                                      || TypeOf_ArgIterator == type
                                                      || TypeOf_RuntimeArgumentHandle == type;
        /// <summary>
        /// True only for object, ValueType and Enum themselves, not for types derived from them.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCoreBaseType(Type type) => TypeOf_Object == type
                                                       || TypeOf_ValueType == type
                                                       || TypeOf_Enum == type;
        /// <summary>
        /// CompareExchange with 0 as both value and comparand never changes the stored number,
        /// since it writes 0 only over 0, so it acts as an atomic read with a full fence. Deref
        /// makes the in parameter writable because CompareExchange needs a ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        public static int InterlockedRead(in int source) => Interlocked.CompareExchange(ref Deref(source), 0, 0);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        public static nint InterlockedRead(in nint source) => Interlocked.CompareExchange(ref Deref(source), 0, 0);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        public static long InterlockedRead(in long source) => Interlocked.CompareExchange(ref Deref(source), 0, 0);
        /// <summary>
        /// Reference form: swapping null for null leaves the field as it was and returns its
        /// current reference atomically.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        [return: NotNullIfNotNull("source")]
        public static T? InterlockedRead<T>(in T? source) where T : class => Interlocked.CompareExchange(ref Deref(source), default, default);
        /// <summary>
        /// Non-generic copy of the reference form for ReaderWriterLockSlim, which TryDequeue uses
        /// to read the queue's lock field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        [return: NotNullIfNotNull("source")]
        public static ReaderWriterLockSlim? InterlockedRead(in ReaderWriterLockSlim? source) => Interlocked.CompareExchange(ref Deref(source), default, default);
        /// <summary>
        /// Writes value only when the stored reference equals comparand, and returns what was
        /// stored before, even though the parameter is declared in.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [Intrinsic]
        [return: NotNullIfNotNull("source")]
        public static T? InterlockedCompareExchange<T>(in T? source, T? value, T? comparand) where T : class => Interlocked.CompareExchange(ref Deref(source), value, comparand);
        /// <summary>
        /// Constraining TEnumerator to a struct makes Reset act on the caller's own enumerator
        /// through the ref, not on a boxed copy.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Reset<TEnumerator, T>(ref TEnumerator e) where TEnumerator : struct, IEnumerator<T> => e.Reset();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static T[] InitArray<T>(T value)
        {
            // The single element is written through the data reference, skipping the bounds check
            // an indexer would make.
            T[] array = new T[1];
            GetArrayDataReference(array) = value;
            return array;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T[] InitArray<T>(params T[] values)
        {
            // Returns the params array itself; when the caller lists values, the compiler has
            // already built this array, so no copy is made.
            return values;
        }
        /// <summary>
        /// True for reference types and for Nullable&lt;T&gt;, whose defaults are null; false for
        /// every other value type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SkipLocalsInit]
        public static bool IsDefaultNull<T>() => default(T) is null;
        /// <summary>
        /// Null hashes to 0, and any other hash has its sign bit cleared so the result is never
        /// negative, for example -1 &amp; 0x7FFFFFFF = 2147483647.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int InternalGetHashCode<T>(IEqualityComparer<T> comparer, T value) => value is null ? 0 : comparer.GetHashCode(value) & 0x7FFFFFFF;
        /// <summary>
        /// Multiplier for FastMod: floor((2^64 − 1) / divisor) + 1, the 64-bit reciprocal of
        /// divisor rounded up. For divisor 3 it is 6148914691236517206, and divisor 0 throws
        /// DivideByZeroException.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong GetFastModMultiplier(uint divisor) => ulong.MaxValue / divisor + 1;
        /// <summary>
        /// Remainder without division: multiplier * value wraps modulo 2^64, leaving the fractional
        /// part of value / divisor scaled by 2^64. Its top 32 bits plus one, times divisor and
        /// shifted right by 32, give the remainder. For value 10 and divisor 3 the steps give
        /// 1431655766 × 3 &gt;&gt; 32 = 1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static nuint FastMod(uint value, nuint divisor, ulong multiplier) => (nuint)(((multiplier * value >> 32) + 1) * divisor >> 32);
        [SkipLocalsInit]
        public static uint ExpandPrime(uint oldSize)
        {
            // Doubles the size and rounds it up to a prime through GetPrime. When doubling passes
            // 0x7FFFFFC3 from an old size still below it, the result is capped at that constant
            // instead. For example, 3 doubles to 6, and GetPrime(6) returns 7.
            uint num = oldSize << 1;
            return num > 0x7FFFFFC3 && 0x7FFFFFC3 > oldSize ? 0x7FFFFFC3 : GetPrime(num);
        }
        /// <summary>
        /// The smallest prime at or above min whose predecessor is not a multiple of 101, so it
        /// cannot share a factor with the hash multiplier; min itself when none fits below 2^31.
        /// </summary>
        [SkipLocalsInit]
        public static uint GetPrime(uint min)
        {
            // min | 1 starts at an odd number, and the step of 2 keeps the search on odd
            // candidates. So min 6 first tries 7, which is prime with 6 % 101 ≠ 0, and 7 is
            // returned.
            for (uint i = min | 1; i < 0x7FFFFFFF; i += 2)
            {
                if (IsPrime(i) && (i - 1) % 101 != 0)
                    return i;
            }
            return min;
        }
        [SkipLocalsInit]
        public static bool IsPrime(uint candidate)
        {
            // Odd numbers are trial-divided by every odd i from 3 up to the integer square root;
            // any factor above the root pairs with one below it. Even numbers are prime only when
            // equal to 2. For 9 the root is 3 and 9 % 3 = 0, so it returns false.
            if ((candidate & 1) != 0)
            {
                uint num = ISqrt(candidate);
                for (uint i = 3; i <= num; i += 2)
                {
                    if (candidate % i == 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            return candidate == 2;
        }
        [SkipLocalsInit]
        public static uint ISqrt(uint value)
        {
            // value & (value − 1) is zero only for 0 and powers of two. For 2^k with k ≥ 1 the
            // result is 2^(k/2) rounded down, so 16 gives 4 and 8 gives 2, while 0 and 1 return
            // themselves.
            if ((value - 1 & value) == 0)
            {
                if (value > 1)
                    return 1u << (int)(BitOperations.TrailingZeroCount(value) >> 1);
                else
                    return value;
            }
            uint num;
            int shift;
            uint result;
            // These tests locate the highest set bit by narrowing the window through 16, 8, 4 and
            // 2 bits, and set shift to the even position just above the top bit pair, so the loop
            // starts at that pair; for 10 this gives shift 4.
            if ((0xFFFF0000 & value) != 0)
            {
                num = value >>> 16;
                shift = 18;
            }
            else 
            {
                num = value;
                shift = 2;
            }
            if ((0x0000FF00 & num) != 0)
            {
                num >>>= 8;
                shift += 8;
            }
            if ((0x000000F0 & num) != 0)
            {
                num >>>= 4;
                shift += 4;
            }
            if ((0x0000000C & num) != 0)
            {
                shift += 2;
            }
            result = 0;
            // Digit-by-digit square root: each round doubles result, tries appending a 1 bit as t,
            // and keeps t when t² does not exceed value's bits above shift. For 10, shift 2
            // compares 1 ≤ 2 and keeps 1, then shift 0 compares 9 ≤ 10 and keeps 3, which is
            // floor(√10).
            while ((shift = shift - 2) >= 0)
            {
                uint t;
                uint n = t = (result <<= 1) | 1;
                if (n * t <= value >>> shift)
                    result = t;
            }
            return result;
        }
        [StructLayout(LayoutKind.Sequential, Pack = 32, Size = 288)]
        private readonly struct Primes
        {
            /// <summary>
            /// Count and Size agree: 72 entries of four bytes each make 288, the declared struct
            /// size.
            /// </summary>
            public const byte Count = 72;
            public const ushort Size = 288;
        }
    }
    internal static partial class StringBuilderCache
    {
        public const ushort DefaultCapacity = 260;
        /// <summary>
        /// Builders released beyond the per-thread slot; shared by all threads.
        /// </summary>
        private static readonly ConcurrentLinkedQueue Q;
        /// <summary>
        /// Each thread's own cached builder; a thread keeps at most one here, and further released
        /// builders go to Q.
        /// </summary>
        [ThreadStatic]
        private static StringBuilder? B;
        /// <summary>
        /// Walks the shared queue for the first unclaimed builder with at least the requested
        /// capacity, claims it and removes it from Q; returns null when none qualifies.
        /// </summary>
        [SkipLocalsInit]
        private static StringBuilder? TryDequeue(int capacity)
        {
            SpinWait spinWait = default;
            ref ConcurrentLinkedQueue.Node? head = ref Q.head;
            ref ReaderWriterLockSlim? l = ref Q.l;
            ReaderWriterLockSlim? @lock;
            // TryEnterReadLock(0) does not block. On failure the lock field is read again
            // atomically, and SpinWait backs off before the next attempt.
            while (!(@lock = InterlockedRead(l)).TryEnterReadLock(0))
                spinWait.SpinOnce();
            ConcurrentLinkedQueue.Node? node = null;
            ConcurrentLinkedQueue.Node? found = null;
            StringBuilder? s = null;
            try
            {
                while (true)
                {
                    if (node is null)
                    {
                        node = head;
                        // A null value at the head is treated as an empty queue, and the walk
                        // ends.
                        if (node.value is null)
                            break;
                    }
                    // A node is considered only when both removal flags read as zero.
                    if ((InterlockedRead(node.removed) |
                         InterlockedRead(node.removed2)) == 0)
                    {
                        object? value;
                        // The CompareExchange from 0 to 1 on removed lets only one thread claim a
                        // node even when several see it unclaimed at once. s is assigned for every
                        // StringBuilder seen, but it is returned only when found is set, when it
                        // holds the claimed builder.
                        if (((value = node.value) is StringBuilder &&
                            (uint)(s = Unsafe.As<StringBuilder>(value)).Capacity >= capacity) &&
                            Interlocked.CompareExchange(ref Deref(node.removed), 1, 0) == 0)
                        {
                            found = node;
                            break;
                        }
                    }
                    ReaderWriterLockSlim nextLock;
                    (nextLock = node.n).EnterReadLock();
                    try
                    {
                        ConcurrentLinkedQueue.Node prev;
                        node = (prev = node).next;
                        // Stops when next points back to the same node or returns to the head, so
                        // the walk ends after one pass over the list.
                        if (prev == node || head == node)
                            break;
                        // Skipped by the break above, which leaves @lock held so the outer finally
                        // releases it exactly once.
                        @lock.ExitReadLock();
                    }
                    finally
                    {
                        nextLock.ExitReadLock();
                    }
                    (@lock = node.l).EnterReadLock();
                }
            }
            finally
            {
                @lock.ExitReadLock();
            }
            // Removal from Q happens after every read lock is released; the claim flag keeps other
            // callers off this node in the meantime.
            if (found is not null)
            {
                Q.Remove(found);
                return s;
            }
            return null;
        }
        [SkipLocalsInit]
        internal static void OnThreadCompleted()
        {
            ref StringBuilder? b = ref B;
            StringBuilder? sb;
            if ((sb = b) is not null)
            {
                b = null;
                // 256 + 72 + 32 = 360 is the largest capacity the cache keeps; Acquire and Release
                // use the same bound.
                if ((uint)sb.Capacity <= 256 + 72 + 32)
                    Q.Enqueue(sb);
            }
        }
        [SkipLocalsInit]
        internal static StringBuilder Acquire(int capacity = 16)
        {
            if ((uint)capacity <= 256 + 72 + 32)
            {
                StringBuilder? sb;
                ref StringBuilder? localSB = ref B;
                if ((sb = localSB) is not null &&
                    (uint)sb.Capacity >= capacity)
                    localSB = null;
                else
                    sb = TryDequeue(capacity);
                if (sb is not null)
                {
                    sb.Length = 0;
                    return sb;
                }
            }
            // New builder with the requested capacity and int.MaxValue as its maximum capacity.
            return new(capacity, int.MaxValue);
        }
        [SkipLocalsInit]
        internal static void Release(StringBuilder b)
        {
            if ((uint)b.Capacity <= 256 + 72 + 32)
            {
                ref StringBuilder? localSB = ref B;
                if (localSB is null)
                    localSB = b;
                else
                    Q.Enqueue(b);
            }
        }
        [SkipLocalsInit]
        internal static void Release(ref StringBuilder? src)
        {
            StringBuilder src_copy = src;
            src = default;
            Release(src_copy);
        }
        [SkipLocalsInit]
        internal static string GetStringAndRelease(StringBuilder b)
        {
            try
            {
                return b.ToString();
            }
            finally
            {
                Release(b);
            }
        }
        [SkipLocalsInit]
        internal static string GetStringAndRelease(ref StringBuilder? src)
        {
            StringBuilder src_copy = src;
            src = default;
            try
            {
                return src_copy.ToString();
            }
            finally
            {
                Release(src_copy);
            }
        }
        static StringBuilderCache()
        {
            Q = new ConcurrentLinkedQueue();
        }
    }
    /// <summary>
    /// Properties that return default values: a null pointer and a null object.
    /// </summary>
    internal static class Init
    {
        public static unsafe void* Ptr
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => default;
        }
        public static object? Val
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => default;
        }
    }
    /// <summary>
    /// Generic counterpart: Val yields default(T), and Out assigns default to an out variable to
    /// satisfy definite assignment.
    /// </summary>
    internal static class Init<T>
    {
        public static T? Val
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => default;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Out(out T loc) => loc = default!;
    }
    /// <summary>
    /// Overlay class that is never constructed, since the private constructor throws. Pin
    /// reinterprets any object reference as Pinned without a type check, so Data names the first
    /// byte of that object's field data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class Pinned
    {
        public byte Data;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Pinned() => throw new InvalidOperationException();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Pinned Pin(object o) => Unsafe.As<Pinned>(o);
    }
    /// <summary>
    /// Overlay for string objects: Length at offset 0 lies over the string's length, and the three
    /// fields at offset 4 read the first one, two or four UTF-16 characters as one value.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal sealed class PinnedString
    {
        [FieldOffset(0)]
        public int Length;
        [FieldOffset(4)]
        public char FirstChar;
        [FieldOffset(4)]
        public uint _2Chars;
        [FieldOffset(4)]
        public ulong _4Chars;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PinnedString Pin(string s) => Unsafe.As<PinnedString>(s);
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PinnedString() => throw new InvalidOperationException();
        /// <summary>
        /// Eight-byte block with the same one-, two- and four-character views, all at offset 0.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 8, Size = 8)]
        public struct CharBlock
        {
            public const byte Size = 8;
            [FieldOffset(0)]
            public char Char;
            [FieldOffset(0)]
            public uint _2Chars;
            [FieldOffset(0)]
            public ulong _4Chars;
        }
        /// <summary>
        /// Reads four chars as one ulong from a location that may be unaligned. On big-endian hosts
        /// the bytes are reversed, so the result matches what a little-endian host reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong ReadUInt64LE(in char chars)
        {
            if (BitConverter.IsLittleEndian)
                return Memory.Unsafe.ReadUnaligned<char, ulong>(in chars);
            else
                return System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(Memory.Unsafe.ReadUnaligned<char, ulong>(in chars));
        }
    }
    internal static class PinnedStringX
    {
        /// <summary>
        /// Returns a reference to the string's first character through the PinnedString overlay.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining), EditorBrowsable(EditorBrowsableState.Never), NonVersionable]
        public static ref char GetPinnableReference(this string s) => ref Unsafe.As<PinnedString>(s).FirstChar;
    }
    /// <summary>
    /// Overlay for arrays: the pointer-sized Length field covers the length word, as GetLengthNu
    /// relies on, and Data falls on the first element of a single-dimensional array. The private
    /// constructor throws, so no instance is created.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class PinnedArray
    {
        public unsafe void* Length;
        public byte Data;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PinnedArray Pin<T>(T[] array) => Unsafe.As<PinnedArray>(array);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PinnedArray Pin(Array array) => Unsafe.As<PinnedArray>(array);
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PinnedArray() => throw new InvalidOperationException();
    }
    /// <summary>
    /// Typed form of PinnedArray, so Data reads the first element as a T.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal sealed class PinnedArray<T>
    {
        public unsafe void* Length;
        public T Data;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PinnedArray<T> Pin(T[] array) => Unsafe.As<PinnedArray<T>>(array);
        [MethodImpl(MethodImplOptions.NoInlining)]
        private PinnedArray() => throw new InvalidOperationException();
    }
    internal static partial class SEQ
    {
        /// <summary>
        /// Compares the bytes at b with fixed constants: eight bytes read as a long, then two more
        /// at offset 8 read as a ushort; b must have at least 10 readable bytes.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static bool @class(void* b) => *(long*)b == 32370038940631139L &&
                                                     *(ushort*)((byte*)b + 8) == 115;
        /// <summary>
        /// Same kind of test over 18 bytes: longs at offsets 0 and 8 and a ushort at offset 16.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static bool valuetype(void* b) => *(long*)b == 32933036137971830L &&
                                                        *(long*)((nint)b + 8) == 31525717090238565L &&
                                                        *(ushort*)(16 + (nint)b) == 101;
    }
    /// <summary>
    /// Holds a ReaderWriterLockSlim so that its finalizer, run as a critical finalizer, can release
    /// a read lock.
    /// </summary>
    internal sealed class CriticalFinalizerReaderLock : CriticalFinalizerObject
    {
        public readonly ReaderWriterLockSlim Lock;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CriticalFinalizerReaderLock(ReaderWriterLockSlim @lock) => Lock = @lock;
        [MethodImpl(MethodImplOptions.AggressiveInlining), SkipLocalsInit]
        ~CriticalFinalizerReaderLock()
        {
            ReaderWriterLockSlim @lock = Lock;
            // IsReadLockHeld is checked first because ExitReadLock throws when the running thread
            // holds no read lock.
            if (@lock.IsReadLockHeld)
                @lock.ExitReadLock();
        }
    }
}

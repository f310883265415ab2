/*
 * Collects low-level helpers in one static class: byte-offset arithmetic on raw pointers, copy
 * routines that go to Buffer.MemoryCopy, Unsafe.CopyBlockUnaligned or a slot-by-slot reference
 * move, checks on whether a type holds references or can be pinned, unchecked string and array
 * accessors, and endianness conversions. A large group of methods takes two, three or four
 * ReaderWriterLockSlim instances and enters all of them or none. When an attempt fails, these
 * methods release whatever they already took and spin before trying again. Each Enter variant
 * pairs with the Exit variant of the same mode, called with the same locks in the same order,
 * which releases them last to first. The members are independent apart from thin overloads that
 * forward to a shared routine, and the only shared state is the per-type cache behind
 * IsBlittable<T>.
 */
using System;
using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.Versioning;
using System.Threading;
using SysUnsafe = System.Runtime.CompilerServices.Unsafe;

namespace ObmeLia.Memory {

	/// <summary>
	/// Provides Unsafe methods.
	/// </summary>
	internal static partial class Unsafe {
		/// <summary>
		/// Multiplies addend by a fixed odd constant and adds the running hash, so chained calls
		/// fold several values into one int; the product wraps unless the project compiles with
		/// overflow checks. Example: 0.CombineHash(1) is 1610612741, and 5.CombineHash(0) stays 5,
		/// so a zero addend leaves the hash unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CombineHash(this int hash, int addend) {
			return addend * 1610612741 + hash;
		}

		/// <summary>
		/// True when value is an instance of T. Null never matches "is T", so a null value passes
		/// only if Internal2.IsDefaultNull&lt;T&gt; agrees, and the result for null rests on that
		/// helper rather than on a type test.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsCompatibleObject<T>(object value) {
			return value is T || (value is null && Internal2.IsDefaultNull<T>());
		}

		/// <summary>
		/// Extension form that forwards to the in overload below, so both share one implementation.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[NonVersionable]
		public static bool TryGetValueOrDefault<T>(this T? value, out T valueOrDefault) where T : struct {
			return TryGetValueOrDefault<T>(in value, out valueOrDefault);
		}

		/// <summary>
		/// Writes the wrapped value, or default(T) when empty, and returns HasValue. For a null
		/// int? the out value is 0 and the result is false, so callers must check the result to
		/// tell an empty nullable from a stored zero.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool TryGetValueOrDefault<T>(in T? value, out T valueOrDefault) where T : struct {
			valueOrDefault = value.GetValueOrDefault();
			return value.HasValue;
		}

		/// <summary>
		/// Overloads in this group differ only in offset type and argument order. The uint forms
		/// cast the offset to int before the byte-pointer add, while the nint and nuint forms add
		/// on the address as an integer; a source of 0x1000 plus 16 gives 0x1010 either way.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* AddByteOffset(void* source, uint byteOffset) {
			return (byte*)source + (int)byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AddByteOffset(void* source, int byteOffset) {
			return (byte*)source + byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* AddByteOffset(void* source, nuint byteOffset) {
			return (void*)((nuint)source + byteOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AddByteOffset(void* source, nint byteOffset) {
			return (void*)((nint)source + byteOffset);
		}

		/// <summary>
		/// Same sums with the offset written first, so a call can read as offset plus pointer; the
		/// order of addition does not change the result.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* AddByteOffset(uint byteOffset, void* source) {
			return (void*)((int)byteOffset + (nint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AddByteOffset(int byteOffset, void* source) {
			return (void*)(byteOffset + (nint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* AddByteOffset(nuint byteOffset, void* source) {
			return (void*)(byteOffset + (nuint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AddByteOffset(nint byteOffset, void* source) {
			return (void*)(byteOffset + (nint)source);
		}

		/// <summary>
		/// Subtraction counterparts: the result lies byteOffset bytes before source, so 0x1010
		/// minus 16 is 0x1000. No range check is made, and an offset past the start of the block
		/// yields a pointer outside it.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* SubtractByteOffset(void* source, uint byteOffset) {
			return (byte*)source - (int)byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* SubtractByteOffset(void* source, int byteOffset) {
			return (byte*)source - byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static void* SubtractByteOffset(void* source, nuint byteOffset) {
			return (void*)((nuint)source - byteOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* SubtractByteOffset(void* source, nint byteOffset) {
			return (void*)((nint)source - byteOffset);
		}

		/// <summary>
		/// The byte-pointer overloads repeat the void* set but return byte*, so callers can keep
		/// indexing without a cast.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* AddByteOffset(byte* source, uint byteOffset) {
			return source + (int)byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* AddByteOffset(byte* source, int byteOffset) {
			return source + byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* AddByteOffset(byte* source, nuint byteOffset) {
			return (byte*)((nuint)source + byteOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* AddByteOffset(byte* source, nint byteOffset) {
			return (byte*)((nint)source + byteOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* AddByteOffset(uint byteOffset, byte* source) {
			return (byte*)((int)byteOffset + (nint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* AddByteOffset(int byteOffset, byte* source) {
			return (byte*)(byteOffset + (nint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* AddByteOffset(nuint byteOffset, byte* source) {
			return (byte*)(byteOffset + (nuint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* AddByteOffset(nint byteOffset, byte* source) {
			return (byte*)(byteOffset + (nint)source);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* SubtractByteOffset(byte* source, uint byteOffset) {
			return source - (int)byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* SubtractByteOffset(byte* source, int byteOffset) {
			return source - byteOffset;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public unsafe static byte* SubtractByteOffset(byte* source, nuint byteOffset) {
			return (byte*)((nuint)source - byteOffset);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static byte* SubtractByteOffset(byte* source, nint byteOffset) {
			return (byte*)((nint)source - byteOffset);
		}

		/// <summary>
		/// Copies the members of the values specified in an array.
		/// </summary>
		/// <exception cref="OutOfMemoryException">The new array is too large to fit in memory.</exception>
		[SkipLocalsInit]
		public static T[] DeepClone<T>(this T[] array) {
			// A null or empty array is returned as the same instance, not a new one, so callers
			// get no distinct array for these inputs.
			if (array is null || (array.GetLengthNu() == 0)) {
				return array;
			}
			// The length is read as nuint so it can size the new array and go to ArrayX.Copy
			// without a signed cast.
			nuint length = GetLengthNu(array);
			T[] dest = new T[length];
			// Only arrays of two or more elements go through ArrayX.Copy; a one-element array
			// takes the direct reference store below instead.
			if (length != 1) {
				ArrayX.Copy(array, dest, length);
			}
			else {
				Unsafe.GetArrayDataReference(dest) = Unsafe.GetArrayDataReference(array);
			}
			return dest;
		}

		/* ------ OPTIMIZATIONS ------ */
		private static unsafe void __Memmove(byte* dst, byte* src, nuint len) {
			// Copies from the last byte down to the first, decrementing len before each store.
			// With len 3 it copies offsets 2, 1 and then 0, and len 0 copies nothing.
			while (len != 0) {
				--len;
				*(dst + len) = *(src + len);
			}
		}

		/// <summary>
		/// Copies with memmove semantics, so overlapping ranges are handled; only for memory that
		/// holds no GC references.
		/// </summary>
		internal static unsafe void Memmove(ref byte destination, ref byte source, nuint byteCount) {
			// Both refs stay pinned while the copy runs, because Buffer.MemoryCopy takes raw
			// pointers and the GC could otherwise move the objects they point into. The
			// destination capacity is given as byteCount, so nothing beyond the count is checked.
			fixed (byte* dst = &destination, src = &source) {
				Buffer.MemoryCopy(src, dst, byteCount, byteCount);
			}
		}

		/// <summary>
		/// Moves whole references one slot at a time, so every store goes through the GC write
		/// barrier. The range must hold only references, as an array of a reference type does. The
		/// direction follows the overlap, as in memmove.
		/// </summary>
		private static void __BulkMoveWithWriteBarrier(ref byte destination, ref byte source, nuint byteCount) {
			// The byte count becomes a slot count by dividing by the pointer size: 40 bytes is 5
			// slots in a 64-bit process and 10 in a 32-bit one. Leftover bytes smaller than one
			// slot are not moved, so byteCount should be a whole multiple of IntPtr.Size.
			nuint count = byteCount / (nuint)IntPtr.Size;
			// Viewing the bytes as object references makes each assignment a managed reference
			// store, and that store is what passes through the write barrier.
			ref object? dst = ref SysUnsafe.As<byte, object?>(ref destination);
			ref object? src = ref SysUnsafe.As<byte, object?>(ref source);
			// When the destination starts below the source, copying forward reads each source slot
			// before an overlapping destination slot overwrites it; otherwise the loop runs
			// backward. Example: moving slots 2 to 4 down to 0 to 2 copies 2 to 0, 3 to 1 and 4 to
			// 2, in that order.
			if (SysUnsafe.IsAddressLessThan(ref destination, ref source)) {
				for (nuint i = 0; i != count; i++)
					SysUnsafe.Add(ref dst, i) = SysUnsafe.Add(ref src, i);
			}
			else {
				// count-- tests the value before decrementing it, so the body sees count-1 down to
				// 0, and a zero count runs no iterations.
				while (count-- != 0)
					SysUnsafe.Add(ref dst, count) = SysUnsafe.Add(ref src, count);
			}
		}

		private static void _BulkMoveWithWriteBarrier(ref byte destination, ref byte source, nuint byteCount) {
			__BulkMoveWithWriteBarrier(ref destination, ref source, byteCount);
		}

		/// <summary>
		/// The threshold of 0x4000 bytes (16384) picks between two entry points. Both branches end
		/// in the same slot-by-slot move, so the threshold changes only the call path, not the
		/// result.
		/// </summary>
		private const uint BulkMoveWithWriteBarrierChunk = 0x4000;
		internal static void BulkMoveWithWriteBarrier(ref byte destination, ref byte source, nuint byteCount) {
			if (byteCount <= BulkMoveWithWriteBarrierChunk)
				__BulkMoveWithWriteBarrier(ref destination, ref source, byteCount);
			else
				_BulkMoveWithWriteBarrier(ref destination, ref source, byteCount);
		}

		/// <summary>
		/// Thin wrapper over Buffer.BlockCopy, whose offsets and count are all in bytes. It accepts
		/// only arrays of primitive element types and throws on out-of-range offsets rather than
		/// writing past either array.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void BlockCopy(Array src, int srcOffsetBytes, Array dst, int dstOffsetBytes, int byteCount) {
			Buffer.BlockCopy(src, srcOffsetBytes, dst, dstOffsetBytes, byteCount);
		}

		/// <summary>
		/// The private pointer overloads pass the same count as both the destination size and the
		/// number of bytes to copy, so Buffer.MemoryCopy never rejects a copy for lack of room.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, uint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, int byteCount) {
			Buffer.MemoryCopy(src, dst, (long)(uint)byteCount, (long)(uint)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, nuint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, nint byteCount) {
			Buffer.MemoryCopy(src, dst, (long)byteCount, (long)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, ulong byteCount) {
			Buffer.MemoryCopy(src, dst, byteCount, byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(void* src, void* dst, long byteCount) {
			Buffer.MemoryCopy(src, dst, byteCount, byteCount);
		}

		/// <summary>
		/// The unsigned overload takes uint, nuint and ulong counts; the signed one takes int, nint
		/// and long, where a negative count makes Buffer.MemoryCopy throw.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(ref byte src, ref byte dst, ulong byteCount) {
			// Pins both refs so their addresses stay fixed while Buffer.MemoryCopy works on raw
			// pointers.
			fixed (byte* s = &src, d = &dst) {
				Buffer.MemoryCopy(s, d, byteCount, byteCount);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private unsafe static void _MemoryCopy(ref byte src, ref byte dst, long byteCount) {
			fixed (byte* s = &src, d = &dst) {
				Buffer.MemoryCopy(s, d, byteCount, byteCount);
			}
		}

		/// <summary>
		/// Called only for counts under 16, so the count fits a byte. CopyBlockUnaligned takes the
		/// destination first, while this helper takes the source first, hence the swapped
		/// arguments.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void _MemoryCopyLessThan16Bytes(ref byte src, ref byte dst, byte byteCount) {
			SysUnsafe.CopyBlockUnaligned(ref dst, ref src, byteCount);
		}

		/// <summary>
		/// Splits on size: byteCount &gt;&gt; 4 is zero only for 0 to 15. So 15 bytes take the
		/// CopyBlockUnaligned path and 16 bytes go to the pinned Buffer.MemoryCopy path. Arguments
		/// are source first, then destination.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, uint byteCount) {
			if (byteCount >> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		/// <summary>
		/// The signed overloads shift with &gt;&gt;&gt;, so a negative count keeps its high bit and
		/// counts as large. For example, -1 &gt;&gt;&gt; 4 is nonzero, so -1 reaches
		/// Buffer.MemoryCopy instead of being truncated to a byte.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, int byteCount) {
			if (byteCount >>> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, nuint byteCount) {
			if (byteCount >> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, nint byteCount) {
			if (byteCount >>> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, ulong byteCount) {
			if (byteCount >> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void MemoryCopy(ref byte src, ref byte dst, long byteCount) {
			if (byteCount >>> 4 != 0)
				_MemoryCopy(ref src, ref dst, byteCount);
			else
				_MemoryCopyLessThan16Bytes(ref src, ref dst, (byte)byteCount);
		}

		/// <summary>
		/// The pointer overloads skip the small-size split and always go straight to
		/// Buffer.MemoryCopy, with the destination size equal to the count.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void MemoryCopy(void* src, void* dst, uint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void MemoryCopy(void* src, void* dst, int byteCount) {
			Buffer.MemoryCopy(src, dst, (long)byteCount, (long)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void MemoryCopy(void* src, void* dst, nuint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void MemoryCopy(void* src, void* dst, nint byteCount) {
			Buffer.MemoryCopy(src, dst, (long)byteCount, (long)byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void MemoryCopy(void* src, void* dst, ulong byteCount) {
			Buffer.MemoryCopy(src, dst, byteCount, byteCount);
		}

		/// <summary>
		/// Copies and returns the address just past the last byte written, so successive calls can
		/// append. Copying 8 bytes to 0x1000 returns 0x1008, ready to use as the next destination.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* MemoryCopyIncr(void* src, void* dst, uint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
			return (byte*)dst + (int)byteCount;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* MemoryCopyIncr(void* src, void* dst, int byteCount) {
			Buffer.MemoryCopy(src, dst, (long)byteCount, (long)byteCount);
			return (byte*)dst + byteCount;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* MemoryCopyIncr(void* src, void* dst, nuint byteCount) {
			Buffer.MemoryCopy(src, dst, (ulong)byteCount, (ulong)byteCount);
			return (void*)((nuint)dst + byteCount);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* MemoryCopyIncr(void* src, void* dst, nint byteCount) {
			Buffer.MemoryCopy(src, dst, (long)byteCount, (long)byteCount);
			return (void*)((nint)dst + byteCount);
		}

		/// <summary>
		/// Specifies if the type has references or not.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SkipLocalsInit]
		public unsafe static bool IsReferenceOrContainsReferences<T>() {
			// Boxing default(T) yields null for every reference type and also for an empty
			// Nullable<T>, so both report true without asking the runtime. Other value types fall
			// through to RuntimeHelpers.IsReferenceOrContainsReferences<T>.
			object obj = default(T);
			return obj is null || RuntimeHelpers.IsReferenceOrContainsReferences<T>();
		}

		/// <summary>
		/// Specifies if the type has references or not.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SkipLocalsInit]
		public unsafe static bool IsReferenceOrContainsReferences(this Type type) {
			// A null type goes to Throw.ArgumentNullException before any of its members is
			// touched.
			if (type is null) {
				Throw.ArgumentNullException(ThrowArg.type);
			}

			// Arrays, strings and every non-value type are reference types, so they answer true
			// without reflection.
			if (type.IsArray || (!type.IsValueType) || Internal2.TypeOf_String == type) {
				return true;
			}

			bool retVal;
			try {
				// For value types, an uninitialized instance is created first. Then the generic
				// RuntimeHelpers method is closed over the type and invoked by reflection, because
				// the runtime exposes the answer only as a generic method.
				object obj = RuntimeHelpers.GetUninitializedObject(type);
				retVal = obj is null || (bool)typeof(RuntimeHelpers).GetMethod(nameof(RuntimeHelpers.IsReferenceOrContainsReferences))!.MakeGenericMethod(type).Invoke(null, null)!;
			}
			catch {
				retVal = false;
			}
			return retVal;
		}

		/// <summary>
		/// Specifies if the type is blittable or not.
		/// </summary>
		/// <exception cref="ArgumentNullException"></exception>
		[MethodImpl(MethodImplOptions.NoInlining)]
		[SkipLocalsInit]
		public static bool IsBlittable(this Type type) {
			if (type is null) {
				Throw.ArgumentNullException(ThrowArg.type);
			}

			// String is answered true without pinning an instance.
			if (Internal2.TypeOf_String == type) {
				return true;
			}

			// An array counts only when its element type is a value type that is itself blittable,
			// so any array of a reference type is false. Example: int[] recurses on int, while
			// string[] stops at the value-type test.
			if (type.IsArray) {
				type = type.GetElementType();
				return type.IsValueType && IsBlittable(type);
			}

			try {
				// The test is practical: the instance is pinned with a GCHandle, which the runtime
				// refuses for objects that hold references or non-blittable data. The handle is
				// freed at once because only the success of the pin matters.
				object uninitializedObject = RuntimeHelpers.GetUninitializedObject(type);
				if (uninitializedObject is null) {
					return false;
				}
				GCHandle handle = GCHandle.Alloc(uninitializedObject, GCHandleType.Pinned);
				handle.Free();
				return true;
			}
			catch { }
			return false;
		}
		/// <summary>
		/// Holds the answer for each closed T in a static readonly field. The reflection and
		/// pinning in IsBlittable therefore run once per type, on first access, and later calls
		/// only read the field.
		/// </summary>
		private static class IsBlittableCache<T> {
			public static readonly bool Value = IsBlittable(TypeOf<T>.Value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsBlittable<T>() {
			return IsBlittableCache<T>.Value;
		}


		/// <summary>
		/// Takes both read locks, with zero timeouts, or takes neither. It enters a first, then b;
		/// if b fails or throws, the finally releases a, so no half-acquired state survives an
		/// attempt. The loop then calls SpinWait, whose waits grow and start yielding the thread,
		/// and begins again from a. It returns only once both locks are held.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			// The ternary names the first null parameter, so when both are null the name reported
			// is a.
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}
			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(0)) {
					try {
						if (b.TryEnterReadLock(0)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Each TryEnter call waits up to millisecondsTimeout. A failed attempt only releases a and
		/// retries, so the timeout bounds one attempt rather than the whole call, and the method
		/// never gives up. A value of -1 waits without limit, and anything below -1, such as -2, is
		/// rejected.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, int millisecondsTimeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterReadLock(millisecondsTimeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Same all-or-none loop, with a TimeSpan bounding each attempt instead of a millisecond
		/// count.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, TimeSpan timeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			// Ticks below Timeout.InfiniteTimeSpan.Ticks (minus one millisecond, -10000 ticks) are
			// rejected. TimeSpan.FromMilliseconds(-2) gives -20000 ticks and fails, while the
			// infinite value itself passes.
			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(timeout)) {
					try {
						if (b.TryEnterReadLock(timeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Releases the locks in reverse order of entry, b before a. The finally makes sure a is
		/// still released if exiting b throws, for example when the calling thread does not hold b.
		/// </summary>
		[SkipLocalsInit]
		public static void ExitReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			try {
				b.ExitReadLock();
			}
			finally {
				a.ExitReadLock();
			}
		}

		/// <summary>
		/// Upgradeable form of the same loop. ReaderWriterLockSlim lets only one thread at a time
		/// hold its upgradeable mode, so another holder of a or b keeps this loop spinning until it
		/// leaves.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(0)) {
					try {
						if (b.TryEnterUpgradeableReadLock(0)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitUpgradeableReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// The timeout rules match the two-lock read overload: -1 is unlimited, anything below -1
		/// is rejected, and a timed-out attempt releases a and retries.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, int millisecondsTimeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitUpgradeableReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Same tick check as the TimeSpan read overload. A negative value other than the infinite
		/// one is turned away before any lock is tried.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, TimeSpan timeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(timeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(timeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitUpgradeableReadLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Exits upgradeable mode in reverse order, with a released in a finally, so an exception
		/// from b still frees a.
		/// </summary>
		[SkipLocalsInit]
		public static void ExitUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			try {
				b.ExitUpgradeableReadLock();
			}
			finally {
				a.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Each lock is taken exclusively. A writer that gets a but not b gives a back at once, so
		/// threads waiting on a are not held up while this one spins.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(0)) {
					try {
						if (b.TryEnterWriteLock(0)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitWriteLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// When the attempt on b times out, the finally releases the write lock on a. The loop then
		/// waits and tries both again, and the call returns only with both locks held.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, int millisecondsTimeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterWriteLock(millisecondsTimeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitWriteLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}


		/// <summary>
		/// TimeSpan bound for each write attempt. A zero TimeSpan makes every attempt a single
		/// non-blocking try, which leaves the pacing of retries entirely to SpinWait.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, TimeSpan timeout) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(timeout)) {
					try {
						if (b.TryEnterWriteLock(timeout)) {
							incomplete = false;
						}
					}
					finally {
						if (incomplete) a.ExitWriteLock();
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Releases the write lock on b first and then the one on a, inside a finally so a is freed
		/// even when exiting b throws.
		/// </summary>
		[SkipLocalsInit]
		public static void ExitWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b) {
			if (a is null || b is null) {
				Throw.ArgumentNullException(a is null ? "a" : "b");
			}

			try {
				b.ExitWriteLock();
			}
			finally {
				a.ExitWriteLock();
			}
		}





		/// <summary>
		/// The three-lock form nests one more try/finally per lock. A failure at c releases b in
		/// the inner finally and then a in the outer one, so every retry starts with none of the
		/// three held. Locks are entered in the order a, b, c.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			// Null checks run in argument order, so the name reported is the first null among a, b
			// and c.
			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(0)) {
					try {
						if (b.TryEnterReadLock(0)) {
							try {
								if (c.TryEnterReadLock(0)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// The timeout applies to each lock separately. With millisecondsTimeout 100, one attempt
		/// can wait up to about 300 ms, 100 on each lock, before it backs off and retries.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, int millisecondsTimeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterReadLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterReadLock(millisecondsTimeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// TimeSpan form of the three-lock read entry; the tick check and the unbounded retry match
		/// the two-lock version.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, TimeSpan timeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(timeout)) {
					try {
						if (b.TryEnterReadLock(timeout)) {
							try {
								if (c.TryEnterReadLock(timeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Unwinds c, then b, then a through nested finally blocks, so each outer lock is released
		/// even when exiting an inner one throws.
		/// </summary>
		public static void ExitReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			try {
				try {
					c.ExitReadLock();
				}
				finally {
					b.ExitReadLock();
				}
			}
			finally {
				a.ExitReadLock();
			}
		}

		/// <summary>
		/// Upgradeable three-lock form. A failure at b or c unwinds the locks already held before
		/// the spin, so at most one attempt's worth of locks is ever held.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(0)) {
					try {
						if (b.TryEnterUpgradeableReadLock(0)) {
							try {
								if (c.TryEnterUpgradeableReadLock(0)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Checks millisecondsTimeout before entering the loop. An invalid value is rejected before
		/// any lock is tried, so nothing has to be undone.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, int millisecondsTimeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// TimeSpan variant of the upgradeable three-lock entry, with the same rejection of values
		/// below the infinite one.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, TimeSpan timeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(timeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(timeout)) {
							try {
								if (c.TryEnterUpgradeableReadLock(timeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Leaves upgradeable mode on c, b and a in that order, with each outer exit guarded by a
		/// finally.
		/// </summary>
		public static void ExitUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			try {
				try {
					c.ExitUpgradeableReadLock();
				}
				finally {
					b.ExitUpgradeableReadLock();
				}
			}
			finally {
				a.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Exclusive three-lock entry. If the same lock is passed twice, the second TryEnter throws
		/// LockRecursionException under the default NoRecursion policy, and the finally blocks
		/// release the locks already taken before the exception leaves.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(0)) {
					try {
						if (b.TryEnterWriteLock(0)) {
							try {
								if (c.TryEnterWriteLock(0)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Per-attempt millisecond bound for three write locks. The retry loop has no overall
		/// limit, so the call blocks until all three are held.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, int millisecondsTimeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterWriteLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterWriteLock(millisecondsTimeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}


		/// <summary>
		/// TimeSpan bound for each of the three exclusive TryEnter calls in an attempt.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, TimeSpan timeout) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(timeout)) {
					try {
						if (b.TryEnterWriteLock(timeout)) {
							try {
								if (c.TryEnterWriteLock(timeout)) {
									incomplete = false;
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Releases the three write locks innermost first, so the order mirrors the entry order a,
		/// b, c.
		/// </summary>
		public static void ExitWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c) {

			if (a is null || b is null || c is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : "c"));
			}

			try {
				try {
					c.ExitWriteLock();
				}
				finally {
					b.ExitWriteLock();
				}
			}
			finally {
				a.ExitWriteLock();
			}
		}




		/// <summary>
		/// The four-lock form nests four deep, and each finally releases only the lock its try
		/// guarded. If d fails, the releases run c, then b, then a.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			// The nested ternary reports the first null among a, b, c and d in that order.
			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(0)) {
					try {
						if (b.TryEnterReadLock(0)) {
							try {
								if (c.TryEnterReadLock(0)) {
									try {
										if (d.TryEnterReadLock(0)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// The worst case for one attempt is four times millisecondsTimeout, when a, b and c each
		/// succeed only near the deadline and d times out.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, int millisecondsTimeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterReadLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterReadLock(millisecondsTimeout)) {
									try {
										if (d.TryEnterReadLock(millisecondsTimeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// TimeSpan form of the four-lock read entry; the ticks are checked once, before the loop
		/// begins.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, TimeSpan timeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterReadLock(timeout)) {
					try {
						if (b.TryEnterReadLock(timeout)) {
							try {
								if (c.TryEnterReadLock(timeout)) {
									try {
										if (d.TryEnterReadLock(timeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Exits the four read locks from d back to a. Each outer exit runs in a finally, so one
		/// failing exit does not leave the earlier locks held.
		/// </summary>
		public static void ExitReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			try {
				try {
					try {
						d.ExitReadLock();
					}
					finally {
						c.ExitReadLock();
					}
				}
				finally {
					b.ExitReadLock();
				}
			}
			finally {
				a.ExitReadLock();
			}
		}

		/// <summary>
		/// Upgradeable four-lock entry. Since only one thread can hold a lock's upgradeable mode,
		/// two callers contending for overlapping locks take turns through the release-and-spin
		/// path.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(0)) {
					try {
						if (b.TryEnterUpgradeableReadLock(0)) {
							try {
								if (c.TryEnterUpgradeableReadLock(0)) {
									try {
										if (d.TryEnterUpgradeableReadLock(0)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitUpgradeableReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// The timeout is validated before the loop, and each of the four TryEnter calls waits up
		/// to that value per attempt.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, int millisecondsTimeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
									try {
										if (d.TryEnterUpgradeableReadLock(millisecondsTimeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitUpgradeableReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// TimeSpan variant; passing Timeout.InfiniteTimeSpan makes every TryEnter wait until it
		/// gets its lock.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, TimeSpan timeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterUpgradeableReadLock(timeout)) {
					try {
						if (b.TryEnterUpgradeableReadLock(timeout)) {
							try {
								if (c.TryEnterUpgradeableReadLock(timeout)) {
									try {
										if (d.TryEnterUpgradeableReadLock(timeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitUpgradeableReadLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitUpgradeableReadLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitUpgradeableReadLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Leaves upgradeable mode on d, c, b and a in that order, each outer exit placed in a
		/// finally.
		/// </summary>
		public static void ExitUpgradeableReadLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			try {
				try {
					try {
						d.ExitUpgradeableReadLock();
					}
					finally {
						c.ExitUpgradeableReadLock();
					}
				}
				finally {
					b.ExitUpgradeableReadLock();
				}
			}
			finally {
				a.ExitUpgradeableReadLock();
			}
		}

		/// <summary>
		/// Exclusive four-lock entry with zero timeouts. Each attempt either holds all four write
		/// locks or has released every one it took before spinning.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(0)) {
					try {
						if (b.TryEnterWriteLock(0)) {
							try {
								if (c.TryEnterWriteLock(0)) {
									try {
										if (d.TryEnterWriteLock(0)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitWriteLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Per-attempt millisecond bound for four write locks. A timed-out attempt undoes its
		/// partial acquisitions in reverse order before the next spin.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, int millisecondsTimeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			if (millisecondsTimeout <= -2) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("millisecondsTimeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(millisecondsTimeout)) {
					try {
						if (b.TryEnterWriteLock(millisecondsTimeout)) {
							try {
								if (c.TryEnterWriteLock(millisecondsTimeout)) {
									try {
										if (d.TryEnterWriteLock(millisecondsTimeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitWriteLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// TimeSpan bound for each of the four exclusive TryEnter calls in an attempt.
		/// </summary>
		[SkipLocalsInit]
		public static void EnterWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d, TimeSpan timeout) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			long raw = timeout.Ticks;
			if (raw < Timeout.InfiniteTimeSpan.Ticks) {
				Throw.ArgumentOutOfRangeException_NeedNonNegOrNegative1("timeout");
			}

			var wait = new SpinWait();
			while (true) {
				bool incomplete = true;
				if (a.TryEnterWriteLock(timeout)) {
					try {
						if (b.TryEnterWriteLock(timeout)) {
							try {
								if (c.TryEnterWriteLock(timeout)) {
									try {
										if (d.TryEnterWriteLock(timeout)) {
											incomplete = false;
										}
									}
									finally {
										if (incomplete) {
											c.ExitWriteLock();
										}
									}
								}
							}
							finally {
								if (incomplete) {
									b.ExitWriteLock();
								}
							}
						}
					}
					finally {
						if (incomplete) {
							a.ExitWriteLock();
						}
					}
					if (!incomplete) return;
				}
				wait.SpinOnce();
			}
		}

		/// <summary>
		/// Releases the four write locks from d back to a, so the order mirrors the entry order.
		/// </summary>
		public static void ExitWriteLocks(ReaderWriterLockSlim a, ReaderWriterLockSlim b, ReaderWriterLockSlim c, ReaderWriterLockSlim d) {

			if (a is null || b is null || c is null || d is null) {
				Throw.ArgumentNullException(a is null ? "a" : (b is null ? "b" : (c is null ? "c" : "d")));
			}

			try {
				try {
					try {
						d.ExitWriteLock();
					}
					finally {
						c.ExitWriteLock();
					}
				}
				finally {
					b.ExitWriteLock();
				}
			}
			finally {
				a.ExitWriteLock();
			}
		}

		/// <summary>
		/// Reverses the bytes of a 64-bit value by reversing each 32-bit half with masks and
		/// shifts, then swapping the halves. Example: in 0x0102030405060708 the low half 0x05060708
		/// becomes 0x08070605 and the high half 0x01020304 becomes 0x04030201, so the result is
		/// 0x0807060504030201.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		public static ulong ReverseEndianness(ulong value) {
			uint low = (uint)value;
			uint high = (uint)(value >> 32);
			// The 0x00FF00FF terms move byte 0 to byte 3 and byte 2 to byte 1. The 0xFF00FF00
			// terms move byte 3 to byte 0 and byte 1 to byte 2. The four pieces land in different
			// bytes, so adding them gives the same result as OR.
			low = (((low & 0x00FF00FF) << 24) | ((low & 0x00FF00FF) >> 8)) + (((low & 0xFF00FF00) >> 24) | ((low & 0xFF00FF00) << 8));
			high = (((high & 0x00FF00FF) << 24) | ((high & 0x00FF00FF) >> 8)) + (((high & 0xFF00FF00) >> 24) | ((high & 0xFF00FF00) << 8));
			// The reversed low half becomes the high half of the result and the reversed high half
			// becomes the low half, which completes the 64-bit reversal.
			return (((ulong)low) << 32) | ((ulong)high);
		}

		/// <summary>
		/// Returns default(T): null for reference types and all-zero bits for value types.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T Init<T>() {
			T result = default;
			return result;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* InitPtr() {
			return null;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static object Init() {
			return null;
		}
		/// <summary>
		/// Marks result as assigned without writing it. The caller must store a value before
		/// reading it, because until then it holds whatever was in that memory.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static void SkipInit<T>(out T result) {
			SysUnsafe.SkipInit(out result);
		}
		/// <summary>
		/// These helpers return their argument unchanged. The As forms cast, so they throw
		/// InvalidCastException for a non-null object of the wrong type, while null passes through
		/// as null.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T Call<T>(this T o) where T : class {
			return o;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T AsCall<T>(this object o) where T : class {
			return (T)o;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T CallB4<T>(this T o) {
			return o;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T AsCallB4<T>(this object o) where T : class {
			return (T)o;
		}
		/// <summary>
		/// Conversions between native-sized integers and pointers keep the same bits, so an nuint
		/// above nint.MaxValue comes back as a negative nint.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nint AsIntPtr(this nuint ptr) {
			return (nint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static nint AsIntPtr(void* ptr) {
			return (nint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nuint AsUIntPtr(this nint ptr) {
			return (nuint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static nuint AsUIntPtr(void* ptr) {
			return (nuint)ptr;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nint ToIntPtr(this nuint ptr) {
			return (nint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static nint ToIntPtr(void* ptr) {
			return (nint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nuint ToUIntPtr(this nint ptr) {
			return (nuint)ptr;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static nuint ToUIntPtr(void* ptr) {
			return (nuint)(nint)ptr;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* ToPointer(this nint ptr) {
			return (void*)ptr;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* ToPointer(this nuint ptr) {
			return (void*)ptr;
		}


		/// <summary>
		/// Maps true to 1 and false to 0.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte AsByte(this bool flag) {
			return flag ? (byte)1 : (byte)0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public static sbyte AsSByte(this bool flag) {
			return flag ? (sbyte)1 : (sbyte)0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool AsBool(this byte value) {
			return value != 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[CLSCompliant(false)]
		public static bool AsBool(this sbyte value) {
			return value != 0;
		}

		/// <summary>
		/// True for any non-null object, including boxed value types.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool AsBool(this object o) {
			return o is object;
		}



		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T As<T>(this object o) where T : class {
			return (T)o;
		}

		/// <summary>
		/// Dereferences ptr as a T, so the pointer must address at least sizeof(T) readable bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static T As<T>(void* ptr) {
			return *(T*)ptr;
		}

		/// <summary>
		/// Takes a read-only reference to a pointer variable and returns a writable reference to
		/// that same variable, so writes through the result change the caller's variable.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static ref void* AsRef(in void* source) {
			fixed (void** ptr = &source) {
				return ref *ptr;
			}
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AsPointer(this nuint source) {
			return (void*)source;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* AsPointer(this nint source) {
			return (void*)source;
		}
		/// <summary>
		/// Drops the read-only restriction of an in reference, so writes through the result land in
		/// the argument's storage.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ref T AsRef<T>(in T source) {
			return ref SysUnsafe.AsRef(in source);
		}


		/// <summary>
		/// Treats the out parameter as assigned without writing it, then sends its address through
		/// a pointer to return a writable reference that aliases it. The caller must assign through
		/// that reference before reading.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static ref T OutAsRef<T>(out T source) {
			Unsafe.SkipInit(out source);
			return ref SysUnsafe.AsRef<T>(SysUnsafe.AsPointer(ref source));
		}

		/// <summary>
		/// Reads sizeof(T) bytes at source by plain dereference.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static T Read<T>(void* source) {
			return *(T*)source;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static T ReadUnaligned<T>(void* source) {
			return *(T*)source;
		}

		/// <summary>
		/// Stores value at destination by plain dereference, writing sizeof(T) bytes.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void WriteUnaligned<T>(void* destination, T value) {
			*(T*)destination = value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[SkipLocalsInit]
		public static T GetDefault<T>() {
			return default(T);
		}

		/// <summary>
		/// Char counts become byte counts by a left shift of one, so 5 chars copy 10 bytes starting
		/// at the string's first char. The string is pinned while the copy runs, and its length is
		/// not checked against charCount.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void CharCopy(void* dst, string src, nuint charCount) {
			fixed (char* pSrc = &src.GetFirstCharReference()) {
				Buffer.MemoryCopy(pSrc, dst, (ulong)charCount << 1, (ulong)charCount << 1);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void CharCopy(char* dst, char* src, uint charCount) {
			Buffer.MemoryCopy(src, dst, (ulong)charCount << 1, (ulong)charCount << 1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void CharCopy(void* dst, string src, ulong charCount) {
			fixed (char* pSrc = &src.GetFirstCharReference()) {
				Buffer.MemoryCopy(pSrc, dst, charCount << 1, charCount << 1);
			}
		}

		/// <summary>
		/// Reinterprets the array reference as a PinnedArray to reach its Data field by reference.
		/// The result is a byte reference whatever the element type is.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ref byte GetArrayDataReference(this Array array) {
			return ref SysUnsafe.As<PinnedArray>(array).Data;
		}

		/// <summary>
		/// Builds a string of length NUL chars. Length 0 gives an empty string, and a negative
		/// length makes the string constructor throw ArgumentOutOfRangeException.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static string FastAllocateString(int length) {
			return new string('\0', length);
		}

		/// <summary>
		/// Null is tested first, so the length is read only on a non-null string.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool IsNullOrEmpty(this string value) {
			return value is null || value.GetLength() == 0;
		}


		/// <summary>
		/// Array lengths are never negative, so the conversion to nuint keeps the value; the
		/// generic form casts to Array to reuse the non-generic one.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nuint GetLengthNu<T>([NotNull] this T[] array) {
			return GetLengthNu((Array)array);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nint GetLengthN<T>([NotNull] this T[] array) {
			return GetLengthN((Array)array);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nuint GetLengthNu([NotNull] this Array array) {
			return (nuint)array.Length;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static nint GetLengthN([NotNull] this Array array) {
			return (nint)array.Length;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetLength([NotNull] this string value) {
			return value.Length;
		}

		/// <summary>
		/// Reinterprets the string as a PinnedString to reach its first char by reference. Writing
		/// through this reference changes the string in place, which is sound only for a string no
		/// other code has seen yet, as in ToStringFast.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ref char GetFirstCharReference([NotNull] this string value) {
			return ref SysUnsafe.As<PinnedString>(value).FirstChar;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ref char GetLastCharReference([NotNull] this string value) {
			// No check is made; an empty string yields the reference just before its first char.
			return ref SysUnsafe.Add(ref value.GetFirstCharReference(), value.Length - 1);
		}

		/// <summary>Reads the char at index without a bounds check.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static char Get([NotNull] this string value, int index) {
			return SysUnsafe.Add(ref value.GetFirstCharReference(), index);
		}

		/// <summary>Reads the first two chars as one value, the first char in the low bits on little-endian hosts.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint Get2Chars([NotNull] this string value) {
			// No length check is made, so the string should hold at least two chars.
			return SysUnsafe.ReadUnaligned<uint>(ref SysUnsafe.As<char, byte>(ref value.GetFirstCharReference()));
		}

		/// <summary>Reads the first four chars as one value, the first char in the low bits on little-endian hosts.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong Get4Chars([NotNull] this string value) {
			// No length check is made, so the string should hold at least four chars.
			return SysUnsafe.ReadUnaligned<ulong>(ref SysUnsafe.As<char, byte>(ref value.GetFirstCharReference()));
		}

		/// <summary>Returns a reference to the element at index without a bounds check.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ref T GetRef<T>([NotNull] this T[] array, int index) {
			// MemoryMarshal.GetArrayDataReference gives element 0 with no null or bounds test, and
			// Add moves forward by index elements, so index 3 in an int[] lands 12 bytes in.
			return ref SysUnsafe.Add(ref MemoryMarshal.GetArrayDataReference(array), index);
		}

		/// <summary>Reads the element at index without a bounds check.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static T Get<T>([NotNull] this T[] array, int index) {
			return GetRef(array, index);
		}

		/// <summary>Reinterprets the bytes at source as a <typeparamref name="TTo"/>, with no alignment needed.</summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static TTo ReadUnaligned<TFrom, TTo>(in TFrom source) {
			// Reads sizeof(TTo) bytes starting at source, so TTo should be no larger than TFrom.
			// For example, reading a uint from a float returns the float's bit pattern.
			return SysUnsafe.ReadUnaligned<TTo>(ref SysUnsafe.As<TFrom, byte>(ref SysUnsafe.AsRef(in source)));
		}

		/// <summary>
		/// Returns the char at offset 0 without checking that the string is non-empty.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static char GetFirstCharUnchecked([NotNull] this string value) {
			return value.GetFirstCharReference();
		}

		/// <summary>
		/// A single byte has no byte order, so both branches return the value unchanged.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static byte ToLE(this byte value) {
			if (BitConverter.IsLittleEndian) return value;
			return value;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static sbyte ToLE(this sbyte value) {
			if (BitConverter.IsLittleEndian) return value;
			return value;
		}

		/// <summary>
		/// On little-endian hosts the value is already in little-endian order and is returned as
		/// is. On big-endian hosts its bytes are reversed, so 0x1234 becomes 0x3412.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ushort ToLE(this ushort value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short ToLE(this short value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int ToLE(this int value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static uint ToLE(this uint value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static long ToLE(this long value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static ulong ToLE(this ulong value) {
			if (BitConverter.IsLittleEndian) return value;
			return BinaryPrimitives.ReverseEndianness(value);
		}

		/// <summary>
		/// o.GetType() makes this the size of the runtime type, not the static one, and a null o
		/// throws NullReferenceException at that call.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe uint GetSize(this object o) {
			// Reads the base instance size from the method table, the second 32-bit word.
			return (uint)Marshal.ReadInt32(o.GetType().TypeHandle.Value, 4);
		}

		/// <summary>
		/// Returns the element type's runtime type handle as a raw pointer; GetElementType is
		/// non-null for any array type, which the ! records.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static void* GetArrayElementTypePointer(this Array array) {
			return (void*)array.GetType().GetElementType()!.TypeHandle.Value;
		}

		/// <summary>
		/// Rebuilds a RuntimeTypeHandle from the pointer above, which gives the handle of the
		/// array's element type.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public unsafe static RuntimeTypeHandle GetArrayElementTypeHandle(this Array array) {
			return RuntimeTypeHandle.FromIntPtr((nint)array.GetArrayElementTypePointer());
		}

		/// <summary>
		/// NOTE: The memory will be garbage collected when no longer used.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
		[return: NotNull]
		public static string ToStringFast(this char c) {
			// The string is freshly allocated here and not yet shared, so overwriting its single
			// NUL char with c through a reference is invisible to all other code.
			string toCharStr = FastAllocateString(1);
			toCharStr.GetFirstCharReference() = c;
			return toCharStr;
		}

		/// <summary>
		/// Null goes to Throw.ArgumentNullException. An exact T[] passes first. Next, any array
		/// whose elements are of a reference type matches object[] through array covariance, so it
		/// passes whatever T is. Otherwise the element type must be assignable to T; for example,
		/// an int[] passes for T = IComparable.
		/// </summary>
		[SkipLocalsInit]
		public static bool IsArrayElementTypeCompatible<T>(this Array array) {
			if (array is null) {
				Throw.ArgumentNullException(ThrowArg.array);
			}
			return array is T[] || array is object[] || TypeOf<T>.Value.IsAssignableFrom(array.GetType().GetElementType());
		}




		/// <summary>
		/// Copies charCount chars and returns the pointer just past the last one written. Counts of
		/// 8 or more go to Buffer.MemoryCopy. Smaller counts are built from at most one 8-byte, one
		/// 4-byte and one 2-byte store, each placed at the tail of the bytes its bit covers.
		/// Example: 7 chars is 14 bytes, so the stores cover bytes 6 to 13, 2 to 5 and 0 to 1.
		/// </summary>
		public unsafe static char* CharCopyIncr(char* dst, char* src, uint charCount) {
			ulong byteCount = (ulong)charCount << 1;
			if (charCount >> 3 == 0) {
				byte count = (byte)byteCount;
				// The offset count & 7 puts the 8-byte block at the end of the range. For 4 chars
				// the offset is 0; for 6 chars it is 4, so bytes 4 to 11 are written.
				if ((charCount & 4) != 0) {
					*(long*)((byte*)dst + (count & 7)) = *(long*)((byte*)src + (count & 7));
				}
				// The offset count & 3 is 2 when the one-char bit is also set and 0 otherwise,
				// leaving exactly bytes 0 and 1 for the 2-byte store below.
				if ((charCount & 2) != 0) {
					*(int*)((byte*)dst + (count & 3)) = *(int*)((byte*)src + (count & 3));
				}
				if ((charCount & 1) != 0) {
					*(short*)dst = *(short*)src;
				}
			}
			else {
				Buffer.MemoryCopy(src, dst, byteCount, byteCount);
			}
			return (char*)((byte*)dst + byteCount);
		}

		/// <summary>
		/// Same routine for an int count. The unsigned shift &gt;&gt;&gt; sends any count with its
		/// high bit set to the Buffer.MemoryCopy branch rather than the short path.
		/// </summary>
		public unsafe static char* CharCopyIncr(char* dst, char* src, int charCount) {
			ulong byteCount = (ulong)(uint)charCount << 1;
			if (charCount >>> 3 == 0) {
				byte count = (byte)byteCount;
				if ((charCount & 4) != 0) {
					*(long*)((byte*)dst + (count & 7)) = *(long*)((byte*)src + (count & 7));
				}
				if ((charCount & 2) != 0) {
					*(int*)((byte*)dst + (count & 3)) = *(int*)((byte*)src + (count & 3));
				}
				if ((charCount & 1) != 0) {
					*(short*)dst = *(short*)src;
				}
			}
			else {
				Buffer.MemoryCopy(src, dst, byteCount, byteCount);
			}
			return (char*)((byte*)dst + byteCount);
		}

		/// <summary>
		/// Returns the length as a uint; lengths are never negative, so the value is unchanged.
		/// </summary>
		public static uint GetULength(this string value) {
			return (uint)value.GetLength();
		}

		/// <summary>
		/// Returns string.Empty for a zero length, and the same instance when the range covers the
		/// whole string, with no allocation in either case. Only other ranges reach Substring,
		/// which checks its own bounds. Example: ("abc", 0, 3) returns the argument itself, and
		/// ("abc", 1, 0) returns an empty string.
		/// </summary>
		public static string SubstringUnchecked(this string value, int startIndex, int length) {
			if (length == 0) {
				return string.Empty;
			}
			if (startIndex == 0 && value.GetLength() == length) {
				return value;
			}
			return value.Substring(startIndex, length);
		}

		/// <summary>
		/// Keeps the first startIndex chars. An index of 0 gives string.Empty, the full length
		/// gives the same instance, and any other index goes to Remove, so "hello" with 2 becomes
		/// "he".
		/// </summary>
		public static string RemoveUnchecked(this string value, int startIndex) {
			if (startIndex == 0) {
				return string.Empty;
			}
			if (value.GetLength() == startIndex) {
				return value;
			}
			return value.Remove(startIndex);
		}
	}

}

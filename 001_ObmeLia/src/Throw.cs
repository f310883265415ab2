/*
 * Central throw helpers, so that callers write one call in place of a throw expression. Most
 * methods throw an exception built by the Error class; a few construct it here or forward to
 * another helper. The throwing helpers are marked NoInlining, which keeps exception and message
 * building out of the callers' compiled bodies, and most carry DoesNotReturn so flow analysis
 * treats code after the call as unreachable. The guard methods CheckRange, ArgumentNull and
 * IfNullAndNullsAreIllegalThenThrow are AggressiveInlining: the cheap test runs in the caller and
 * only the failing path calls out. Most exception kinds come in pairs, one taking a ThrowArg
 * member and one a parameter name string.
 */
#define THROW_HELPERS_USE_SPAN

using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Numerics;
using System.Runtime;
using System.Runtime.CompilerServices;
using ObmeLia;
using ObmeLia.ILSupport;
using ObmeLia.Memory;

/// <summary>
/// Static, so members are reached as Throw.X; the guards return normally when their check passes,
/// and every other member ends in a throw or a call to another throwing member.
/// </summary>
internal static class Throw {
    #region New

    /// <summary>
    /// Works for any Exception type with a public parameterless constructor; Error.New&lt;T&gt;()
    /// supplies the instance, and no message or parameter name is added here.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void New<T>() where T : Exception, new() {
        throw Error.New<T>();
    }

    #endregion

    #region CheckRange/ArgumentOutOfRangeException

    /// <summary>
    /// Validates an index and count window against capacity with two unsigned compares. Casting to
    /// uint folds the negative checks in, because a negative int becomes a value above
    /// int.MaxValue.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CheckRange(int capacity, int index, int count) {
        // Checked first, so the subtraction below starts from index no greater than capacity; with
        // capacity 10, index 11 fails, and index -1 also fails because it becomes 4294967295.
        if ((uint)capacity < (uint)index) {
            ArgumentOutOfRangeException_IndexMustBeLessOrEqual(ThrowArg.index);
        }

        // capacity - index is the room left: capacity 10 and index 4 leave 6, so count 6 passes,
        // count 7 fails, and count -1 fails because it becomes 4294967295.
        if ((uint)(capacity - index) < (uint)count) {
            ArgumentOutOfRangeException_Count_count();
        }
    }

    /// <summary>
    /// Same two checks as above, but the caller names the ThrowArg each failure reports, for
    /// methods whose parameters are not called index and count.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void CheckRange(int capacity, int index, ThrowArg indexArg, int count, ThrowArg countArg) {
        if ((uint)capacity < (uint)index) {
            ArgumentOutOfRangeException_IndexMustBeLessOrEqual(indexArg);
        }

        if ((uint)(capacity - index) < (uint)count) {
            ArgumentOutOfRangeException_Count(countArg);
        }
    }

    /// <summary>
    /// Parameterless shortcut that always reports ThrowArg.count, used by the first CheckRange.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Count_count() {
        throw Error.ArgumentOutOfRangeException_Count(ThrowArg.count);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_BiggerThanCollection(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_BiggerThanCollection(arg);
    }

    /// <summary>
    /// String overloads serve callers whose parameter has no matching ThrowArg member and pass the
    /// name text directly.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_BiggerThanCollection(string paramName) {
        throw Error.ArgumentOutOfRangeException_BiggerThanCollection(paramName);
    }

    /// <summary>
    /// Called by the Span and ReadOnlySpan pointer constructors when length is negative.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_NeedNonNegNum(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_NeedNonNegNum(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_NeedNonNegNum(string paramName) {
        throw Error.ArgumentOutOfRangeException_NeedNonNegNum(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_NeedNonNegOrNegative1(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_NeedNonNegOrNegative1(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_NeedNonNegOrNegative1(string paramName) {
        throw Error.ArgumentOutOfRangeException_NeedNonNegOrNegative1(paramName);
    }

    /// <summary>
    /// Enum comes in three forms: by ThrowArg, by name, and generic ones that also hand the
    /// rejected value to Error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Enum(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_Enum(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Enum(string paramName) {
        throw Error.ArgumentOutOfRangeException_Enum(paramName);
    }

    /// <summary>
    /// The struct, Enum constraint limits TEnum to enum types, so the rejected value is passed on
    /// as its own enum type.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Enum<TEnum>(ThrowArg arg, TEnum actualValue) where TEnum : struct, Enum {
        throw Error.ArgumentOutOfRangeException_Enum(arg, actualValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Enum<TEnum>(string paramName, TEnum actualValue)
        where TEnum : struct, Enum {
        throw Error.ArgumentOutOfRangeException_Enum(paramName, actualValue);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Index(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_Index(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Index(string paramName) {
        throw Error.ArgumentOutOfRangeException_Index(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_IndexMustBeLessOrEqual(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_IndexMustBeLessOrEqual(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_IndexMustBeLessOrEqual(string paramName) {
        throw Error.ArgumentOutOfRangeException_IndexMustBeLessOrEqual(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Count(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_Count(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Count(string paramName) {
        throw Error.ArgumentOutOfRangeException_Count(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Capacity(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_Capacity(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_Capacity(string paramName) {
        throw Error.ArgumentOutOfRangeException_Capacity(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_SmallCapacity(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_SmallCapacity(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_SmallCapacity(string paramName) {
        throw Error.ArgumentOutOfRangeException_SmallCapacity(paramName);
    }

    /// <summary>
    /// Out-of-range form of this check; ArgumentException_MustBePositive further down reports the
    /// same condition through Error.ArgumentException instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_MustBePositive(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_MustBePositive(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_MustBePositive(string paramName) {
        throw Error.ArgumentOutOfRangeException_MustBePositive(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_IndexLength(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_IndexLength(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_IndexLength(string paramName) {
        throw Error.ArgumentOutOfRangeException_IndexLength(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_ListInsert(ThrowArg arg) {
        throw Error.ArgumentOutOfRangeException_ListInsert(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_ListInsert(string paramName) {
        throw Error.ArgumentOutOfRangeException_ListInsert(paramName);
    }

    /// <summary>
    /// Takes no parameter name at all; the exception is built entirely inside Error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentOutOfRangeException_HugeArrayNotSupported() {
        throw Error.ArgumentOutOfRangeException_HugeArrayNotSupported();
    }

    #endregion

    #region ArgumentException

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_LongerThanArray(ThrowArg arg) {
        throw Error.ArgumentException_LongerThanArray(arg);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_LongerThanArray(string paramName) {
        throw Error.ArgumentException_LongerThanArray(paramName);
    }

    #endregion

    #region ArgumentNullException

    /// <summary>
    /// Fixed-name shortcuts for the value and path parameters; these and the two general overloads
    /// below carry no DoesNotReturn attribute.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ArgumentNullException_value() {
        throw Error.ArgumentNullException_value();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ArgumentNullException_path() {
        throw Error.ArgumentNullException_path();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ArgumentNullException(string paramName) {
        throw Error.ArgumentNullException(paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ArgumentNullException(ThrowArg arg) {
        throw Error.ArgumentNullException(arg);
    }

    #endregion

    #region if ()

    /// <summary>
    /// Inlined guard: a null test in the caller, with only the failing path calling the NoInlining
    /// ArgumentNullException helper. Because the parameter is object, a non-nullable value-type
    /// argument is boxed and never equals null.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ArgumentNull([AllowNull] object o, ThrowArg arg) {
        if (o == null) {
            ArgumentNullException(arg);
        }
    }

    /// <summary>
    /// Same guard, reporting the parameter by its name text instead of a ThrowArg member.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void ArgumentNull([AllowNull] object o, string paramName) {
        if (o == null) {
            ArgumentNullException(paramName);
        }
    }

    #endregion

    #region ArgumentException

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_InvalidArgumentForComparison() {
        throw Error.ArgumentException_InvalidArgumentForComparison();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_ArrayTypeMismatchException() {
        throw Error.ArgumentException_ArrayTypeMismatchException();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_EmptyPath_path() {
        throw Error.ArgumentException_EmptyPath_path();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_AddingDuplicate() {
        // The duplicate-key message is written inline and passed to the general
        // Error.ArgumentException, with no parameter name attached.
        throw Error.ArgumentException("An item with the same key has already been added.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_BadComparer(object comparer) {
        throw Error.ArgumentException_BadComparer(comparer);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_BufferNotFromPool_array() {
        throw Error.ArgumentException_BufferNotFromPool_array();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_MustBePositive(string paramName) {
        // Goes through Error.ArgumentException with a fixed message and the caller's parameter
        // name.
        throw Error.ArgumentException("Must be greater than zero.", paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_RankMultiDimNotSupported() {
        throw Error.ArgumentException("Only single dimensional arrays are supported for the requested action.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_IncompatibleArrayType() {
        throw Error.ArgumentException("Target array type is not compatible with the type of items in the collection.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_InvalidOffLen() {
        throw Error.ArgumentException_InvalidOffLen();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_WrongValueType(object value, Type type) {
        throw Error.ArgumentException_WrongValueType(value, type);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_WrongValueType(object value) {
        throw Error.ArgumentException_WrongValueType(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_WrongValueType<T>(object value) {
        throw Error.ArgumentException_WrongValueType<T>(value);
    }

    /// <summary>
    /// Takes the value as T itself; unlike its neighbours it is marked AggressiveInlining, so its
    /// throw expression is placed in the caller.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [DoesNotReturn]
    public static void ArgumentException_WrongValueType<T>(T value) {
        throw Error.ArgumentException_WrongValueType<T>(value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_MustBeNumericTypeCLR() {
        throw Error.ArgumentException_MustBeNumericTypeCLR();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_MustBeIntegralTypeCLR() {
        throw Error.ArgumentException_MustBeIntegralTypeCLR();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException_MustBeFloatingPointTypeCLR() {
        throw Error.ArgumentException_MustBeFloatingPointTypeCLR();
    }

    /// <summary>
    /// General forms for messages that no named helper covers; the three overloads differ only in
    /// whether and how the parameter is named.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException(string message) {
        throw Error.ArgumentException(message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException(string message, string paramName) {
        throw Error.ArgumentException(message, paramName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArgumentException(string message, ThrowArg arg) {
        throw Error.ArgumentException(message, arg);
    }

    #endregion

    #region ArrayTypeMismatchException

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ArrayTypeMismatchException_CantAssignType() {
        throw Error.ArrayTypeMismatchException_CantAssignType();
    }

    #endregion

    #region InvalidCastException

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidCastException_CannotCastNullToValueType() {
        throw Error.InvalidCastException_CannotCastNullToValueType();
    }

    #endregion

    #region InvalidOperationException

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_CollectionCorrupted() {
        throw Error.InvalidOperationException_CollectionCorrupted();
    }

    /// <summary>
    /// Parameterless enumerator-state helpers; each maps to its own Error method, so the message
    /// text is chosen there.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_EnumNotStarted() {
        throw Error.InvalidOperationException_EnumNotStarted();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_EnumEnded() {
        throw Error.InvalidOperationException_EnumEnded();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_EnumOpCantHappen() {
        throw Error.InvalidOperationException_EnumOpCantHappen();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_EnumFailedVersion() {
        throw Error.InvalidOperationException_EnumFailedVersion();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_Enumeration(byte code) {
        // The byte code is passed on to Error unchanged.
        throw Error.InvalidOperationException_Enumeration(code);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void InvalidOperationException_SetNotFoundForType<T>() {
        throw Error.InvalidOperationException_SetNotFoundForType<T>();
    }


    #endregion

    #region IL

    /// <summary>
    /// Takes the Position by readonly reference and hands the message, position and file name to
    /// Error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void IlFormatException(string message, in Position position, string fileName) {
        throw Error.IlFormatException(message, in position, fileName);
    }

    /// <inheritdoc cref="IlFormatException(string,in Position,string)"/>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [DoesNotReturn]
    public static void IlFormatException(string message, Position position, string fileName) {
        // A call that omits the in modifier binds to this by-value overload, which is inlined and
        // passes its parameter on by reference, so both call forms reach the same NoInlining body.
        IlFormatException(message, in position, fileName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void IlFormatException(in IlTokenReader tokenReader, string message) {
        // Takes the reader itself by readonly reference together with the message; Error builds
        // the exception from both.
        throw Error.IlFormatException(in tokenReader, message);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void FormatException_InvalidString() {
        throw Error.FormatException_InvalidString();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ObjectDisposedException_IlTokenReaderClosed() {
        // Passes a null object name, so only the fixed message describes the closed reader.
        throw new ObjectDisposedException(null, "Cannot read from a closed IlTokenReader.");
    }


    // ReSharper disable once RedundantTypeArgumentsOfMethod
    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    // ReSharper disable once RedundantTypeArgumentsOfMethod
    public static void ObjectDisposedException_Type<T>() {
        // Resolves T through TypeOf<T>.Value and reuses the Type overload, so both forms produce
        // the same exception.
        ObjectDisposedException_Type(TypeOf<T>.Value);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void ObjectDisposedException_Type(Type type) {
        // type?.ToString() turns a null Type into a null object name, so no NullReferenceException
        // is thrown here.
        throw new ObjectDisposedException(type?.ToString());
        // ReSharper disable once ExceptionNotDocumentedOptional
    }


    [MethodImpl(MethodImplOptions.NoInlining)]
    [DoesNotReturn]
    public static void OverflowException_Scope(bool overflow) {
        // The flag picks the message: true when the scope count would pass UInt64.MaxValue, false
        // when #elif, #else or #endif appears before any #if. Both cases throw an
        // OverflowException.
        throw new OverflowException(
            overflow
                ? "Preprocessor scope count exceeds 18446744073709551615 (UInt64.MaxValue)."
                : "No preprocessor scope exists in this current context. Cannot declare #elif, #else, or #endif before #if directive is declared.");
        // ReSharper disable once ExceptionNotDocumentedOptional
    }

    #endregion

    /// <summary>
    /// Returns normally whenever Internal2.IsDefaultNull&lt;T&gt;() is true, whatever value holds.
    /// Only when it is false does a null value throw ArgumentNullException for the given ThrowArg.
    /// Because of the &amp;&amp; order, value is not examined when the first test already passes.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal static void IfNullAndNullsAreIllegalThenThrow<T>(object? value, ThrowArg arg) {
        // Note that default(T) is not equal to null for value types except when T is Nullable<U>. 
        if (!Internal2.IsDefaultNull<T>() && value == null) {
            Throw.ArgumentNullException(arg);
        }
    }
}

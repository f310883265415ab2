#nullable enable
#pragma warning disable CS8650

#if ENABLE_INTRINSICS
using System.Runtime.Intrinsics;
#endif
using System;
using System.Diagnostics.CodeAnalysis;
using ObmeLia;
using ObmeLia.ILSupport;
using System.Reflection;
using dnlib.DotNet;

using ArgumentException = System.ArgumentException;

using ArgumentNullException = System.ArgumentNullException;
using ArgumentOutOfRangeException = System.ArgumentOutOfRangeException;
using ArrayTypeMismatchException = System.ArrayTypeMismatchException;
using SynchronizationLockException = System.Threading.SynchronizationLockException;

internal static class Error
{
    // there are a few cases where a wide range of exceptions need to be thrown

    public static T New<T>()
        where T : Exception, new()
    {
        return new T();
    }

    public static ArgumentNullException ArgumentNullException(ThrowArg arg)
    {
        return new ArgumentNullException(arg.GetName());
    }

    public static ArgumentNullException ArgumentNullException(string paramName)
    {
        return new ArgumentNullException(paramName);
    }

    public static ArgumentNullException ArgumentNullException_value()
    {
        return Error.ArgumentNullException(ThrowArg.value);
    }

    public static ArgumentNullException ArgumentNullException_path()
    {
        return Error.ArgumentNullException(ThrowArg.path);
    }

    // argument exception
    public static ArgumentException ArgumentException(string message)
    {
        return new ArgumentException(message);
    }

    public static ArgumentException ArgumentException(string message, ThrowArg arg)
    {
        return new ArgumentException(message, arg.GetName());
    }

    public static ArgumentException ArgumentException(string message, string paramName)
    {
        return new ArgumentException(message, paramName);
    }

    public static ArgumentException ArgumentException_ArrayTypeMismatchException()
    {
        return Error.ArgumentException("Attempted to access an element as a type incompatible with the array.");
    }

    public static ArgumentException ArgumentException_EmptyPath_path()
    {
        return ArgumentException_EmptyPath(ThrowArg.path);
    }
    public static ArgumentException ArgumentException_EmptyPath(ThrowArg arg)
    {
        return Error.ArgumentException("Empty path name is not legal.", arg);
    }

    public static ArgumentException ArgumentException_InvalidArgumentForComparison()
    {
        return new ArgumentException("Type of argument is not compatible with the generic comparer.");
    }

    public static ArgumentException ArgumentException_BadComparer(object? comparer)
    {
        return Error.ArgumentException($"Unable to sort because the IComparer.Compare() method returns inconsistent results. Either a value does not compare equal to itself, or one value repeatedly compared to another value yields different results. IComparer: '{comparer}'.", ThrowArg.comparison);
    }

    public static ArgumentException ArgumentException_InvalidArrayType()
    {
        return new ArgumentException("Target array type is not compatible with the type of items in the collection.");
    }

    public static ArgumentException ArgumentException_InvalidOffLen()
    {
        return new ArgumentException("Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.");
    }

    public static ArgumentException ArgumentException_BufferNotFromPool_array()
    {
        return Error.ArgumentException("The buffer is not associated with this pool and may not be returned to it.", ThrowArg.array);
    }

    public static ArgumentException ArgumentException_WrongValueType(object? value, Type? type)
    {
        return Error.ArgumentException($"The value \"{value}\" is not of type \"{type}\" and cannot be used in this generic collection.", ThrowArg.value);
    }

    public static ArgumentException ArgumentException_WrongValueType(object? value)
    {
        return Error.ArgumentException_WrongValueType(value, value?.GetType());
    }

    public static ArgumentException ArgumentException_WrongValueType<T>(object? value)
    {
        return Error.ArgumentException_WrongValueType(value, TypeOf<T>.Value);
    }
    public static ArgumentException ArgumentException_WrongValueType<T>([DisallowNull] T value)
    {
        return Error.ArgumentException_WrongValueType((object?)value, TypeOf<T>.Value);
    }


    public static ArgumentException ArgumentException_MustBeNumericTypeCLR()
    {
        return Error.ArgumentException("Must be a numeric type provided by the CLR.");
    }

    public static ArgumentException ArgumentException_MustBeIntegralTypeCLR()
    {
        return Error.ArgumentException("Must be an integral numeric type provided by the CLR.");
    }

    public static ArgumentException ArgumentException_MustBeFloatingPointTypeCLR()
    {
        return Error.ArgumentException("Must be a floating-point numeric type provided by the CLR.");
    }


    public static ArrayTypeMismatchException ArrayTypeMismatchException_CantAssignType()
    {
        return new ArrayTypeMismatchException("Source array type cannot be assigned to destination array type.");
    }

    // argument out of range

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(ThrowArg arg)
    {
        return new ArgumentOutOfRangeException(arg.GetName());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(ThrowArg arg, string message)
    {
        return new ArgumentOutOfRangeException(arg.GetName(), message);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(string paramName, string message)
    {
        return new ArgumentOutOfRangeException(paramName, message);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException<T>(ThrowArg arg, T actualValue, string message)
    {
        return new ArgumentOutOfRangeException(arg.GetName(), actualValue, message);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException<T>(string paramName, T actualValue, string message)
    {
        return new ArgumentOutOfRangeException(paramName, actualValue, message);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(ThrowArg arg, object? actualValue, string message)
    {
        return new ArgumentOutOfRangeException(arg.GetName(), actualValue, message);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException(string paramName, object? actualValue, string message)
    {
        return new ArgumentOutOfRangeException(paramName, actualValue, message);
    }

    // argument out of range (range stuff)

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, byte minInclusive, byte maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, byte minInclusive, byte maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, sbyte minInclusive, sbyte maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, sbyte minInclusive, sbyte maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, short minInclusive, short maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, short minInclusive, short maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, ushort minInclusive, ushort maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, ushort minInclusive, ushort maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }


    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, int minInclusive, int maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, int minInclusive, int maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, uint minInclusive, uint maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, uint minInclusive, uint maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, long minInclusive, long maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, long minInclusive, long maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, ulong minInclusive, ulong maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, ulong minInclusive, ulong maxInclusive)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range<T>(ThrowArg arg, T minInclusive, T maxInclusive)
        where T : notnull
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), null, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range<T>(string paramName, T minInclusive, T maxInclusive)
        where T : notnull
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, null, minInclusive.ToString(), maxInclusive.ToString());
    }


    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, byte minInclusive, byte maxInclusive, byte actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, byte minInclusive, byte maxInclusive, byte actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, sbyte minInclusive, sbyte maxInclusive, sbyte actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, sbyte minInclusive, sbyte maxInclusive, sbyte actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, short minInclusive, short maxInclusive, short actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, short minInclusive, short maxInclusive, short actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, ushort minInclusive, ushort maxInclusive, ushort actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, ushort minInclusive, ushort maxInclusive, ushort actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());

    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, int minInclusive, int maxInclusive, int actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, int minInclusive, int maxInclusive, int actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, uint minInclusive, uint maxInclusive, uint actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, uint minInclusive, uint maxInclusive, uint actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, long minInclusive, long maxInclusive, long actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, long minInclusive, long maxInclusive, long actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(ThrowArg arg, ulong minInclusive, ulong maxInclusive, ulong actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range(string paramName, ulong minInclusive, ulong maxInclusive, ulong actualValue)
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range<T>(ThrowArg arg, T minInclusive, T maxInclusive, T actualValue)
        where T : notnull
    {
        return Error._ArgumentOutOfRangeException_Range(arg.GetName(), actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Range<T>(string paramName, T minInclusive, T maxInclusive, T actualValue)
        where T : notnull
    {
        return Error._ArgumentOutOfRangeException_Range(paramName, actualValue, minInclusive.ToString(), maxInclusive.ToString());
    }

    [global::System.Runtime.CompilerServices.SkipLocalsInit]
    private static ArgumentOutOfRangeException _ArgumentOutOfRangeException_Range(string paramName, object? actualValue, string? minInclusiveStr, string? maxInclusiveStr)
    {
        var validValuesStr = $"Valid values are between {minInclusiveStr} and {maxInclusiveStr}, inclusive.";
        return actualValue is null
            ? new ArgumentOutOfRangeException(paramName, validValuesStr)
            : new ArgumentOutOfRangeException(paramName, actualValue, validValuesStr);
    }
    

    // argument out of range (str & stuff)

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_ArrayLB(ThrowArg arg)
    {
        return Error.ArgumentOutOfRangeException_ArrayLB(arg.GetName());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_ArrayLB(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Number was less than the array's lower bound in the first dimension.");
    }
    public static ArgumentException ArgumentException_LongerThanArray(ThrowArg arg)
    {
        return Error.ArgumentException_LongerThanArray(arg.GetName());
    }
    public static ArgumentException ArgumentException_LongerThanArray(string paramName)
    {
        return new ArgumentException("Array was not long enough. Check the index, length, and lower bounds.", paramName);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_SmallCapacity_value()
    {
        return Error.ArgumentOutOfRangeException(ThrowArg.value, "Capacity was less than the current size.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_BiggerThanCollection(ThrowArg arg)
    {
        return Error.ArgumentOutOfRangeException_BiggerThanCollection(arg.GetName());
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_BiggerThanCollection(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Larger than collection size.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_NeedNonNegNum(ThrowArg arg)
    {
        return Error.ArgumentOutOfRangeException_NeedNonNegNum(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_NeedNonNegNum(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Non-negative number required.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_NeedNonNegOrNegative1(ThrowArg arg)
    {
        return Error.ArgumentOutOfRangeException_NeedNonNegOrNegative1(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_NeedNonNegOrNegative1(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Number must be either non-negative and less than or equal to MaxValue or -1.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Enum(ThrowArg arg)
    {
        return Error.ArgumentOutOfRangeException_Enum(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Enum(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Enum value was out of legal range.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Enum<TEnum>(ThrowArg arg, TEnum actualValue)
        where TEnum : struct, Enum
    {
        return Error.ArgumentOutOfRangeException_Enum(arg.GetName(), actualValue);
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Enum<TEnum>(string paramName, TEnum actualValue)
        where TEnum : struct, Enum
    {
        return new ArgumentOutOfRangeException(paramName, actualValue, "Enum value was out of legal range.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Count(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_Count(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Count(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Count must be positive and count must refer to a location within the string/array/collection.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Index(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_Index(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Index(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Index was out of range. Must be non-negative and less than the size of the string/array/collection.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_IndexMustBeLessOrEqual(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_IndexMustBeLessOrEqual(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_IndexMustBeLessOrEqual(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Index was out of range. Must be non-negative and less than or equal to the size of the string/array/collection.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_IndexLength(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_IndexLength(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_IndexLength(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Index and length must refer to a location within the string/array/collection.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Capacity(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_Capacity(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_Capacity(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Capacity exceeds maximum capacity.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_SmallCapacity(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_SmallCapacity(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_SmallCapacity(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Capacity was less than the current size.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_MustBePositive(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_MustBePositive(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_MustBePositive(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Must be greater than zero.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_ListInsert(ThrowArg arg)
    {
        return ArgumentOutOfRangeException_ListInsert(arg.GetName());
    }
    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_ListInsert(string paramName)
    {
        return new ArgumentOutOfRangeException(paramName, "Index must be within the bounds of the List.");
    }

    public static ArgumentOutOfRangeException ArgumentOutOfRangeException_HugeArrayNotSupported()
    {
        return new ArgumentOutOfRangeException("Arrays larger than 2GB are not supported.");
    }

    public static InvalidCastException InvalidCastException_CannotCastNullToValueType()
    {
        return new InvalidCastException("Null object cannot be converted to a value type.");
    }

    public static InvalidOperationException InvalidOperationException_CollectionCorrupted()
    {
        return new InvalidOperationException("A prior operation on this collection was interrupted by an exception. Collection's state is no longer trusted.");
    }

    public static InvalidOperationException InvalidOperationException_EnumNotStarted()
    {
        return Error.InvalidOperationException_Enumeration(0);
    }

    public static InvalidOperationException InvalidOperationException_EnumEnded()
    {
        return Error.InvalidOperationException_Enumeration(1);
    }

    public static InvalidOperationException InvalidOperationException_EnumOpCantHappen()
    {
        return Error.InvalidOperationException_Enumeration(2);
    }

    public static InvalidOperationException InvalidOperationException_EnumFailedVersion()
    {
        return Error.InvalidOperationException_Enumeration(3);
    }

    public static InvalidOperationException InvalidOperationException_Enumeration(byte code)
    {
        var message = code switch
        {
            2 => "Enumeration has either not started or has already finished.",
            1 => "Enumeration already finished.",
            0 => "Enumeration has not started. Call MoveNext.",
            _ => "Collection was modified; enumeration operation may not execute.",
        };
        return new InvalidOperationException(message);
    }

    public static InvalidOperationException InvalidOperationException_SetNotFoundForType<T>()
    {
        return new InvalidOperationException($"Set is not found for type, '{TypeOf<T>.Value}'.");
    }

    public static FormatException FormatException_InvalidString()
    {
        return new FormatException("Input string was not in a correct format.");
    }

    public static SynchronizationLockException SynchronizationLockException()
    {
        return new SynchronizationLockException("Enumeration operation may not execute because object synchronization method was called from an unsynchronized block of code.");
    }

    public static IlFormatException IlFormatException(string message, in Position position, string? fileName)
    {
        return new IlFormatException(message, in position, fileName);
    }

    public static IlFormatException IlFormatException(string message, Position position, string? fileName)
    {
        return new IlFormatException(message, position, fileName);
    }

    public static IlFormatException IlFormatException(in Position position, string? fileName)
    {
        return new IlFormatException(in position, fileName);
    }

    public static IlFormatException IlFormatException(Position position, string? fileName)
    {
        return new IlFormatException(position, fileName);
    }

    public static IlFormatException IlFormatException<T>(in T pending)
        where T : struct, IPendingLog
    {
        var pendingLog = pending;
        return new IlFormatException(in pendingLog.Position, pendingLog.FileName);
    }


    public static IlFormatException IlFormatException(IPendingLog? pending)
    {
        return new IlFormatException(pending?.Position ?? Position.Default, pending?.FileName);
    }

    public static IlFormatException IlFormatException(in IlTokenReader tokenReader, string message)
    {
        return new IlFormatException(message, in tokenReader);
    }

    public static IlFormatException IlFormatException_MemberNotFound(IAssembly? asm, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Assembly not found. Name: '{asm?.FullName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(IModule? module, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Module not found. Name: '{module?.FullName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(ITypeDefOrRef? type, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Type not found. Name: '{type?.AssemblyQualifiedName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(IType? type, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Type not found. Name: '{type?.AssemblyQualifiedName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(IField? field, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Field not found. Name: '{field?.FullName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(IMethod? method, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Method not found. Name: '{method?.FullName}'", in tokenReader);
    }
    public static IlFormatException IlFormatException_MemberNotFound(IMemberRef? member, in IlTokenReader tokenReader)
    {
        return new IlFormatException($"Member not found. Name: '{member?.FullName}'", in tokenReader);
    }
    public static IlFormatException ILFormatException_MDTokenNotFound(IMDTokenProvider? provider, in IlTokenReader tokenReader)
    {
        if(provider is null)
        {
            return new IlFormatException($"Metadata token not found. Name: ''", in tokenReader);
        }
        if (provider is IFullName fn)
        {
            return new IlFormatException($"{provider.MDToken.Table.ToString()} not found. Name: '{fn.FullName}'", in tokenReader);
        }
        return new IlFormatException($"{provider.MDToken.Table.ToString()} not found. Name: '{provider.ToString()}'", in tokenReader);
    }

}

/*
 * Checks and describes TypeDefKind values. Verify accepts a kind only if, once its ClassStructMask
 * bits are cleared, the remainder is one of the listed combinations. GetError and GetName map
 * exact kinds to a message or an ilasm-style word, and throw for any other value.
 */
using dnlib.DotNet;

namespace ObmeLia.ILSupport;

internal static class TypeDefKindX
{
	public const TypeDefKind MinValue = TypeDefKind.None;
	public const TypeDefKind MaxValue = TypeDefKind.Class | TypeDefKind.Struct | TypeDefKind.A | TypeDefKind.B | TypeDefKind.NonInterface;

	public static void Verify(this TypeDefKind kind)
	{
		// Bits covered by ClassStructMask are cleared first, so they never affect which case
		// matches.
		switch (kind & ~TypeDefKind.ClassStructMask)
		{
			case TypeDefKind.None:
			case TypeDefKind.A:
			case TypeDefKind.B:
			case TypeDefKind.Interface:
			case TypeDefKind.NonInterface:
			case TypeDefKind.A | TypeDefKind.NonInterface:
			case TypeDefKind.B | TypeDefKind.NonInterface:
				return;
			default:
				// Any remainder not listed above is reported with the full, unmasked kind.
				Throw.ArgumentOutOfRangeException_Enum(ThrowArg.kind, kind);
				return;
		}
	}

	public static string GetError(this TypeDefKind kind)
	{
		switch (kind)
		{
			case TypeDefKind.Class:					return "Class type signature expected.";
			case TypeDefKind.Struct:				return "Value type signature expected.";
			case TypeDefKind.ClassStructMask:		return "Class or value type signature expected.";
			case TypeDefKind.Enum:					return "Value type signature of an enum type expected.";
			case TypeDefKind.Exception:				return "Class type signature of type, 'System.Exception', expected.";
			case TypeDefKind.Interface:				return "Class type signature of an interface type expected.";
			case TypeDefKind.NonInterfaceClass:		return "Class type signature that is not an interface expected.";
			case TypeDefKind.Delegate:				return "Class type signature of type, 'System.Delegate', expected.";
			case TypeDefKind.Attribute:				return "Class type signature of type, 'System.Attribute', expected.";
			// Only the exact values listed have messages; any other kind, including combinations
			// not named here, throws the exception that Error builds.
			default: throw Error.ArgumentOutOfRangeException_Enum(ThrowArg.kind, kind);
		}
	}

	public static string GetName(this TypeDefKind kind)
	{
		switch (kind)
		{
			case TypeDefKind.Class:					return "class";
			// Struct is spelled "valuetype", the ilasm keyword, which matches the value type
			// wording in GetError.
			case TypeDefKind.Struct:				return "valuetype";
			case TypeDefKind.Enum:					return "enum";
			case TypeDefKind.Exception:				return "System.Exception";
			case TypeDefKind.Interface:				return "interface";
			case TypeDefKind.NonInterfaceClass:		return "non-interface class";
			case TypeDefKind.Delegate:				return "System.Delegate";
			case TypeDefKind.Attribute:				return "System.Attribute";
			// Unlike GetError, ClassStructMask has no name here, so it throws as well.
			default: throw Error.ArgumentOutOfRangeException_Enum(ThrowArg.kind, kind);
		}
	}
}

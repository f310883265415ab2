namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// The values of <c>ITypeDefOrRef.TypeDefOrRefTag</c>: the tags of dnlib's TypeDefOrRef coded token.
/// </summary>
internal static class TypeDefOrRefTag
{
	public const int TypeDef = 0;
	public const int TypeRef = 1;
	public const int TypeSpec = 2;
}

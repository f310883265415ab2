namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// The values of <c>IImplementation.ImplementationTag</c>: the tags of dnlib's Implementation coded token.
/// </summary>
internal static class ImplementationTag
{
	public const int File = 0;
	public const int AssemblyRef = 1;
	public const int ExportedType = 2;
}

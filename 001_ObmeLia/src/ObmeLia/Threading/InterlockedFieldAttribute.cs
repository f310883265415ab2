using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Threading;

/// <summary>
/// Instruct weavers to read/write a field under interlocked discipline.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
internal class InterlockedFieldAttribute : Attribute
{
	/// <summary>
	/// Marker only. The attribute carries no data and is read from the field's metadata.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public InterlockedFieldAttribute() { }
}

global using static ObmeLia.Comparison.Equality.Generic.MethodImplConstants;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic;

/// <summary>
/// Holds <see cref="_AggressiveInlining"/>, reachable by bare name in <c>[MethodImpl(_AggressiveInlining)]</c>.
/// </summary>
internal static class MethodImplConstants
{
	public const MethodImplOptions _AggressiveInlining = MethodImplOptions.AggressiveInlining;
}

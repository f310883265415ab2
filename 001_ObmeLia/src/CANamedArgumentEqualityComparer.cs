using dnlib.DotNet;
using System.Runtime.CompilerServices;
using static System.Runtime.CompilerServices.MethodImplOptions;
using System.Security;
/// <summary>
/// Named attribute arguments are compared through EqualityX with the reader and both modules. dst
/// stays null when the two-argument constructor is used.
/// </summary>
internal sealed class CANamedArgumentEqualityComparer : EqualityComparerBase<CANamedArgument> {

	private readonly ModuleDef src;
	private readonly ModuleDef dst;

	/// <summary>
	/// The pointer is kept as given; it must stay valid for as long as this comparer is used.
	/// </summary>
	[SecuritySafeCritical]
	private readonly unsafe void* reader;

	[MethodImpl(AggressiveInlining)]
	[SecurityCritical]
	public unsafe CANamedArgumentEqualityComparer(void* reader, ModuleDef src) {
		this.reader = reader;
		this.src = src;
	}
	[MethodImpl(AggressiveInlining)]
	[SecurityCritical]
	public unsafe CANamedArgumentEqualityComparer(void* reader, ModuleDef src, ModuleDef dst) {
		this.reader = reader;
		this.src = src;
		this.dst = dst;
	}

	[MethodImpl(AggressiveInlining)]
	[SecurityCritical]
	public override unsafe bool Equals(CANamedArgument value, CANamedArgument comparand) {
		return EqualityX.CANamedArgumentEquals(this.reader, value, comparand, src, dst);
	}

	[MethodImpl(AggressiveInlining)]
	public override int GetHashCode(CANamedArgument value) {
		return EqualityX.CANamedArgumentGetHashCode(value);
	}
}

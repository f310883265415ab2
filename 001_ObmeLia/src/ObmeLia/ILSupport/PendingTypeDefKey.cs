/*
 * Wraps an ITypeDefOrRef in a class without equality overrides, so wrappers compare by identity.
 */
using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport {
	class PendingTypeDefKey {
		public readonly ITypeDefOrRef Key;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public PendingTypeDefKey(ITypeDefOrRef key) {
			Key = key;
		}
	}
}

/*
 * Holds build settings (input and output names, key files, debug type, flags and image settings)
 * as read-only fields. The two search-path sets are the exception: they stay private and can only
 * be moved out through AddSearchPathsTo, which copies each path into a caller's set and then nulls
 * the source field. A second call on the same instance therefore adds nothing. Because Commands is
 * a struct, only the instance the call is made on is cleared, and earlier copies keep their sets.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using dnlib.DotNet;
using dnlib.DotNet.MD;

namespace ObmeLia.ILSupport {
	struct Commands {
		public readonly string Input;
		public readonly string Output;
		public readonly string PdbFileName;
		public readonly string PublicKeyFileName;
		public readonly string KeyFileName;
		public readonly string IdentityKeyFileName;
		public readonly string IdentityPublicKeyFileName;
		public readonly HashSet<string> Files;
		public readonly HashSet<string> AsmRefFiles;
		/// <summary>
		/// Private and mutable so that AddSearchPathsTo can hand the paths over once and then drop
		/// them; null means nothing is left to transfer.
		/// </summary>
		HashSet<string> PreSearchPaths;
		HashSet<string> PostSearchPaths;
		public readonly DebugType DebugType;
		public readonly bool Overwrite;
		public readonly bool NoStdLib;
		public readonly bool IsCorLib;
		public readonly bool NoGAC;
		public readonly bool NoFrameworkRedirect;
		public readonly bool DelaySign;
		public readonly bool EnableJITcompileTracking;
		public readonly bool DisableJITcompileOptimizer;
		public readonly bool IsStrongNameSigned;
		public readonly AssemblyRefUser CorLibRef;
		public readonly uint? FileAlignment;
		public readonly uint? BaseAddress;
		public readonly CLRRuntimeReaderKind Runtime;
		public readonly ModuleKind? Kind;
		public readonly ComImageFlags ComImageFlags;
		public readonly Logger logger;

		/// <summary>
		/// Adds all elements in search paths to one of two sets.
		/// </summary>
		/// <param name="pre">Add preempting search paths to this set.</param>
		/// <param name="post">Add post search paths to this set.</param>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void AddSearchPathsTo(ISet<string> pre, ISet<string> post) {
			ref Commands r = ref this;

			var preset = pre as HashSet<string>;
			var postset = post as HashSet<string>;
			// When both targets are HashSet the HashSet overload is picked, so Add binds to
			// HashSet directly rather than through ISet; both overloads produce the same result.
			if (pre is HashSet<string> && post is HashSet<string>) r.AddSearchPathsToHelper(preset, postset);
			else r.AddSearchPathsToHelper(pre, post);
		}
		/// <summary>
		/// Pre paths go only into pre and post paths only into post; a null field adds nothing, an
		/// empty one is just cleared, and paths already in a target set are not added twice.
		/// </summary>
		void AddSearchPathsToHelper(HashSet<string> pre, HashSet<string> post) {
			ref var paths = ref PreSearchPaths;

			HashSet<string> set;
			if ((set = paths) != null) {
				if (set.Count != 0) {
					foreach (var path in set) pre.Add(path);
				}
				paths = null;
			}

			// Re-pointing the same ref at PostSearchPaths lets the copy-then-null step below clear
			// the second field in place.
			paths = ref PostSearchPaths;
			if ((set = paths) != null) {
				if (set.Count != 0) {
					foreach (var path in set) post.Add(path);
				}
				paths = null;
			}
		}
		void AddSearchPathsToHelper(ISet<string> pre, ISet<string> post) {
			ref var paths = ref PreSearchPaths;

			HashSet<string> set;
			if ((set = paths) != null) {
				if (set.Count != 0) {
					foreach (var path in set) pre.Add(path);
				}
				paths = null;
			}

			paths = ref PostSearchPaths;
			if ((set = paths) != null) {
				if (set.Count != 0) {
					foreach (var path in set) post.Add(path);
				}
				paths = null;
			}
		}
	}
}

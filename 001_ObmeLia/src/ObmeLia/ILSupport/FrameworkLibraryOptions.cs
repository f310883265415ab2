/*
 * Collects the settings a FrameworkLibrary is built from: files to load, a target framework name,
 * assembly comparison flags, and a dnlib ModuleCreationOptions whose context supplies the assembly
 * resolver. Most properties pass straight through to that ModuleCreationOptions or its resolver.
 * Changing them here therefore changes the very objects the loader and FrameworkLibrary use. The
 * pre- and post-search paths live in the resolver's own lists, not in this class.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using dnlib.DotNet;

using ObmeLia.Collections.Generic;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;

namespace ObmeLia.ILSupport
{
    public class FrameworkLibraryOptions : ICloneable
    {
        /// <summary>
        /// Paths are kept as given and compared with PathComparer.Default. FrameworkLibrary.AddFile
        /// makes them absolute only when loading.
        /// </summary>
        public readonly ObmeLia.Collections.Generic.ConcurrentSet<string> Files = new(new HashSet<string>(PathComparer.Default));

        [MaybeNull, AllowNull]
        public ModuleCreationOptions ModuleCreationOptions;

        /// <summary>
        /// When null, TrySetFrameworkName does nothing and Redirect skips the assembly-level pass.
        /// </summary>
        [MaybeNull, AllowNull]
        public FrameworkName? FrameworkName;

        /// <summary>
        /// Null lets FrameworkLibrary compare by name, public key token, version and culture.
        /// </summary>
        [MaybeNull, AllowNull]
        public AssemblyNameComparerFlags? AssemblyNameComparerFlags;

        /// <summary>
        /// This is a single shared instance, so changes made through it are seen by every caller of
        /// Default.
        /// </summary>
        public static FrameworkLibraryOptions Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _Default;
        }

        public AssemblyRef CorLibAssemblyRef
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ModuleCreationOptions.CorLibAssemblyRef;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.CorLibAssemblyRef = value!;
        }

        public CLRRuntimeReaderKind Runtime
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ModuleCreationOptions.Runtime;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.Runtime = value;
        }

        public ModuleContext Context
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ModuleCreationOptions.Context;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.Context = value!;
        }

        /// <summary>
        /// The getter casts the context's resolver to dnlib's AssemblyResolver. Any other resolver
        /// implementation makes this property throw InvalidCastException, along with UseGAC,
        /// EnableFrameworkRedirect and both search path lists, which are built on it.
        /// </summary>
        public AssemblyResolver AssemblyResolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (AssemblyResolver)ModuleCreationOptions.Context.AssemblyResolver;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.Context.AssemblyResolver = value;
        }

        public Resolver Resolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (Resolver)ModuleCreationOptions.Context.Resolver;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.Context.Resolver = value;
        }

        public bool UseGAC
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.UseGAC;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => AssemblyResolver.UseGAC = value;
        }

        public bool EnableFrameworkRedirect
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.EnableFrameworkRedirect;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => AssemblyResolver.EnableFrameworkRedirect = value;
        }

        /// <summary>
        /// This is the resolver's own list, so adding to it directly skips the duplicate check of
        /// AddPreSearchPath.
        /// </summary>
        public IList<string> PreSearchPaths
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.PreSearchPaths;
        }

        public IList<string> PostSearchPaths
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.PostSearchPaths;
        }

        public FrameworkLibraryOptions() : this(null) { }
        public FrameworkLibraryOptions([MaybeNull, AllowNull] ModuleCreationOptions options = null)
        {
            // The field has no initializer, so this stores the argument or, when that is null, the
            // options ModuleLoader2 provides.
            this.ModuleCreationOptions ??= options ?? ModuleLoader2.GetModuleCreationOptions();
        }

        /// <summary>
        /// MemberwiseClone is shallow. A clone shares the Files set and the ModuleCreationOptions,
        /// and with them the resolver and its search paths.
        /// </summary>
        public FrameworkLibraryOptions Clone() => (FrameworkLibraryOptions)MemberwiseClone();
        object ICloneable.Clone() => Clone();

        public bool AddFile([DisallowNull] string fileName)
        {
            if (fileName is null) Throw.ArgumentNullException(ThrowArg.fileName);
            // Returns false when the set already holds a path equal under PathComparer.Default.
            return Files.Add(fileName!);
        }

        public bool AddPreSearchPath([DisallowNull] string path)
        {
            if(path is null) Throw.ArgumentNullException(ThrowArg.path);
            // Making the path absolute first means relative and absolute spellings of one
            // directory are stored once. Returns false when the path was already present.
            return AddOnce(PreSearchPaths, FileX.GetFullPath(path!));
        }

        public bool AddPostSearchPath([DisallowNull] string path)
        {
            if (path is null) Throw.ArgumentNullException(ThrowArg.path);
            return AddOnce(PostSearchPaths, FileX.GetFullPath(path!));
        }

        /// <summary>
        /// The resolver keeps its search paths in lists; a path already there is not added again.
        /// </summary>
        private static bool AddOnce(IList<string> paths, string path)
        {
            if (paths.Contains(path))
                return false;
            paths.Add(path);
            return true;
        }

        /// <summary>
        /// Writes FrameworkName into the TargetFrameworkAttribute of the collection. False when no
        /// framework was chosen.
        /// </summary>
        [SkipLocalsInit]
        public bool TrySetFrameworkName(CustomAttributeCollection collection, ModuleDef source)
        {
            if (FrameworkName is not {} frameworkName)
                return false;
            frameworkName.SetTargetFrameworkAttribute(collection, source);
            return true;
        }

        /// <summary>
        /// Declared after Default, but as a static initializer it is set before Default is first
        /// read.
        /// </summary>
        [MaybeNull, AllowNull]
        private static readonly FrameworkLibraryOptions _Default = new FrameworkLibraryOptions();
    }
}

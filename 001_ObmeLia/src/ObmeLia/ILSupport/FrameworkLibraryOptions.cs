using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

using dnlib.DotNet;

using ObmeLia.Collections.Generic;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;
using ObmeLia.Reflection;

namespace ObmeLia.ILSupport
{
    public class FrameworkLibraryOptions : ICloneable
    {
        /// <summary>
        /// File paths are compared with PathComparer, so the same file written two ways counts
        /// once, depending on that comparer.
        /// </summary>
        public readonly ConcurrentSet<string> Files = new ConcurrentSet<string>(new HashSet<string>(PathComparer.Default));

        [MaybeNull, AllowNull]
        public ModuleCreationOptions ModuleCreationOptions;

        /// <summary>
        /// Null means no target framework has been chosen yet.
        /// </summary>
        [MaybeNull, AllowNull]
        public FrameworkName? FrameworkName;

        /// <summary>
        /// Null lets FrameworkLibrary fall back to comparing Name, PublicKeyToken, Version and
        /// Culture.
        /// </summary>
        [MaybeNull, AllowNull]
        public AssemblyNameComparerFlags? AssemblyNameComparerFlags;

        public static FrameworkLibraryOptions Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => _Default;
        }

        /// <summary>
        /// These wrappers write straight into ModuleCreationOptions, which Clone shares, so changes
        /// are seen by every clone.
        /// </summary>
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
        /// Reads through Context without a null check, so Context and its resolver must be set
        /// before use.
        /// </summary>
        public AssemblyResolver AssemblyResolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ModuleCreationOptions.Context.AssemblyResolver;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => ModuleCreationOptions.Context.AssemblyResolver = value;
        }

        public Resolver Resolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ModuleCreationOptions.Context.Resolver;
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
        /// Pre and post search paths are stored in the resolver itself and are also scanned when a
        /// FrameworkLibrary is built.
        /// </summary>
        public ISet<string> PreSearchPaths
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.PreSearchPaths;
        }

        public ISet<string> PostSearchPaths
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => AssemblyResolver.PostSearchPaths;
        }

        public FrameworkLibraryOptions() : this(null) { }
        public FrameworkLibraryOptions([MaybeNull, AllowNull] ModuleCreationOptions options = null)
        {
            // A null argument falls back to the loader's default creation options.
            this.ModuleCreationOptions ??= options ?? ModuleLoader2.GetModuleCreationOptions();
        }

        /// <summary>
        /// This is a shallow copy: Files and ModuleCreationOptions stay shared with the source.
        /// </summary>
        public FrameworkLibraryOptions Clone() => (FrameworkLibraryOptions)MemberwiseClone();
        object ICloneable.Clone() => Clone();

        public bool AddFile([DisallowNull] string fileName)
        {
            if (fileName is null) Throw.ArgumentNullException(ThrowArg.fileName);
            return Files.Add(fileName!);
        }

        public bool AddPreSearchPath([DisallowNull] string path)
        {
            if(path is null) Throw.ArgumentNullException(ThrowArg.path);
            // Paths are made absolute first so the same directory is not stored twice.
            return PreSearchPaths.Add(FileX.GetFullPath(path!));
        }

        public bool AddPostSearchPath([DisallowNull] string path)
        {
            if (path is null) Throw.ArgumentNullException(ThrowArg.path);
            return PostSearchPaths.Add(FileX.GetFullPath(path!));
        }

        /// <summary>
        /// One shared instance; changes to it reach every caller that uses Default.
        /// </summary>
        [MaybeNull, AllowNull]
        private static readonly FrameworkLibraryOptions _Default = new FrameworkLibraryOptions();
    }
}

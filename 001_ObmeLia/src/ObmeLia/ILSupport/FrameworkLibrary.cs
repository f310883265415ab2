/*
 * Builds a lookup of loaded modules and assemblies and uses it to point a module's type references
 * at the assemblies that define those types. Options supply the files and directories loaded at
 * construction, the loader settings and the rule for when two assemblies count as the same.
 * Redirect walks every TypeRef token, resolves declaring types first, looks each remaining name up
 * across TypeDefFinders and rewrites its scope to the defining assembly. When Options carries a
 * framework name, the target framework attribute is written before the assembly-level pass, so its
 * attribute type is rescoped too.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;

using dnlib.DotNet;

using ObmeLia.Collections.Generic;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;
using ObmeLia.ILSupport.Extensions;


namespace ObmeLia.ILSupport
{
    public class FrameworkLibrary
    {
        public readonly FrameworkLibraryOptions Options;

        /// <summary>
        /// Holds each loaded module and its assembly as finders. Duplicates are rejected by
        /// assembly identity: name, public key token, version and culture, unless
        /// Options.AssemblyNameComparerFlags says otherwise.
        /// </summary>
        public readonly ObmeLia.Collections.Generic.ConcurrentSet<ITypeDefFinder> TypeDefFinders;

        public FrameworkLibrary() : this(null) { }
        public FrameworkLibrary([MaybeNull, AllowNull] FrameworkLibraryOptions options = null)
        {
            Options = options ?? new FrameworkLibraryOptions();

            (TypeDefFinders = new(new HashSet<ITypeDefFinder>(new ITypeDefFinderEqualityComparer(new AssemblyComparer(Options.AssemblyNameComparerFlags ?? (AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.PublicKeyToken | AssemblyNameComparerFlags.Version | AssemblyNameComparerFlags.Culture)))))).TrimExcess();

            // Explicit files load first, then every top-level file in each pre-search directory,
            // then each post-search directory.
            foreach (var file in Options.Files) AddFile(file);

            foreach(var path in Options.PreSearchPaths) AddDirectoryFiles(path);
            foreach(var path in Options.PostSearchPaths) AddDirectoryFiles(path);
        }

        [SkipLocalsInit]
        public bool AddFile([DisallowNull] string fileName)
        {
            if (fileName is null) Throw.ArgumentNullException(ThrowArg.fileName);
            // The path is made absolute before the check. A missing file, or one the loader
            // rejects, yields false rather than an exception.
            if (FileX.Exists(fileName = FileX.GetFullPath(fileName)))
            { 
                ModuleDefMD md;
                try
                {
                    md = ModuleLoader2.Load(fileName, Options.ModuleCreationOptions);
                }
                catch { return false; }

                if (md is not null)
                {
                    md.EnableTypeDefFindCache = true;
                    // Both the module and its assembly become finders, and the result is true if
                    // either was newly added. The assembly is also cached in the resolver so later
                    // resolution by reference can find it.
                    bool result = TypeDefFinders.Add(md);
                    if (md.Assembly is AssemblyDef asm)
                    {
                        result = TypeDefFinders.Add(asm) || result;
                        Options.AssemblyResolver.AddToCache(asm);
                    }
                    return result;
                }
            }
            return false;
        }

        /// <summary>
        /// Offers every matching file to AddFile. Files that are not modules are skipped without
        /// error, and a missing directory adds nothing.
        /// </summary>
        [SkipLocalsInit]
        public void AddDirectoryFiles(string directory, string searchPattern = "*.*", SearchOption searchOption = SearchOption.TopDirectoryOnly)
        {
            if(directory is null) Throw.ArgumentNullException(ThrowArg.directory);
            if (searchPattern is null) Throw.ArgumentNullException(nameof(searchPattern));

            if (FileX.DirectoryExists(directory = FileX.GetFullPath(directory)))
                foreach (var fileName in Directory.GetFiles(directory, searchPattern, searchOption))
                    AddFile(fileName);
        }
        
        /// <summary>
        /// Does nothing unless both arguments are non-null and Options has a framework name. Only
        /// then is the attribute written and every module of asm rescoped, along with the attribute
        /// type.
        /// </summary>
        [SkipLocalsInit]
        public void Redirect(AssemblyDef asm, ModuleDef? source, bool throwOnError = true)
        {
            if (asm is not null && source is not null &&
                this.Options.TrySetFrameworkName(asm.CustomAttributes, source))
            {
                ResolveTypeRefs(asm, throwOnError);
            }
        }

        [SkipLocalsInit]
        public void Redirect(ModuleDef module, bool throwOnError = true)
        {
            if(module is not null)
            {
                // The module's own references are rescoped even when no framework name is set. The
                // assembly pass follows only after the attribute has been written.
                ResolveTypeRefs(module, throwOnError);

                if (module.Assembly is AssemblyDef asm && this.Options.TrySetFrameworkName(asm.CustomAttributes, module))
                    ResolveTypeRefs(asm, throwOnError);
            }
        }

        [SkipLocalsInit]
        private void ResolveTypeRefs(AssemblyDef asm, bool throwOnError = true)
        {
            if(asm is not null)
            {
                foreach (var module in asm.Modules) ResolveTypeRefs(module, throwOnError);
                // A framework attribute built anew holds a reference no TypeRef token reaches.
                if (FrameworkName.GetTargetFrameworkAttribute(asm.CustomAttributes)?.AttributeType is TypeRef t)
                    ResolveTypeRefs(asm.ManifestModule, t, throwOnError, new(NameComparer.Default));
            }
        }

        [SkipLocalsInit]
        private void ResolveTypeRefs(ModuleDef module, bool throwOnError = true)
        {
            if(module is not null)
            {
                // A TypeRef token has table 0x01 in its high byte and row ids start at 1. The loop
                // therefore tries rows 0x01000001 through 0x01FFFFFF and acts on those that
                // resolve to a TypeRef.
                const int stop = 0x0200_0000;
                int n = 0x0100_0001;

                // There is one tracker per module pass, so a name is handled once even if several
                // tokens or nested scopes lead to it.
                var recursionTracker = new HashSet<TypeRef>(NameComparer.Default);
                do if (module.ResolveToken((uint)n) is TypeRef t)
                        ResolveTypeRefs(module, t, throwOnError, recursionTracker);
                while ((uint)++n != stop);
            }
        }

        [SkipLocalsInit]
        private void ResolveTypeRefs(ModuleDef module, [MaybeNull] TypeRef t, bool throwOnError, HashSet<TypeRef> recursionTracker)
        {
            if (module is null) Throw.ArgumentNullException(ThrowArg.module);

            TypeDef? foundType = null;
            // A null reference, or one whose name was already visited, is skipped. This also ends
            // cycles through declaring types.
            if (t is not null && recursionTracker.Add(t))
            {
                if (t.ResolutionScope is IResolutionScope r)
                {
                    // A nested type keeps its declaring type as scope, so only that outer
                    // reference gets rescoped.
                    if (r is TypeRef t2) ResolveTypeRefs(module, t2, throwOnError, recursionTracker);
                    else if (r is not IAssembly asm || !((ITypeDefFinderEqualityComparer)TypeDefFinders.Comparer).Comparer.Equals(module.Assembly, asm))
                    {
                        // A scope that is itself one of the loaded finders already points into the
                        // library.
                        if (r is ITypeDefFinder tf && TypeDefFinders.Contains(tf)) { }
                        else
                        {
                            var typeName = t.FullName;
                            // The first finder that knows the full name wins. If a name is
                            // duplicated, the result depends on the set's enumeration order.
                            foreach (var finder in TypeDefFinders)
                                if ((foundType = finder.Find(typeName, false)) is not null)
                                    break;

                            // An unfound name throws when throwOnError is set; otherwise the
                            // reference keeps its old scope.
                            if (foundType is not null)
                                t.ResolutionScope = foundType.DefinitionAssembly.ToAssemblyRef2();
                            else if (throwOnError) throw new ResolveException("Could not resolve: '" + t.AssemblyQualifiedName + "'");
                        }
                    }
                }
            }
        }
    }
}

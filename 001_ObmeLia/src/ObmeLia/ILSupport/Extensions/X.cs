using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.MD;
using dnlib.DotNet.Pdb;
using dnlib.PE;
using dnlib.Threading;
using dnlib.Utils;
using ObmeLia;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.Extensions;
using ObmeLia.Threading;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using CallingConvention = dnlib.DotNet.CallingConvention;
using MethodBody = dnlib.DotNet.Emit.MethodBody;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
namespace ObmeLia.ILSupport.Extensions
{
    internal static partial class X
    {
        private static readonly Block16 __I_HexDigits;

        public static ListBuilder<IMDTokenProvider> GetAllTokens(this ITokenResolver tokenResolver, Table table)
        {
            return tokenResolver.GetAllTokens(table, GenericParamContextX.Default);
        }

        [SkipLocalsInit]
        public static ListBuilder<IMDTokenProvider> GetAllTokens(this ITokenResolver tokenResolver, Table table, GenericParamContext gpContext)
        {
            if (tokenResolver is null)
            {
                Throw.ArgumentNullException(nameof(tokenResolver));
            }

            IMDTokenProvider result;
            // The default ListBuilder is the empty result, returned when rid 1 already fails to
            // resolve.
            ListBuilder<IMDTokenProvider> results = default;
            uint rid = 0;
            // Row ids start at 1, and a token is the table number in the top byte combined with
            // the rid. For example, table 0x02 and rid 5 give 0x02000005. The scan stops at the
            // first rid that fails to resolve, so a hole in the table ends the list early.
            while ((result = tokenResolver.ResolveToken(++rid | ((uint)table << 24), gpContext)) is not null)
            {
                results.Add(result);
            }
            return results;
        }


        public static HashSet<T> GetAllTokensAsSet<T>(this ITokenResolver tokenResolver, Table table, IEqualityComparer<T> comparer = null) where T : IMDTokenProvider
        {
            return tokenResolver.GetAllTokensAsSet(table, GenericParamContextX.Default, comparer);
        }

        [SkipLocalsInitAttribute]
        public static HashSet<T> GetAllTokensAsSet<T>(this ITokenResolver tokenResolver, Table table, GenericParamContext gpContext, IEqualityComparer<T> comparer = null) where T : IMDTokenProvider
        {
            if (tokenResolver is null)
            {
                Throw.ArgumentNullException(nameof(tokenResolver));
            }

            // Duplicates, judged by this comparer, are stored only once.
            comparer ??= EqualityComparer<T>.Default;
            IMDTokenProvider result;
            HashSet<T> results = new HashSet<T>(comparer);
            uint rid = 0;
            // The loop also stops at the first token that resolves to something other than T, so a
            // mixed table gives only the leading run.
            while ((result = tokenResolver.ResolveToken(++rid | ((uint)table << 24), gpContext)) is T _result)
            {
                results.Add(_result);
            }
            return results;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static Table GetMDTokenTable([DisallowNull] this IMDTokenProvider provider)
        {
            return provider.MDToken.Table;
        }

#if DNLIB_INTERNALS // needs dnlib members that 4.5.0 keeps internal (IHasLock); nothing calls these
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnterReadLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().EnterReadLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ExitReadLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().ExitReadLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnterWriteLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().EnterWriteLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ExitWriteLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().ExitWriteLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void EnterUpgradeableReadLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().EnterUpgradeableReadLock();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ExitUpgradeableReadLock([DisallowNull] this IHasLock value)
        {
            value.GetLock().ExitUpgradeableReadLock();
        }
#endif



        [SkipLocalsInitAttribute]
        public static HashSet<TypeDef> GetAllTypeDefsAndNestedTypeDefs(this IEnumerable<TypeDef> types, IEqualityComparer<TypeDef> comparer = null)
        {
            // By default types are compared by reference, so the same definition reached twice is
            // added once and a nesting cycle cannot recurse forever.
            var result = new HashSet<TypeDef>(comparer ?? ReferenceEqualityComparer<TypeDef>.Default);
            // A lazy list is walked through its own locked Count and enumerator.
            if (types is LazyList<TypeDef> lazyList)
            {
                GetAllTypeDefsAndNestedTypeDefs(lazyList, result);
            }
            else
            {
                GetAllTypeDefsAndNestedTypeDefs(types, result);
            }
            return result;
        }

        [SkipLocalsInitAttribute]
        private static void GetAllTypeDefsAndNestedTypeDefs(IEnumerable<TypeDef> types, HashSet<TypeDef> result)
        {
            if (types != null)
            {
                int num;
                if (types is ICollection<TypeDef> collection)
                {
                    num = collection.Count;
                }
                else if (types is IReadOnlyCollection<TypeDef> readOnlyCollection)
                {
                    num = readOnlyCollection.Count;
                }
                else
                {
                    // -1 marks an unknown count, so the sequence is still enumerated. Only a known
                    // count of zero is skipped.
                    num = -1;
                }
                if (num != 0)
                {
                    _GetAllTypeDefsAndNestedTypeDefs(types, result);
                }
            }
        }

        [SkipLocalsInitAttribute]
        private static void _GetAllTypeDefsAndNestedTypeDefs(IEnumerable<TypeDef> types, HashSet<TypeDef> result)
        {
            foreach (var type in types)
            {
                // Nested types are visited only when the type was newly added, which avoids
                // walking the same subtree twice.
                if (type is not null && result.Add(type))
                {
                    // This cast requires NestedTypes to be a LazyList. Any other list type makes
                    // it null, and its nested types are silently skipped.
                    GetAllTypeDefsAndNestedTypeDefs((LazyList<TypeDef>)type.NestedTypes, result);
                }
            }
        }

        [SkipLocalsInitAttribute]
        private static void GetAllTypeDefsAndNestedTypeDefs(LazyList<TypeDef> types, HashSet<TypeDef> result)
        {
            if (types != null)
            {
                {
                    if (types.Count != 0)
                    {
                        using (var enumerator = types.GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                var type = enumerator.Current;
                                if (type is not null && result.Add(type))
                                {
                                    GetAllTypeDefsAndNestedTypeDefs((LazyList<TypeDef>)type.NestedTypes, result);
                                }
                            }
                        }
                    }
                }
            }

        }

        



        /// <summary>
        /// Converts an <see cref="IAssembly"/> to an <see cref="AssemblyRef"/> if it hans't one.
        /// </summary>
        /// <param name="asm">An instance of an <see cref="IAssembly"/> to be converted (possibly <see langword="null"/>).</param>
        /// <returns>An instance of an <see cref="AssemblyRef"/> or <see langword="null"/> if <paramref name="asm"/> is null.</returns>
        [SkipLocalsInitAttribute]
        [return: NotNullIfNotNull(nameof(asm))]
        public static AssemblyRef ToAssemblyRef2(this IAssembly asm)
        {
            // An existing AssemblyRef is returned as is, and null gives null. Any other assembly
            // produces a new reference.
            return asm is null || asm is AssemblyRef ? (asm as AssemblyRef) : asm.CreateAssemblyRef();
        }

        /// <summary>
        /// Converts an <see cref="IAssembly"/> to an <see cref="AssemblyRef"/> if it hans't one.
        /// </summary>
        /// <param name="asm">An instance of an <see cref="IAssembly"/> to be converted.</param>
        /// <returns>An instance of an <see cref="AssemblyRef"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static AssemblyRefUser CreateAssemblyRef([DisallowNull] this AssemblyDef asm)
        {
            // The name, version, public key or token, culture and attribute flags are copied into
            // a new reference.
            return new AssemblyRefUser(asm.Name, asm.Version, asm.PublicKeyOrToken, asm.Culture)
            {
                Attributes = asm.Attributes
            };
        }

        /// <summary>
        /// Converts an <see cref="AssemblyNameInfo"/> to an <see cref="AssemblyRef"/> if it hans't one.
        /// </summary>
        /// <param name="asm">An instance of an <see cref="AssemblyNameInfo"/> to be converted.</param>
        /// <returns>An instance of an <see cref="AssemblyRef"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static AssemblyRefUser CreateAssemblyRef([DisallowNull] this AssemblyNameInfo asm)
        {
            return new AssemblyRefUser(asm.Name, asm.Version, asm.PublicKeyOrToken, asm.Culture)
            {
                Attributes = asm.Attributes
            };
        }

        /// <summary>
        /// Converts an <see cref="IAssembly"/> to an <see cref="AssemblyRef"/> if it hans't one.
        /// </summary>
        /// <param name="asm">An instance of an <see cref="IAssembly"/> to be converted.</param>
        /// <returns>An instance of an <see cref="AssemblyRef"/>.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static AssemblyRefUser CreateAssemblyRef([DisallowNull] this IAssembly asm)
        {
            return new AssemblyRefUser(asm.Name, asm.Version, asm.PublicKeyOrToken, asm.Culture)
            {
                Attributes = asm.Attributes
            };
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemoveAllNull<T>(this IList<T> source)
        {
            // Removing from the end keeps the indexes of items not yet visited valid. An empty
            // list does nothing.
            int i = source.Count;
            while (i != 0)
            {
                if (source[--i] is null)
                {
                    source.RemoveAt(i);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static ModuleDef GetModule2(this TypeDef type)
        {
            // The type's own module: null for a nested type.
            return type.DeclaringType is null ? type.Module : null;
        }

#if DNLIB_INTERNALS // the Local.Index setter is internal in dnlib 4.5.0; nothing calls this
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void SetLocalIndex(this Local local, int index)
        {
            local.Index = index;
        }
#endif

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull(nameof(source))]
        public static Resolver GetResolver(this ModuleDef source)
        {
            // This cast throws if the module's resolver is some other IResolver implementation.
            return (Resolver)source.GetResolver2();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull(nameof(source))]
        public static IResolver GetResolver2(this ModuleDef source)
        {
            return source?.Context.Resolver;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull(nameof(source))]
        public static AssemblyResolver GetAssemblyResolver(this ModuleDef source)
        {
            // This cast throws if the assembly resolver is some other IAssemblyResolver
            // implementation.
            return (AssemblyResolver)source.GetAssemblyResolver2();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNullIfNotNull(nameof(source))]
        public static IAssemblyResolver GetAssemblyResolver2(this ModuleDef source)
        {
            return source?.Context.AssemblyResolver;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCompare(this byte a, byte b)
        {
            // Returns -1, 0 or 1 without branching on subtraction, so the result can never
            // overflow.
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static int FastCompare(this sbyte a, sbyte b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCompare(this short a, short b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static int FastCompare(this ushort a, ushort b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCompare(this int a, int b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static int FastCompare(this uint a, uint b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCompare(this long a, long b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static int FastCompare(this ulong a, ulong b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int FastCompare(this nint a, nint b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [CLSCompliant(false)]
        public static int FastCompare(this nuint a, nuint b)
        {
            return (((a > b) ? 1 : 0) - ((a < b) ? 1 : 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsComparableType(this ElementType type)
        {
            return (type >= ElementType.Boolean && type <= ElementType.R8)
                || type == ElementType.Ptr || type == ElementType.ByRef
                || (type >= ElementType.I && type <= ElementType.FnPtr);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsEquatableType(this ElementType type)
        {
            // Only End and Void count here.
            return type == ElementType.End || type == ElementType.Void;
        }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsPrimitive(this ITypeDefOrRef type)
        {
            // The counter starts at zero for every top-level call and limits how deep the helper
            // may recurse.
            int recursion = 0;
            return IsPrimitiveHelper(type, ref recursion);
        }



        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PdbDocument CreatePdbDocument(string fileName, PdbState? pdbState)
        {
            // dnlib's writer finds a method's documents among the module's; an equal one there is reused.
            var document = new PdbDocument(new IlSymbolDocument(fileName));
            return pdbState?.Add(document) ?? document;
        }




        [SkipLocalsInit]
        public static int BlobCompare(this byte[] a, byte[] b)
        {
            // The same reference, including both null, counts as equal. A null array sorts before
            // any non-null array.
            if (a == b)
                return 0;
            if (a is null)
                return -1;
            if (b is null)
                return 1;
            return _BlobCompare(in PinnedArray.Pin(a).Data, Internal2.GetLengthNu(a),
                                in PinnedArray.Pin(b).Data, Internal2.GetLengthNu(b));
        }

        [SkipLocalsInit]
        public static bool BlobEquals(this byte[] a, byte[] b)
        {
            if (a != b)
            {
                nuint len;
                // Arrays of different lengths are unequal without comparing any bytes.
                if ((a is null || b is null
                    || (len = Internal2.GetLengthNu(a)) != Internal2.GetLengthNu(b)))
                {
                    return false;
                }
                // Two distinct empty arrays are equal without reading any data.
                if (len != 0)
                    return BlobEquals(in PinnedArray.Pin(a).Data, in PinnedArray.Pin(b).Data, len);
            }
            return true;
        }




        [SkipLocalsInit]
        public static CorLibTypeSig GetCorLibTypeSig(this CorLibTypes corLibTypes, TypeDef type)
        {
            // Only top-level System types from the core library map to a CorLibTypeSig. Nested
            // types and other assemblies give null.
            if (type.DeclaringType is null && UTF8StringCache.EqualsSystem(type.Namespace))
            {
                var asm = type.DefinitionAssembly;
                if (asm is not null && IsCorLib2(asm))
                {
                    UTF8String name = type.Name;
                    if (!UTF8String.IsNullOrEmpty(name))
                    {
                        return GetCorLibTypeSigHelper(name.String, corLibTypes);
                    }
                }
            }
            return null;
        }


        [SkipLocalsInit]
        public static CorLibTypeSig GetCorLibTypeSig(this CorLibTypes corLibTypes, TypeRef type)
        {
            // A TypeRef whose resolution scope is another TypeRef is nested, so it is excluded.
            if (type is not null && type.ResolutionScope is not TypeRef && UTF8StringCache.EqualsSystem(type.Namespace))
            {
                var asm = type.DefinitionAssembly;
                if (asm is not null && IsCorLib2(asm))
                {
                    UTF8String name = type.Name;
                    if (!UTF8String.IsNullOrEmpty(name))
                    {
                        return GetCorLibTypeSigHelper(name.String, corLibTypes);
                    }
                }
            }
            return null;
        }

        [SkipLocalsInit]
        public static ElementType GetCorLibElementTypeViaTypeName(this TypeRef type)
        {
            if (type.ResolutionScope is not TypeRef && UTF8StringCache.EqualsSystem(type.Namespace))
            {
                var asm = type.DefinitionAssembly;
                if (asm is not null && IsCorLib2(asm))
                {
                    UTF8String name = type.Name;
                    if (!UTF8String.IsNullOrEmpty(name))
                    {
                        return GetCorLibElementTypeViaTypeNameHelper(name.String);
                    }
                }
            }
            // End means "not a core library primitive". Callers test for it.
            return ElementType.End;
        }


        [SkipLocalsInit]
        public static bool IsSubclassOf(this TypeDef type, TypeDef comparand, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            // A type is not its own subclass. A null type or null comparand also gives false.
            if (type == comparand || type is null || comparand is null)
            {
                return false;
            }

            SigComparer sigComparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers, reader.source);


            // The walk starts at the direct base and follows each base type until resolution gives
            // null. When throwOnResolveFailure is false, an unresolved reference simply ends the
            // walk.
            for (var currentType = type.BaseType; currentType is not null;
                currentType = currentType.GetBaseType(ref reader, throwOnResolveFailure))
            {
                if (sigComparer.Equals(currentType, (ITypeDefOrRef)comparand))
                {
                    return true;
                }
            }

            // Once the chain is exhausted, the comparand still matches when it is System.Object. A
            // type with no base type therefore still reports Object as an ancestor.
            return sigComparer.Equals(reader.corLibTypes.Object.TypeDefOrRef, (ITypeDefOrRef)comparand);
        }



        [SkipLocalsInit]
        public static bool IsSubclassOf(this TypeDef type, IType comparand, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            if (type == comparand || type is null || comparand is null)
            {
                return false;
            }

            SigComparer sigComparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers, reader.source);

            for (var currentType = type.BaseType; currentType is not null;
                currentType = currentType.GetBaseType(ref reader, throwOnResolveFailure))
            {
                if (sigComparer.Equals((IType)currentType, comparand))
                {
                    return true;
                }
            }

            return sigComparer.Equals((IType)reader.corLibTypes.Object.TypeDefOrRef, comparand);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ITypeDefOrRef GetBaseType(this TypeDef type, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            return type?.BaseType;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ITypeDefOrRef GetBaseType(this TypeRef type, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            // A TypeRef that cannot be resolved makes Resolve return null, and the TypeDef
            // overload then returns null.
            return type is null ? null : reader.Resolve(type, throwOnResolveFailure).GetBaseType(ref reader, throwOnResolveFailure);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ITypeDefOrRef GetBaseType(this TypeSpec type, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            if (type is not null)
            {
                TypeSig st = type.TypeSig;
                while (st is ModifierSig or PinnedSig) st = st.Next;
                return st.GetBaseType(ref reader, throwOnResolveFailure);
            }
            return null;
        }

        [SkipLocalsInit]
        public static ITypeDefOrRef GetBaseType(this TypeSig type, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            type = type.RemovePinnedAndModifiers2();
            // A generic instance gives the base of its open generic type, so its type arguments
            // are not applied.
            if ((type is TypeDefOrRefSig defOrRefSig
                || (type is GenericInstSig genericInst && (defOrRefSig = (genericInst.GenericType as TypeDefOrRefSig)) is not null)))
            {
                return defOrRefSig.TypeDefOrRef.GetBaseType(ref reader, throwOnResolveFailure);
            }
            return null;
        }

        [SkipLocalsInit]
        public static ITypeDefOrRef GetBaseType(this ITypeDefOrRef tdr, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            if (tdr is TypeDef)
            {
                return ((TypeDef)tdr).BaseType;
            }
            if (tdr is TypeRef)
            {
                tdr = reader.Resolve((TypeRef)tdr, throwOnResolveFailure);
                if (tdr is null)
                {
                    return null;
                }

                return ((TypeDef)tdr).BaseType;
            }
            if (tdr is null)
            {
                return null;
            }

            // Anything here that is not a TypeDef, a TypeRef or null is assumed to be a TypeSpec.
            // Another implementation throws at this cast.
            TypeSig sig = ((TypeSpec)tdr).TypeSig;
            while (sig is ModifierSig or PinnedSig)
                sig = sig.Next;
            if (sig is not null)
            {
                return sig.GetBaseType(ref reader, throwOnResolveFailure);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ITypeDefOrRef GetBaseType(this IType tdr, ref IlReader reader, bool throwOnResolveFailure = false)
        {
            if (tdr is TypeDef typeDef) return typeDef.BaseType;
            if (tdr is TypeRef typeRef) return typeRef.GetBaseType(ref reader, throwOnResolveFailure);
            if (tdr is TypeSpec typeSpec) return typeSpec.GetBaseType(ref reader, throwOnResolveFailure);
            if (tdr is TypeSig typeSig) return typeSig.GetBaseType(ref reader, throwOnResolveFailure);

            return null;
        }


        [SkipLocalsInit]
        public static bool IsSubclassOf(this TypeDef type, TypeDef comparand, ModuleDef source, Resolver resolver = null, AssemblyResolver asmResolver = null, CorLibTypes corLibTypes = null)
        {
            if (type == comparand || type is null || comparand is null)
            {
                return false;
            }

            SigComparer sigComparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers, source);

            for (var currentType = type.BaseType; currentType is not null;
                currentType = currentType.GetBaseType(source, resolver, asmResolver))
            {
                if (sigComparer.Equals(currentType, (ITypeDefOrRef)comparand))
                {
                    return true;
                }
            }

            // Without a corLibTypes argument, the result is false once the chain runs out without a
            // match.
            return corLibTypes is not null && sigComparer.Equals(corLibTypes.Object.TypeDefOrRef, (ITypeDefOrRef)comparand);
        }


        [SkipLocalsInit]
        public static bool IsSubclassOf(this TypeDef type, IType comparand, ModuleDef source, Resolver resolver = null, AssemblyResolver asmResolver = null, CorLibTypes corLibTypes = null)
        {
            if (type == comparand || type is null || comparand is null)
            {
                return false;
            }

            SigComparer sigComparer = new SigComparer(SigComparerOptions.CompareAssemblyPublicKeyToken | SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale | SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers, source);

            for (var currentType = type.BaseType; currentType is not null;
                currentType = currentType.GetBaseType(source, resolver, asmResolver))
            {
                if (sigComparer.Equals((IType)currentType, comparand))
                {
                    return true;
                }
            }

            // Without a corLibTypes argument, the result is false once the chain runs out without a
            // match.
            return corLibTypes is not null && sigComparer.Equals((IType)corLibTypes.Object.TypeDefOrRef, comparand);
        }

        [SkipLocalsInit]
        public static ITypeDefOrRef GetBaseType(this ITypeDefOrRef tdr, ModuleDef source, Resolver resolver = null, AssemblyResolver asmResolver = null)
        {
            TypeSig st = null;
            while (true)
            {
                if (tdr is TypeDef typeDef)
                {
                    return typeDef.BaseType;
                }
                if (tdr is TypeRef typeRef)
                {
                    return IlMerger.Resolve(typeRef, source, resolver, asmResolver)?.BaseType;
                }
                // A TypeSpec is unwrapped only once. If it wraps another TypeSpec, the result is
                // null, which keeps this loop from running forever.
                if (st is not null || tdr is not TypeSpec typeSpec)
                {
                    return null;
                }

                // Modifiers are removed and a generic instance is reduced to its open type before
                // looking up that type's base.
                st = typeSpec.TypeSig.RemovePinnedAndModifiers2();
                if (st is GenericInstSig g)
                {
                    st = g.GenericType;
                }
                if (st is not TypeDefOrRefSig tr)
                {
                    return null;
                }
                tdr = tr.TypeDefOrRef;
            }
        }


        [SkipLocalsInit]
        public static int GetSize(this Instruction instr)
        {
            OpCode code = instr.OpCode;
            int size = code.Size;
            switch (code.OperandType)
            {
            case OperandType.InlineNone:
                return size;
            case OperandType.InlineSwitch:
                if (instr.Operand is not IList<Instruction> operand)
                {
                    // When the operand is not an instruction list, only the 4-byte count is
                    // counted, as for an empty switch.
                    return size + 4;
                }
                else
                {
                    // A switch operand is a 4-byte target count followed by one 4-byte offset per
                    // target, so n targets take (n + 1) * 4 bytes. For example, 3 targets give 16
                    // bytes plus the opcode size.
                    return ((operand.Count + 1) << 2) + size;
                }
            case OperandType.InlineI8:
            case OperandType.InlineR:
                return size + 8;
            case OperandType.ShortInlineR:
            case OperandType.InlineI:
            case OperandType.InlineBrTarget:
            case OperandType.InlineField:
            case OperandType.InlineMethod:
            case OperandType.InlineSig:
            case OperandType.InlineString:
            case OperandType.InlineTok:
            case OperandType.InlineType:
                return size + 4;
            // Long-form local and argument operands are 2-byte indexes.
            case OperandType.InlineVar:
                return size + 2;
            // Short forms carry a single-byte operand: a signed branch offset, a small constant,
            // or a local or argument index.
            case OperandType.ShortInlineBrTarget:
            case OperandType.ShortInlineI:
            case OperandType.ShortInlineVar:
                return size + 1;
            // Any other operand type adds nothing beyond the opcode bytes.
            default:
                return size;
            }
        }


        [SkipLocalsInit]
        public static TypeRef ToTypeRef(this TypeDef type, ModuleDef source)
        {
            IResolutionScope resScope;
            TypeDef declaringType = type.DeclaringType;
            if (declaringType is not null)
            {
                resScope = ToTypeRefHelper(declaringType, source);
            }
            else
            {
                resScope = type.Module;
            }
            // A top-level type is scoped to its defining module. A nested type is scoped to a
            // reference to its declaring type, built recursively up to the outermost type.
            return new TypeRefUser(source, type.Namespace, type.Name, resScope);
        }

        [SkipLocalsInit]
        private static TypeRef ToTypeRefHelper(TypeDef type, ModuleDef source)
        {
            IResolutionScope resScope;
            TypeDef declaringType = type.DeclaringType;
            if (declaringType is not null)
            {
                resScope = ToTypeRefHelper(declaringType, source);
            }
            else
            {
                resScope = type.Module;
            }
            return new TypeRefUser(source, type.Namespace, type.Name, resScope);
        }



        [SkipLocalsInit]
        public static TypeRef ToTypeRef(this ITypeDefOrRef type, ModuleDef source)
        {
            ITypeDefOrRef scopeType = type;
            if (scopeType is TypeSpec typeSpec)
            {
                scopeType = typeSpec.ScopeType;
            }
            // A TypeSpec is reduced to its scope type. An existing TypeRef is returned as is.
            // Anything else that is not a TypeDef gives null.
            if (scopeType is not TypeDef typeDef)
            {
                return scopeType as TypeRef;
            }

            IResolutionScope resScope;
            TypeDef declaringType = typeDef.DeclaringType;
            if (declaringType is not null)
            {
                resScope = ToTypeRefHelper(declaringType, source);
            }
            else
            {
                resScope = typeDef.Module;
            }
            return new TypeRefUser(source, typeDef.Namespace, typeDef.Name, resScope);
        }


        [SkipLocalsInit]
        public static int GetPrimitiveSize(this ElementType et, int ptrSize = -1)
        {
            switch (et)
            {
            case ElementType.Boolean:
            case ElementType.I1:
            case ElementType.U1:
                return 1;
            case ElementType.Char:
            case ElementType.I2:
            case ElementType.U2:
                return 2;
            case ElementType.I4:
            case ElementType.U4:
            case ElementType.R4:
                return 4;
            case ElementType.I8:
            case ElementType.U8:
            case ElementType.R8:
                return 8;
            case ElementType.I:
            case ElementType.U:
            case ElementType.Ptr:
            case ElementType.FnPtr:
                // Native-size types use the given pointer size. The default of -1 means the size
                // is unknown.
                return ptrSize;
            default:
                // -1 marks a type without a fixed primitive size.
                return -1;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValueType(this ElementType et)
        {
            // Counts Void through R8, TypedByRef through R, and ValueType. Void is included in
            // this range.
            return ((et >= ElementType.Void && et <= ElementType.R8) || (et >= ElementType.TypedByRef && et <= ElementType.R) || et == ElementType.ValueType);
        }





        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValueType2(this ElementType et)
        {
            return ((et >= ElementType.Void && et <= ElementType.R8)
                        || (et >= ElementType.TypedByRef && et <= ElementType.R)
                         || et == ElementType.ValueType);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static ITypeDefOrRef ToTypeDefOrRef(this TypeSig type)
        {
            if (type is TypeDefOrRefSig)
                return ((TypeDefOrRefSig)type).TypeDefOrRef;
            var module = type.Module;
            TypeSpecUser specUser = new TypeSpecUser(type);

            // When the type has an owning module, the new TypeSpec is given a row id there.
            // Otherwise it is returned without one.
            return module is not null ? module.UpdateRowId(specUser) : specUser;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static ITypeDefOrRef ToTypeDefOrRef2(this TypeSig type)
        {
            if (type is TypeDefOrRefSig)
                return ((TypeDefOrRefSig)type).TypeDefOrRef;
            var module = type.Module;
            TypeSpecUser specUser = new TypeSpecUser(type);

            return module is not null ? module.UpdateRowId(specUser) : specUser;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static ITypeDefOrRef ToTypeDefOrRef(this TypeSig type, ModuleDef source)
        {
            if (type is TypeDefOrRefSig)
                return ((TypeDefOrRefSig)type).TypeDefOrRef;
            TypeSpecUser specUser = new TypeSpecUser(type);

            // The given module takes precedence over the type's own module. With neither, the
            // TypeSpec has no row id.
            return (source ?? type.Module)?.UpdateRowId(specUser) ?? specUser;
        }

        [SkipLocalsInit]
        public static bool IsValidGenericTypeArgument(this TypeSig type, ModuleDef source, Resolver resolver = null, AssemblyResolver asmResolver = null)
        {
            if (type is null)
            {
                return false;
            }

            // Primitives, strings, object and generic parameters are always accepted. Pointers,
            // byrefs and TypedByRef fall through to the default case and are rejected.
            switch (type.ElementType)
            {
            case ElementType.Boolean:
            case ElementType.Char:
            case ElementType.I1:
            case ElementType.U1:
            case ElementType.I2:
            case ElementType.U2:
            case ElementType.I4:
            case ElementType.U4:
            case ElementType.I8:
            case ElementType.U8:
            case ElementType.R4:
            case ElementType.R8:
            case ElementType.String:
            case ElementType.I:
            case ElementType.U:
            case ElementType.FnPtr:
            case ElementType.Object:
            case ElementType.Var:
            case ElementType.MVar:
            // Pinned is accepted as is, without inspecting the type it wraps.
            case ElementType.Pinned:
                return true;

            case ElementType.Array:
            case ElementType.SZArray:
            case ElementType.CModReqd:
            case ElementType.CModOpt:
                // Arrays and modifiers are valid when the type they wrap is valid.
                return type.Next.IsValidGenericTypeArgument(source, resolver, asmResolver);

            case ElementType.GenericInst:
                IList<TypeSig> genericArgs = ((GenericInstSig)type).GenericArguments;
                // A generic instance is checked through its arguments only, not its generic type.
                if (genericArgs != null && genericArgs.Count != 0)
                {
                    foreach (var arg in genericArgs)
                    {
                        if (!IsValidGenericTypeArgument(arg, source, resolver, asmResolver))
                            return false;
                    }
                }
                return true;

            case ElementType.Class:
            case ElementType.ValueType:
                break;

            default:
                return false;
            }

            // A Class or ValueType element type without a ClassOrValueTypeSig is accepted.
            if (type is not ClassOrValueTypeSig classOrValueTypeSig)
            {
                return true;
            }

            var tdr = classOrValueTypeSig.TypeDefOrRef;
            if (tdr is null)
            {
                return false;
            }

            TypeDef td = tdr as TypeDef;
            if (td is null)
            {
                if (tdr is TypeRef typeRef)
                {
                    // A reference to a core library primitive is decided by name, without
                    // resolving it. TypedByRef is the only one rejected.
                    ElementType corLibElementType = typeRef.GetCorLibElementTypeViaTypeName();
                    if (corLibElementType != ElementType.End)
                    {
                        return corLibElementType != ElementType.TypedByRef;
                    }
                }
                if (tdr is TypeSpec typeSpec)
                {
                    return typeSpec.TypeSig.IsValidGenericTypeArgument(source, resolver, asmResolver);
                }
                // What remains is resolved, and an unresolvable reference is rejected.
                if ((td = IlMerger.Resolve((TypeRef)tdr, source, resolver, asmResolver)) is null)
                {
                    return false;
                }
            }

            // A type marked as byref-like cannot be a generic argument, so such a definition is
            // rejected.
            var cattr = td.CustomAttributes;
            /* Check IsByRefLikeAttribute */
            if ((cattr != null) && cattr.Count != 0)
            foreach (var customAttribute in cattr)
            {
                string typeFullName = customAttribute?.TypeFullName;
                if (typeFullName is not null && EqualsTypeFullName_IsByRefLikeAttribute(typeFullName))
                {
                    return false;
                }
            }
            
            return true;
        }


        [SkipLocalsInit]
        public static bool IsValueType(this TypeSig type)
        {
            ElementType et;
            TypeSig t = type;
            while (t is ModifierSig or PinnedSig) t = t.Next;

            // A generic instance is judged by its open generic type. A missing signature gives
            // false.
            if (t == null || ((et = t.ElementType) == ElementType.GenericInst
            && (t = ((GenericInstSig)t).GenericType) == null)) return false;

            et = t.ElementType;
            return ((et >= ElementType.Void && et <= ElementType.R8) ||
                    (et >= ElementType.TypedByRef && et <= ElementType.R) || et == ElementType.ValueType);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static TypeSig RemovePinnedAndModifiers2(this TypeSig type)
        {
            while (type is ModifierSig or PinnedSig) type = type.Next;
            return type;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemovePinnedAndModifiers2(ref TypeSig source)
        {
            while (source is ModifierSig or PinnedSig) source = source.Next;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static TypeSig RemoveModifiers2(this TypeSig type)
        {
            while (type is ModifierSig) type = type.Next;
            return type;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemoveModifiers2(ref TypeSig source)
        {
            while (source is ModifierSig) source = source.Next;
        }

        [SkipLocalsInit]
        public static TypeRef ToScopeTypeRef(this ITypeDefOrRef type, ModuleDef owner)
        {
            var scopeType = type;
            if (scopeType is TypeSpec) scopeType = ((TypeSpec)scopeType).ScopeType;
            if (scopeType is TypeRef typeRef) return typeRef;

            // A scope type that is neither a TypeRef nor a TypeDef makes this cast throw.
            TypeDef declaringType = ((TypeDef)scopeType).DeclaringType;
            IResolutionScope resScope = declaringType is not null ? ToScopeTypeRef(declaringType, owner)
                            : (IResolutionScope)((TypeDef)scopeType).Module;


            return new TypeRefUser(owner, ((TypeDef)scopeType).Namespace, ((TypeDef)scopeType).Name, resScope);
        }


        [SkipLocalsInit]
        public static GenericParam FindGenericParam(this LazyList<GenericParam> genParams, ushort number)
        {
            int i = 0, c;
            GenericParam gp;
            {
                // The scan is linear and returns the first parameter with this number.
                for (c = genParams.Count; i != c; ++i)
                {
                    gp = genParams[i];
                    if (gp is not null)
                    {
                        if (gp.Number == number)
                        {
                            return gp;
                        }
                    }
                }
            }
            return null;
        }


        [SkipLocalsInit]
        public static GenericParam FindGenericParam(this IList<GenericParam> genParams, ushort number)
        {
            // Lazy lists are searched under their lock. Other lists are read without any locking.
            if (genParams is LazyList<GenericParam>)
            {
                return (genParams as LazyList<GenericParam>).FindGenericParam(number);
            }

            int i = 0, c = genParams.Count;
            GenericParam gp;
            while (i != c)
            {
                gp = genParams[i++];

                if (gp is not null)
                {
                    if (gp.Number == number)
                    {
                        return gp;
                    }
                }

            }
            return null;
        }


        [SkipLocalsInit]
        public static bool IsDefined(this CustomAttributeCollection collection, string fullName)
        {
            // Reports whether any attribute's type matches the full name. Null entries are
            // skipped.
            var found = false;

            {
                var t = collection.Count;
                int i = 0;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(fullName))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }


        public static bool IsDefined(this CustomAttributeCollection collection, string @namespace, string name)
        {
            var found = false;

            {
                var t = collection.Count;
                int i = 0;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }


        public static bool IsDefined(this CustomAttributeCollection collection, UTF8String @namespace, UTF8String name)
        {
            var found = false;

            {
                var t = collection.Count;
                int i = 0;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        found = true;
                        break;
                    }
                }
            }
            return found;
        }




        [SkipLocalsInit]
        public static bool RemoveAll(this CustomAttributeCollection collection, string @namespace, string name)
        {
            CustomAttribute s;
            var removed = false;
            // Removing from the end keeps the remaining indexes valid.
            {
                var t = collection.Count;
                // Every match is removed, not just the first. The result is true if anything was
                // removed.
                while (t != 0)
                {
                    s = collection[--t];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        collection.RemoveAt(t);
                        removed = true;
                    }
                }
            }
            return removed;
        }

        [SkipLocalsInit]
        public static bool RemoveAll(this CustomAttributeCollection collection, string namespace0, string name0, string namespace1, string name1)
        {
            var removed = false;

            {
                var t = collection.Count;
                CustomAttribute s;
                while (t != 0)
                {
                    s = collection[--t];
                    if (s is not null)
                    {
                        if (s.TypeNameEquals(namespace0, name0) || s.TypeNameEquals(namespace1, name1))
                        {
                            collection.RemoveAt(t);
                            removed = true;
                        }
                    }
                }
            }
            return removed;
        }


        public static CustomAttribute Find(this CustomAttributeCollection collection, string fullName)
        {
            CustomAttribute match = null;

            {
                int i = 0;
                var t = collection.Count;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(fullName))
                    {
                        match = s;
                        break;
                    }
                }
            }
            return match;
        }

        public static int IndexOf(this CustomAttributeCollection collection, string @namespace, string name, out CustomAttribute result)
        {
            int index = -1;
            CustomAttribute value = null;

            {
                int i = 0;
                var t = collection.Count;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        value = s;
                        // i has already moved past the match, so the match's index is i - 1. -1
                        // means no match.
                        index = i - 1;
                        break;
                    }
                }
            }
            result = value;
            return index;
        }


        public static CustomAttribute Find(this CustomAttributeCollection collection, string @namespace, string name)
        {
            CustomAttribute match = null;

            {
                int i = 0;
                var t = collection.Count;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        match = s;
                        break;
                    }
                }
            }
            return match;
        }



        public static CustomAttribute Find(this CustomAttributeCollection collection, UTF8String @namespace, UTF8String name)
        {
            CustomAttribute match = null;

            {
                int i = 0;
                var t = collection.Count;
                CustomAttribute s;

                while (i != t)
                {
                    s = collection[i++];
                    if (s is not null && s.TypeNameEquals(@namespace, name))
                    {
                        match = s;
                        break;
                    }
                }
            }
            return match;
        }




        public static bool TypeNameEquals(this CustomAttribute ca, string typeFullName)
        {
            string myNamespace;
            UTF8String myName;
            int myNamespaceLen, myNameLen;
            int typeFullNameLen;

            // A MemberRef constructor is judged by its declaring class, and a MethodDef
            // constructor by its declaring type.
            object member = ca.Constructor;
            if (member is MemberRef mr)
            {
                member = mr.Class;
            }
            switch (member)
            {
            case TypeSpec ts:
                string fullName = FullNameFactory.FullName(ts, false, null, null);
                if (typeFullName is not null && typeFullName.Length != 0)
                {
                    return StringX.Equals2(fullName, typeFullName);
                }
                // An empty or null search name matches only a TypeSpec whose full name is also
                // empty.
                return fullName is null || fullName.Length == 0;
            case ITypeDefOrRef tref:
                myNamespace = tref.Namespace ?? string.Empty;
                myName = tref.Name;
                break;
            case ModuleRef mref:
                if (typeFullName is null)
                {
                    return false;
                }
                typeFullNameLen = typeFullName.Length;
                string moduleName = NameComparer.ToComparableValue(mref.Name);
                // This form expects a name 17 characters longer than the module name, with a fixed
                // 8-character prefix before the module name. Anything else is rejected before any
                // characters are compared.
                if (typeFullNameLen != moduleName.Length + 17 || !Equals_OpenBracemoduleStringSemicolon(typeFullName) || !Equals_CloseBraceLTModuleStringGT(typeFullName, typeFullNameLen - 9))
                {
                    return false;
                }
                return StringX.Equals(moduleName.Length, typeFullName, 8, moduleName);
            case MethodDef mdef:
                TypeDef declaringType = mdef.DeclaringType;
                if (declaringType is null)
                {
                    return false;
                }
                myNamespace = NameComparer.ToComparableValue(declaringType.Namespace);
                myName = declaringType.Name;
                break;
            default:
                return false;
            }

            // An empty or null search name matches only when both the name and the namespace are
            // empty.
            if (typeFullName is null || (typeFullNameLen = typeFullName.Length) == 0)
            {
                if (!UTF8String.IsNullOrEmpty(myName))
                    return false;
                if (myNamespace is null)
                    return true;
                return (myNamespace.Length == 0);
            }
            string myNameValue = NameComparer.ToComparableValue(myName);
            myNameLen = myNameValue.Length;
            myNamespaceLen = myNamespace.Length;
            // A match must be "namespace.name": the length is namespace + name + 1, and there is a
            // dot at the namespace length. For example, "System" and "Obsolete" give 6 + 8 + 1 =
            // 15 characters, with the dot at index 6.
            if ((myNamespaceLen | myNameLen) != 0
                && myNamespaceLen + myNameLen + 1 == typeFullNameLen
                && ObmeLia.Memory.Unsafe.Get(typeFullName, myNamespaceLen) == '.'
                && StringX.Equals(myNamespaceLen, typeFullName, myNamespace))
            {
                return StringX.Equals(myNameLen, typeFullName, myNamespaceLen + 1, myNameValue);
            }
            return false;
        }




        public static bool TypeNameEquals(this CustomAttribute ca, string @namespace, string name)
        {
            // Null arguments are treated as empty strings.
            @namespace ??= string.Empty;
            name ??= string.Empty;

            string myNamespace;
            UTF8String myName;
            int myNamespaceLen,
                myNameLen, typeFullNameLen;

            object member = ca.Constructor;
            if (member is MemberRef mr)
            {
                member = mr.Class;
            }
            switch (member)
            {
            case TypeSpec ts:
                var fnm = FullNameFactory.FullName(ts, false, null, null);
                typeFullNameLen = fnm.Length;
                myNamespaceLen = @namespace.Length;
                myNameLen = name.Length;
                // The TypeSpec's full name must split into the namespace, a dot, and the name.
                if (myNameLen + myNamespaceLen + 1 != typeFullNameLen
                    || ObmeLia.Memory.Unsafe.Get(fnm, myNamespaceLen) != '.'
                    || !StringX.Equals(myNamespaceLen, @namespace, fnm))
                {
                    return false;
                }
                return StringX.Equals(myNameLen, name, fnm, myNamespaceLen + 1);
            case ITypeDefOrRef tref:
                myNamespace = tref.Namespace ?? string.Empty;
                myName = tref.Name;
                break;
            case ModuleRef mref:
                myNamespaceLen = @namespace.Length;
                if (((myNameLen = name.Length) | myNamespaceLen) == 0)
                {
                    return false;
                }
                string moduleName = NameComparer.ToComparableValue(mref.Name);
                // The namespace and name together must be 16 characters longer than the module
                // name, which allows for the fixed prefix and suffix.
                if ((typeFullNameLen = moduleName.Length) != myNamespaceLen + myNameLen - 16)
                {
                    return false;
                }
                // Removes the 8-character prefix, so the length is now measured within the module
                // name.
                myNamespaceLen -= 8;
                if ((uint)myNamespaceLen > (uint)typeFullNameLen
                    || ObmeLia.Memory.Unsafe.Get(moduleName, myNamespaceLen) != '.'
                    || !Equals_OpenBracemoduleStringSemicolon(@namespace)
                    || !StringX.Equals(myNamespaceLen, @namespace, 8, moduleName)
                    || !Equals_CloseBraceLTModuleStringGT(name, myNameLen -= 9))
                {
                    return false;
                }
                return StringX.Equals(myNameLen, name, moduleName, myNamespaceLen + 1);
            case MethodDef mdef:
                TypeDef declaringType = mdef.DeclaringType;
                if (declaringType is null)
                {
                    return false;
                }
                myNamespace = NameComparer.ToComparableValue(declaringType.Namespace);
                myName = declaringType.Name;
                break;
            default:
                return false;
            }

            if (!StringX.Equals(myNamespace, @namespace))
            {
                return false;
            }
            return string.Equals(NameComparer.ToComparableValue(myName), name);
        }










        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNull(this UTF8String value)
        {
            return UTF8String.IsNull(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsNullOrEmpty(this UTF8String value)
        {
            return UTF8String.IsNullOrEmpty(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToSystemString(this UTF8String value)
        {
            return UTF8String.ToSystemString(value);

        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string ToSystemStringOrEmpty(this UTF8String value)
        {
            return UTF8String.ToSystemStringOrEmpty(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCode(this UTF8String s)
        {
            return UTF8String.GetHashCode(s);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(this UTF8String a, UTF8String b)
        {
            // Compares the raw bytes. A null string or null data sorts first.
            return BlobCompare(a?.Data, b?.Data);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CaseInsensitiveCompare(this UTF8String a, UTF8String b)
        {
            return UTF8String.CaseInsensitiveCompareTo(a, b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CaseInsensitiveEquals(this UTF8String a, UTF8String b)
        {
            return UTF8String.CaseInsensitiveEquals(a, b);
        }





        /// <summary>
        /// Checks whether the <see cref="Type"/> uses the specified full name and
        /// returns <see langword="true"/> if it does or <see langword="false"/> if it doesn't.
        /// </summary>
        /// <param name="ca">An instance of <see cref="CustomAttribute"/>.</param>
        /// <param name="namespace">Namespace.</param>
        /// <param name="name">Name.</param>
        /// <returns>
        /// <see langword="true"/> if <see cref="Type"/> equals <see cref="Type"/> or returns <see langword="false"/> if it doesn't.
        /// </returns>
        [SkipLocalsInit]
        public static bool TypeNameEquals(this CustomAttribute ca, UTF8String @namespace, UTF8String name)
        {
            string myNamespace;
            UTF8String myName;
            string namespaceValue, nameValue;
            int myNamespaceLen, myNameLen, typeFullNameLen;

            object member = ca.Constructor;
            if (member is MemberRef mr)
            {
                member = mr.Class;
            }
            switch (member)
            {
            case TypeSpec ts:
                var fnm = FullNameFactory.FullName(ts, false, null, null);
                typeFullNameLen = fnm.Length;
                namespaceValue = NameComparer.ToComparableValue(@namespace);
                myNamespaceLen = namespaceValue.Length;
                nameValue = NameComparer.ToComparableValue(name);
                myNameLen = nameValue.Length;
                if (myNameLen + myNamespaceLen + 1 != typeFullNameLen
                    || ObmeLia.Memory.Unsafe.Get(fnm, myNamespaceLen) != '.'
                    || !StringX.Equals(myNamespaceLen, namespaceValue, fnm))
                {
                    return false;
                }
                return StringX.Equals(myNameLen, nameValue, fnm, myNamespaceLen + 1);
            case ITypeDefOrRef tref:
                myNamespace = tref.Namespace ?? string.Empty;
                myName = tref.Name;
                break;
            case ModuleRef mref:
                namespaceValue = NameComparer.ToComparableValue(@namespace);
                myNamespaceLen = namespaceValue.Length;
                nameValue = NameComparer.ToComparableValue(name);
                myNameLen = nameValue.Length;
                if ((myNameLen | myNamespaceLen) == 0)
                {
                    return false;
                }
                string moduleName = NameComparer.ToComparableValue(mref.Name);
                typeFullNameLen = moduleName.Length;
                if (typeFullNameLen != myNamespaceLen + myNameLen - 16)
                {
                    return false;
                }
                myNamespaceLen -= 8;
                if ((uint)myNamespaceLen > (uint)typeFullNameLen
                    || ObmeLia.Memory.Unsafe.Get(moduleName, myNamespaceLen) != '.'
                    || !Equals_OpenBracemoduleStringSemicolon(namespaceValue)
                    || !StringX.Equals(myNamespaceLen, namespaceValue, 8, moduleName))
                {
                    return false;
                }
                myNameLen -= 9;
                if (!Equals_CloseBraceLTModuleStringGT(nameValue, myNameLen))
                {
                    return false;
                }
                return StringX.Equals(myNameLen, nameValue, moduleName, myNamespaceLen + 1);
            case MethodDef mdef:
                TypeDef declaringType = mdef.DeclaringType;
                if (declaringType is null)
                {
                    return false;
                }
                myNamespace = NameComparer.ToComparableValue(declaringType.Namespace);
                myName = declaringType.Name;
                break;
            default:
                return false;
            }

            // The namespace is compared by comparable value. The name is compared as UTF8String
            // values.
            if (!NameComparerX.Equals(NameComparer.ToComparableValue(@namespace), myNamespace))
            {
                return false;
            }

            return NameComparerX.Equals(myName, name);
        }




        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static int GetNumberOfGenericParameters(this MethodSpec method)
        {
            var genericMethodSpec = method.GenericInstMethodSig;

            if (genericMethodSpec != null)
            {
                // A MethodSpec without an instantiation signature reports 0.
                return genericMethodSpec.GenericArguments.Count;
            }

            return 0;
        }




        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static int CalculateStackUsage(this Instruction instr, bool methodHasReturnValue, int currentStackCount)
        {
            // Call-type instructions take their stack effect from the operand's signature. All
            // other instructions use the opcode's fixed push and pop behaviour.
            var fc = instr.OpCode.FlowControl;

            int pushes, pops;
            // PopAll makes the pops value -1, so this sum increases by one instead of reaching
            // zero. Callers that may see throw, leave or endfinally need to check pops separately.
            pushes = fc == FlowControl.Call
                ? CalculateStackUsageCall(instr, instr.OpCode.Code, out pops)
                : (int)CalculateStackUsageNonCall(instr.OpCode, methodHasReturnValue, out pops);
            // The result is the stack depth after the instruction. For example, depth 2 followed
            // by a call with two parameters and a non-void return gives 2 + 1 - 2 = 1.
            return currentStackCount + pushes - pops;
        }


        /// <summary>
        /// Returns the number of pushes, with the pops given through the out parameter, so that the
        /// caller can handle the PopAll value of -1 itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [SkipLocalsInit]
        public static int CalculateStackUsage(this Instruction instr, bool methodHasReturnValue, out int pops)
        {
            var code = instr.OpCode;
            return (code.FlowControl == FlowControl.Call)
                ? CalculateStackUsageCall(instr, code.Code, out pops)
                : (int)CalculateStackUsageNonCall(code, methodHasReturnValue, out pops);
        }






        [SkipLocalsInit]
        private static int CalculateStackUsageCall(Instruction instr, Code code, out int pops)
        {
            CallingConvention cc;
            int pushes = 0,
                _pops = 0;

            // jmp leaves the stack unchanged here: it pushes and pops nothing.
            if (code != Code.Jmp)
            {
                object o = instr.Operand;
                TypeSig retSig;
                IList<TypeSig> sig;

                /* Determine how many values this instruction consumes/pushes  */
                o = o is IMethod ? ((IMethod)o).MethodSig : o as MethodSig;
                if (o != null)
                {
                    cc = ((MethodBaseSig)o).CallingConvention;
                    retSig = ((MethodBaseSig)o).RetType;

                    while (retSig is ModifierSig or PinnedSig) retSig = retSig.Next;

                    // A null return type is counted as a push. A constructor call through newobj
                    // pushes the new object even though its signature returns void.
                    if (retSig is null
                        || retSig.ElementType != ElementType.Void
                        || (code == Code.Newobj && (cc & CallingConvention.HasThis) != 0))
                    {
                        pushes++;
                    }
                    // Arguments after a vararg sentinel are popped as well as the declared
                    // parameters.
                    _pops += ((MethodBaseSig)o).Params.Count;
                    if ((sig = ((MethodBaseSig)o).ParamsAfterSentinel) != null) _pops += sig.Count;
                    // The instance pointer is an extra pop only when the signature has an implicit
                    // this. With explicit this, the pointer is already one of the parameters. For
                    // newobj the object is created rather than popped.
                    if (code != Code.Newobj && (cc & (CallingConvention.HasThis | CallingConvention.ExplicitThis)) == CallingConvention.HasThis)
                        _pops++;
                    // For calli, the function pointer on top of the stack is one more pop.
                    if (code == Code.Calli) _pops++;
                }
            }

            pops = _pops;
            return pushes;
        }


        [SkipLocalsInit]
        private static byte CalculateStackUsageNonCall(OpCode opCode, bool hasReturnValue, out int pops)
        {
            byte pushes;
            sbyte _pops = 0;
            switch (opCode.StackBehaviourPush)
            {
            case StackBehaviour.Push1:
            case StackBehaviour.Pushi:
            case StackBehaviour.Pushi8:
            case StackBehaviour.Pushr4:
            case StackBehaviour.Pushr8:
            case StackBehaviour.Pushref:
                pushes = 1;
                break;

            case StackBehaviour.Push1_push1:
                pushes = 2;
                break;

            default:
                pushes = 0;
                break;
            }

            switch (opCode.StackBehaviourPop)
            {
            case StackBehaviour.Pop1_pop1:
            case StackBehaviour.Popi_pop1:
            case StackBehaviour.Popi_popi:
            case StackBehaviour.Popi_popi8:
            case StackBehaviour.Popi_popr4:
            case StackBehaviour.Popi_popr8:
            case StackBehaviour.Popref_pop1:
            case StackBehaviour.Popref_popi:
                _pops = 2;
                break;

            case StackBehaviour.Popi_popi_popi:
            case StackBehaviour.Popref_popi_popi:
            case StackBehaviour.Popref_popi_popi8:
            case StackBehaviour.Popref_popi_popr4:
            case StackBehaviour.Popref_popi_popr8:
            case StackBehaviour.Popref_popi_popref:
            case StackBehaviour.Popref_popi_pop1:
                _pops = 3;
                break;

            // PopAll is reported as -1 pops. The caller must treat a negative count as "clear the
            // stack", not apply it as arithmetic. Otherwise it would look as if one value were
            // pushed.
            case StackBehaviour.PopAll:
                _pops = -1;
                break;

            case StackBehaviour.Pop1:
            case StackBehaviour.Popi:
            case StackBehaviour.Popref:
                _pops = 1;
                break;

            // Varpop is only reached for non-call opcodes, and in practice that means ret. It pops
            // the return value when the method has one.
            case StackBehaviour.Varpop:
                if (hasReturnValue)
                    _pops = 1;
                else
                    _pops = 0;
                break;
            default:
                _pops = 0;
                break;
            }
            pops = _pops;
            return pushes;
        }





        [SkipLocalsInit]
        public static void FreeMethodBody2(this MethodDef source)
        {
            if (source is not null)
            {
                var body = source.MethodBody;
                // The RVA of a native body is cleared first so that it no longer refers to the old
                // native code. The body is then freed and the slot set to null.
                if (body is NativeMethodBody)
                    ((NativeMethodBody)body).RVA = 0;
                source.FreeMethodBody();
                source.MethodBody = null;
            }
        }

        [SkipLocalsInit]
        public static void SetMethodBody2(this MethodDef source, MethodBody newBody = null, bool optimizeBranchesMacrosAndUpdateInstructionOffsets = true)
        {
            if (source is not null)
            {
                var body = source.MethodBody;
                // The old body is released in the same way as in FreeMethodBody2 before the new
                // one is installed. A null newBody leaves the method without a body.
                if (body is NativeMethodBody)
                    ((NativeMethodBody)body).RVA = 0;
                source.FreeMethodBody();
                source.MethodBody = newBody;

                // Branches are optimized before macros, and offsets are updated last, so that the
                // offsets match the final instruction sizes.
                if (optimizeBranchesMacrosAndUpdateInstructionOffsets && newBody is CilBody)
                {
                    ((CilBody)newBody).OptimizeBranches();
                    ((CilBody)newBody).OptimizeMacros();
                    ((CilBody)newBody).UpdateInstructionOffsets();
                }
            }
        }



        [SkipLocalsInit]
        [return:NotNullIfNotNull("list")]
        public static IList<Instruction> CloneItems(this IList<Instruction> list,
            MethodDef source = null, CilBody sourceBody = null)
        {
            // Each element is replaced in place by a copy. Operands are shared, so branch targets
            // still point to the original instructions. The source and sourceBody arguments are
            // not read.
            if (list != null)
                for (int i = 0, l = list.Count; i != l; i++)
                {
                    Instruction instruction;
                    instruction = list[i];

                    if (instruction != null)
                        list[i] = instruction.Clone();
                }
            return list;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        [SkipLocalsInit]
        [return:NotNullIfNotNull("value")]
        public static Instruction Clone(this Instruction value)
        {
            if (value is null)
                return null;
            // Only the opcode, operand and sequence point are copied. The offset is not copied.
            return new Instruction()
            {
                OpCode = value.OpCode,
                Operand = value.Operand,
                SequencePoint = value.SequencePoint
            };
        }
    }
}
#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member

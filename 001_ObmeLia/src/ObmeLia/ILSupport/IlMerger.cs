using dnlib.DotNet;
using ObmeLia.Collections.Generic;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport.Extensions;
using System.Collections.Concurrent;

namespace ObmeLia.ILSupport
{
    /// <summary>
    ///     Holds the target <see cref="ModuleDef"/> and the state shared by the <see cref="IlReader"/>s that
    ///     merge IL files into it: resolvers, core library references, data blocks and the entries still
    ///     waiting for their declaration.
    /// </summary>
    public partial class IlMerger
    {
        internal readonly ModuleDef source;
        internal readonly AssemblyResolver asmResolver;
        internal readonly Resolver resolver;
        internal readonly AssemblyRefFinder asmRefFinder;
        internal readonly AssemblyRef corLibRef;
        internal readonly CorLibTypes corLibTypes;
        internal readonly CorLibCache corLibCache;
        internal readonly ConcurrentDictionary<string, AssemblyRef> asmRefCache = new();
        internal readonly ObmeLia.ConcurrentListBuilder<RvaData> rvaDatas = new();
        internal readonly ConcurrentDictionary<string, RvaData> rvaDataDic = new(System.StringComparer.Ordinal);
        internal DebugType debugType;
        internal bool overwrite;
        internal Logger logger = Logger.Default;
        internal readonly ConcurrentSet<PendingTypeDef> pendingTypeDefs = new(PendingTypeDefEqualityComparer.Default);
        internal readonly ConcurrentSet<PendingFieldDef> pendingFieldDefs = new(PendingFieldDefEqualityComparer.Default);
        internal readonly ConcurrentSet<PendingMethodDef> pendingMethodDefs = new(PendingMethodDefEqualityComparer.Default);

        /// <summary>
        ///     Initializes a new instance of the <see cref="IlMerger"/> class. The module's own resolvers are
        ///     used when they are dnlib's; otherwise new ones are made over its context.
        /// </summary>
        /// <param name="source">The module the IL is merged into.</param>
        public IlMerger(ModuleDef source)
        {
            this.source = source;
            asmResolver = source.GetAssemblyResolver2() as AssemblyResolver ?? new AssemblyResolver(source.Context);
            resolver = source.GetResolver2() as Resolver ?? new Resolver(asmResolver);
            corLibTypes = source.CorLibTypes as CorLibTypes ?? new CorLibTypes(source);
            corLibRef = (AssemblyRef)source.UpdateRowId(corLibTypes.AssemblyRef);
            corLibCache = new CorLibCache(corLibTypes);
            asmRefFinder = new AssemblyRefFinder(this);
        }

        /// <summary>
        ///     Resolves <paramref name="type"/> through <paramref name="resolver"/>, through a resolver over
        ///     <paramref name="asmResolver"/> when only that is given, and through the module's own resolver
        ///     when neither is.
        /// </summary>
        public static TypeDef? Resolve(TypeRef type, ModuleDef source, Resolver? resolver, AssemblyResolver? asmResolver)
        {
            if (type is null)
                return null;

            if (resolver is null && asmResolver is not null)
                resolver = new Resolver(asmResolver);

            return resolver is not null ? resolver.Resolve(type, source) : type.Resolve(source);
        }
    }
}

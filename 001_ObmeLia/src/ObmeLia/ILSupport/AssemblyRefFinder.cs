using dnlib.DotNet;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Gives a reflection type name written without an assembly its scope: the target assembly
    /// when the target module declares the type, else the core library when it does, else none.
    /// </summary>
    internal sealed class AssemblyRefFinder : IAssemblyRefFinder
    {
        readonly IlMerger merger;

        public AssemblyRefFinder(IlMerger merger) => this.merger = merger;

        public AssemblyRef? FindAssemblyRef(TypeRef nonNestedTypeRef)
        {
            var source = merger.source;
            var asm = source.Assembly;
            if (asm is not null && source.Find(nonNestedTypeRef) is not null)
                return (AssemblyRef)source.UpdateRowId(asm.ToAssemblyRef());

            var corLibRef = merger.corLibRef;
            return merger.asmResolver.Resolve(corLibRef, source)?.Find(nonNestedTypeRef) is not null ? corLibRef : null;
        }
    }
}

using dnlib.DotNet;
using System.Threading;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Core library references made once per merge: System.ValueType and System.Enum, the bases
    /// of '.class value' and '.class enum', and the constructor of IsUnmanagedAttribute.
    /// </summary>
    internal sealed class CorLibCache
    {
        public readonly TypeRef ValueTypeRef;
        public readonly TypeRef EnumRef;
        ICustomAttributeType? isUnmanagedAttributeCtor;

        public CorLibCache(CorLibTypes corLibTypes)
        {
            ValueTypeRef = corLibTypes.GetTypeRef("System", "ValueType");
            EnumRef = corLibTypes.GetTypeRef("System", "Enum");
        }

        /// <summary>
        /// The target module's own IsUnmanagedAttribute wins, as compilers embed one when the core
        /// library has none; otherwise the core library's is referenced. With throwOnError, a core
        /// library without the type is an error.
        /// </summary>
        public ICustomAttributeType GetIsUnmanagedAttributeCtor(ref IlReader reader, bool throwOnError)
        {
            var ctor = isUnmanagedAttributeCtor;
            if (ctor is not null)
                return ctor;

            var source = reader.source;
            if ((ctor = source.Find("System.Runtime.CompilerServices.IsUnmanagedAttribute", false)?.FindDefaultConstructor()) is null)
            {
                var type = reader.corLibTypes.GetTypeRef("System.Runtime.CompilerServices", "IsUnmanagedAttribute");
                reader.Resolve(type, throwOnError);
                ctor = (ICustomAttributeType)source.UpdateRowId(new MemberRefUser(source, ".ctor", MethodSig.CreateInstance(reader.corLibTypes.Void), type));
            }

            return Interlocked.CompareExchange(ref isUnmanagedAttributeCtor, ctor, null) ?? ctor;
        }
    }
}

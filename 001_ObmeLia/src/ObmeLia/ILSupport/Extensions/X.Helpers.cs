using dnlib.DotNet;
using dnlib.DotNet.Pdb;
using dnlib.DotNet.Pdb.Symbols;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace ObmeLia.ILSupport.Extensions
{
    internal static partial class X
    {
        /// <summary>
        /// CorSym_LanguageType_ILAssembly, the PDB language of IL assembly source.
        /// </summary>
        private static readonly Guid CorSym_LanguageType_ILAssembly = new Guid("AF046CD3-D0E1-11D2-977C-00A0C9B4D50C");

        /// <summary>
        /// An IL source file as a symbol document. dnlib's writer reads every document's
        /// CustomDebugInfos, which only PdbDocument's SymbolDocument constructor fills.
        /// </summary>
        private sealed class IlSymbolDocument(string url) : SymbolDocument
        {
            public override string URL => url;
            public override Guid Language => CorSym_LanguageType_ILAssembly;
            public override Guid LanguageVendor => PdbDocumentConstants.LanguageVendorMicrosoft;
            public override Guid DocumentType => PdbDocumentConstants.DocumentTypeText;
            public override Guid CheckSumAlgorithmId => PdbDocumentConstants.HashSHA1;
            public override byte[] CheckSum => null;
            public override PdbCustomDebugInfo[] CustomDebugInfos => [];
            public override MDToken? MDToken => null;
        }

        /// <summary>
        /// True when the assembly is the core library. A definition asks its first module; any
        /// other assembly is judged by its name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCorLib2(this IAssembly asm) => asm.IsCorLib();

        /// <summary>
        /// True when module, the given module of asm, is the core library module; a module that
        /// does not know it leaves the decision to asm's name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsCorLib2(this AssemblyDef asm, ModuleDef module) => module?.IsCoreLibraryModule ?? asm.IsCorLib();

        /// <summary>
        /// A TypeSpec is judged by the type its signature names; the depth limit ends a cycle of
        /// specs.
        /// </summary>
        private static bool IsPrimitiveHelper(ITypeDefOrRef type, ref int recursion)
        {
            if (type is TypeSpec spec)
            {
                if (++recursion > 100 || spec.TypeSig.RemovePinnedAndModifiers2() is not TypeDefOrRefSig sig)
                    return false;
                return IsPrimitiveHelper(sig.TypeDefOrRef, ref recursion);
            }
            return type is not null && type.IsPrimitive;
        }

        /// <summary>
        /// Orders two byte ranges by their first differing byte, then by length.
        /// </summary>
        private static int _BlobCompare(in byte a, nuint lengthA, in byte b, nuint lengthB)
            => MemoryMarshal.CreateReadOnlySpan(in a, (int)lengthA).SequenceCompareTo(MemoryMarshal.CreateReadOnlySpan(in b, (int)lengthB));

        private static bool BlobEquals(in byte a, in byte b, nuint length)
            => MemoryMarshal.CreateReadOnlySpan(in a, (int)length).SequenceEqual(MemoryMarshal.CreateReadOnlySpan(in b, (int)length));

        /// <summary>
        /// The core library type of a System type name, or null.
        /// </summary>
        private static CorLibTypeSig GetCorLibTypeSigHelper(string name, CorLibTypes corLibTypes) => name switch
        {
            "Void" => corLibTypes.Void,
            "Boolean" => corLibTypes.Boolean,
            "Char" => corLibTypes.Char,
            "SByte" => corLibTypes.SByte,
            "Byte" => corLibTypes.Byte,
            "Int16" => corLibTypes.Int16,
            "UInt16" => corLibTypes.UInt16,
            "Int32" => corLibTypes.Int32,
            "UInt32" => corLibTypes.UInt32,
            "Int64" => corLibTypes.Int64,
            "UInt64" => corLibTypes.UInt64,
            "Single" => corLibTypes.Single,
            "Double" => corLibTypes.Double,
            "String" => corLibTypes.String,
            "TypedReference" => corLibTypes.TypedReference,
            "IntPtr" => corLibTypes.IntPtr,
            "UIntPtr" => corLibTypes.UIntPtr,
            "Object" => corLibTypes.Object,
            _ => null,
        };

        /// <summary>
        /// The element type of a System type name, or End when it names no core library primitive.
        /// </summary>
        private static ElementType GetCorLibElementTypeViaTypeNameHelper(string name) => name switch
        {
            "Void" => ElementType.Void,
            "Boolean" => ElementType.Boolean,
            "Char" => ElementType.Char,
            "SByte" => ElementType.I1,
            "Byte" => ElementType.U1,
            "Int16" => ElementType.I2,
            "UInt16" => ElementType.U2,
            "Int32" => ElementType.I4,
            "UInt32" => ElementType.U4,
            "Int64" => ElementType.I8,
            "UInt64" => ElementType.U8,
            "Single" => ElementType.R4,
            "Double" => ElementType.R8,
            "String" => ElementType.String,
            "TypedReference" => ElementType.TypedByRef,
            "IntPtr" => ElementType.I,
            "UIntPtr" => ElementType.U,
            "Object" => ElementType.Object,
            _ => ElementType.End,
        };

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool EqualsTypeFullName_IsByRefLikeAttribute(string typeFullName)
            => string.Equals(typeFullName, "System.Runtime.CompilerServices.IsByRefLikeAttribute");

        /// <summary>
        /// True when value starts with the prefix "{module;" of a module's global type name.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool Equals_OpenBracemoduleStringSemicolon(string value)
            => value.StartsWith("{module;", StringComparison.Ordinal);

        /// <summary>
        /// True when value holds the suffix "}&lt;Module&gt;" of a module's global type name at index.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool Equals_CloseBraceLTModuleStringGT(string value, int index)
            => (uint)index <= (uint)value.Length && value.AsSpan(index).SequenceEqual("}<Module>");
    }
}

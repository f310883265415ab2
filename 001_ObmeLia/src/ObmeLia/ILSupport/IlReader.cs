/*
 * Parses IL assembler text and merges what it reads into the target module held by an IlMerger. A
 * token reader, advanced in place, feeds the directive parsers for line directives, .data blocks,
 * locals, generic parameter lists, label ranges and type names. Each failure surfaces as an
 * IlFormatException that carries the file name and position. Names read from the text are resolved
 * to definitions through the merger's resolvers, falling back to exported-type forwarding and, on
 * request, to the merger's pending tables. GetOrCreateType registers a placeholder there for a
 * type referenced before its definition and takes it over once the definition is read. State
 * shared by every reader of one merge lives in the merger, and shared lists are changed under
 * locks.
 */
using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.Pdb;
using dnlib.Threading;
using dnlib.Utils;
using ObmeLia;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport.Extensions;
using ObmeLia.Memory;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using FieldAttributes = dnlib.DotNet.FieldAttributes;
using MethodAttributes = dnlib.DotNet.MethodAttributes;
using PropertyAttributes = dnlib.DotNet.PropertyAttributes;
using SignatureEqualityComparer = ObmeLia.Comparison.Equality.Generic.SignatureEqualityComparer;

namespace ObmeLia.ILSupport
{
    /// <summary>
    ///     Represents and merges an IL assembly into a target <see cref="ModuleDef"/>.
    /// </summary>
    public partial struct IlReader
    {
        /// <summary>
        /// Shared state for every reader of one merge: the target module, resolvers, pending
        /// tables, RVA data and the overwrite switch. The properties near the end of the struct
        /// read through it.
        /// </summary>
        internal readonly IlMerger merger;

        /// <summary>
        /// Cursor over the IL text. Parsing methods take it by ref, so each read advances this
        /// field itself rather than a local copy.
        /// </summary>
        internal IlTokenReader tokenReader;

        /// <summary>
        /// Item kinds for data directives, constants and custom-attribute arguments. Const also
        /// serves as the "no item type" result: ReadData treats a word that TryParseDataItemType
        /// maps to Const as a label name, not as an item keyword.
        /// </summary>
        private enum ConstOrCAArgType : byte
        {
            Const = 0,
            NullRef = 1,
            Bool = 2,
            Char = 3,
            I1 = 4,
            U1 = 5,
            I2 = 6,
            U2 = 7,
            I4 = 8,
            U4 = 9,
            I8 = 10,
            U8 = 11,
            R4 = 12,
            R8 = 13,
            String = 14,
            Object = 28,
            Type = 15,
            Enum = 16,
            ArrayAddend = 27,
            BoolArray = 29,
            CharArray = 30,
            I1Array = 31,
            U1Array = 32,
            I2Array = 33,
            U2Array = 34,
            I4Array = 35,
            U4Array = 36,
            I8Array = 37,
            U8Array = 38,
            R4Array = 39,
            R8Array = 40,
            StringArray = 41,
            TypeArray = 42,
            EnumArray = 43,
            ObjectArray = 55,
        }

        [Flags]
        private enum ReadMethodRefFlags : byte
        {
            GenArity = 1,
            Sig = 3,
            Semantics = 1 << 2
        }

        [Flags]
        private enum MethodSigCompareOptions : byte
        {
            Default = 0,
            CallingConvention = 1,
            GenParamCount = 1 << 1,
            Params = CallingConvention | GenParamCount,
            All = Params | GenParamCount
        }

        [Flags]
        private enum ReadConstantFlags : byte
        {
            None = 0,
            ReadCAArgument = 1,
            Recursion = 1 << 1
        }

        [Flags]
        private enum ReadTypeSigFlags : byte
        {
            None = 0,
            AllowTypeDefOrRefResult = 1,
            ReadingMethodDef = 1 << 1,
            NextIsResScope = 1 << 2,
            AllowPinned = 1 << 3,
            AllowFnPtr = 1 << 4,
            AllowArrayBracesToBeAsmRef = 1 << 5,
            VarNumOnly = 1 << 6,
            All = AllowFnPtr | VarNumOnly | AllowPinned | NextIsResScope | ReadingMethodDef | AllowTypeDefOrRefResult | AllowArrayBracesToBeAsmRef
        }

        /// <summary>
        /// Keeps a root generic signature, fixed at construction, next to a type signature that can
        /// be assigned later.
        /// </summary>
        private sealed class GenericNameSig
        {
            public readonly GenericSig RootGenSig;
            public TypeSig TypeSig;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public GenericNameSig(GenericSig rootGenSig) => RootGenSig = rootGenSig;
        }

        [Flags]
        private enum ReadTypeRefFlags : byte
        {
            AllowCorLibKeywords = 1,
            AllowClassOrValueTypeSig = 1 << 1,
            NextIsAsmRef = 1 << 2
        }

        private SequencePoint ReadLine()
        {
            NextWord next = default;
            ref IlTokenReader reader = ref tokenReader;
            ParsingErrorCode errorCode;
            Position position;
            string? message;
            // These defaults apply when the directive stops early. endLine is set from startLine
            // once that value has been read.
            int startLine, startColumn = 0, endLine, endColumn = 65535;

            // A number that parses but is negative is reported with the IntNeg code, so every
            // failure goes through the same message builder.
            if ((errorCode = reader.TryReadInteger(out startLine, out position)) != ParsingErrorCode.NoError || startLine < 0)
                message = Number.GetErrorMessageInt(errorCode == ParsingErrorCode.NoError ? ParsingErrorCode.IntNeg : errorCode, "Start line of sequence point", -4);
            else
            {
                endLine = startLine;
                message = null;

                // Each further number is read only when a ':' follows the previous one. Without
                // the ':', parsing moves straight on to the file name.
                if (reader.CompareRead(':', out position) == IlTokenReader.CharsEqualResult)
                {
                    if ((errorCode = reader.TryReadInteger(out startColumn, out position)) != ParsingErrorCode.NoError || startColumn < 0)
                        message = Number.GetErrorMessageInt(errorCode == ParsingErrorCode.NoError ? ParsingErrorCode.IntNeg : errorCode, "Start column of sequence point", -4);
                    else if (reader.CompareRead(':', out position) == IlTokenReader.CharsEqualResult)
                    {
                        if ((errorCode = reader.TryReadInteger(out endLine, out position)) != ParsingErrorCode.NoError || endLine < 0)
                            message = Number.GetErrorMessageInt(errorCode == ParsingErrorCode.NoError ? ParsingErrorCode.IntNeg : errorCode, "End line of sequence point", -4);
                        else if (reader.CompareRead(':', out position) == IlTokenReader.CharsEqualResult
                         && ((errorCode = reader.TryReadInteger(out endColumn, out position)) != ParsingErrorCode.NoError || endColumn < 0))
                            message = Number.GetErrorMessageInt(errorCode == ParsingErrorCode.NoError ? ParsingErrorCode.IntNeg : errorCode, "End column of sequence point", -4);
                    }
                }

                // The file name is read only after every number has parsed. An empty unquoted name
                // falls through to the "File name expected" error, while an empty quoted span is
                // accepted.
                if (message is null)
                {
                    message = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.File);
                    if (message is not null && (message.Length | (isSpan ? 1 : 0)) != 0)
                        return new SequencePoint { Document = X.CreatePdbDocument(message, source.PdbState), StartLine = startLine, StartColumn = startColumn, EndLine = endLine, EndColumn = endColumn };
                    message = "File name expected in line directive.";
                }
            }

            // Shared exit for every failure; position holds the last token that was read.
            throw Error(message!, position);
        }

        /// <summary>
        /// Parses a .data directive in one of three forms: a bare item, a '{' item list '}', or a
        /// label '=' followed by an item or a list. Named blocks are registered by label in the
        /// merger's dictionary and appended to rvaDatas. Unnamed blocks are written into the latest
        /// block already in rvaDatas.
        /// </summary>
        [SkipLocalsInit]
        private void ReadData()
        {
            ref IlTokenReader reader = ref tokenReader;
            Position startPos, position;
            RvaData data;
            ConstOrCAArgType itemType = ConstOrCAArgType.Const;
            bool isList;
            string? message;

            // A leading '{' starts an unnamed list.
            if (reader.CompareRead('{', out position) == IlTokenReader.CharsEqualResult)
            {
                startPos = position;
                data = new RvaData();
                isList = true;
            }
            else
            {
                message = reader.ReadWord(out position);
                if (message is null)
                    throw Error("Empty .data directive.", position);
                // An empty word means the next token is not a word at all.
                if (message.Length == 0)
                    throw Error("Unexpected token in data.", position);

                startPos = position;
                // An item keyword starts an unnamed single item. Any other word is the label of a
                // named block and must be followed by '='.
                if ((itemType = TryParseDataItemType(message)) != ConstOrCAArgType.Const)
                {
                    data = new RvaData();
                    isList = false;
                }
                else
                {
                    if (reader.Read(out position) != '=')
                        throw Error("'=' expected followed by data declaration body. Data declaration body format: ddItem | '{' ddItem [ ',' ddItem ]* '}'", position);

                    // The named block records its file and position, so a later duplicate can be
                    // reported against this first declaration.
                    data = new RvaData(message, reader.FileName, position);
                    // After '=' either a list or a single item keyword must follow; a second label
                    // word is rejected.
                    if (!(isList = reader.CompareRead('{') == IlTokenReader.CharsEqualResult))
                    {
                        message = reader.ReadWord(out position);
                        if (message is null || message.Length == 0 || (itemType = TryParseDataItemType(message)) == ConstOrCAArgType.Const)
                            throw Error("Data declaration body expected. Expected format: ddItem | '{' ddItem [ ',' ddItem ]* '}'", position);
                    }
                }
            }

            if (isList)
            {
                // An empty list "{}" adds no items. Otherwise items are read until a token other
                // than ',' ends the list, and that token must be '}'.
                if (reader.CompareRead('}', out position) != IlTokenReader.CharsEqualResult)
                {
                    int c;
                    do
                    {
                        // Inside a list no item type is fixed in advance, so Const is passed.
                        ReadDataItem(data, ConstOrCAArgType.Const);
                        c = reader.CompareRead(',', out position);
                    } while (c == IlTokenReader.CharsEqualResult);

                    // CompareRead returns the character it saw when that character was not ','. It
                    // is compared with '}' and then consumed without skipping white space.
                    if (c != '}')
                        throw Error("Unexpected token. Unclosed data declaration item list.", position);
                    reader.MoveNextNoSkipWhite();
                }
            }
            else ReadDataItem(data, itemType);

            // Only one thread at a time can hold the upgradeable read lock, so the dictionary
            // check and the list append below happen as one step for readers sharing rvaDatas.
            var datas = rvaDatas;
            var @lock = datas.GetLock();
            @lock.EnterUpgradeableReadLock();
            try
            {
                RvaData other;
                string? name = data.Name;
                if (name is not null && name.Length != 0)
                {
                    // GetOrAdd returns the stored instance. Getting back this very object means
                    // the label was new, so the block is also appended to the list; any other
                    // instance is the earlier declaration with the same label.
                    if ((object)(other = merger.rvaDataDic.GetOrAdd(name, data)) == data)
                    {
                        datas.Add(data);
                        return;
                    }
                    message = "Duplicate data declaration. Data: '" + name + "'";
                }
                else
                {
                    int count = datas.Builder.Count;
                    if (count == 0)
                        return;
                    // Unnamed data continues the most recent block. WriteTo appends into it and
                    // returns null on success or an error message, which is then reported at the
                    // start of this directive.
                    message = data.WriteTo(other = datas.Builder[count - 1]);
                    if (message is null)
                        return;
                    position = startPos;
                }
                // The conflict is logged against the earlier block's file and position before the
                // exception reports the current one.
                LoggerX.Error(merger.logger, message, other.FileName, other.Position);
            }
            finally { @lock.ExitUpgradeableReadLock(); }

            throw Error(message, position);
        }

        /// <summary>
        /// Reads "start to end" label names into an IndexOrLabelBlock whose two labels are created
        /// with index -1. It returns false without reading further when the first token is not a
        /// word, so the caller can parse the other form. isTry only selects which error text is
        /// used.
        /// </summary>
        [SkipLocalsInit]
        private static bool ReadLabelRange(ref IlTokenReader reader, bool isTry, out IndexOrLabelBlock result)
        {
            Position position;
            string message;
            string? start = reader.ReadWord(out position);
            if (start is null)
                message = isTry
                    ? "Scope block or label range expected in .try directive. Expected format: \".try {ScopeBlock}\" | \".try {Label} to {Label}\""
                    : "Scope block or label range for handler clause expected. Expected format: \"{ScopeBlock}\" | \"handler {Label} to {Label}\"";
            else
            {
                if (start.Length == 0)
                {
                    result = default;
                    return false;
                }

                string? word = reader.ReadWord(out position);
                // The second word is matched through Get2Chars against a packed two-character
                // constant. A missing, empty or different word gives the "'to' expected" error.
                if (word is null || word.Length == 0 || ObmeLia.Memory.Unsafe.Get2Chars(word) != 7274612u)
                    message = isTry
                        ? "'to' expected followed by end label in .try directive. Expected format: .try {Label} to {Label}"
                        : "'to' expected followed by end label for handler clause. Expected format: handler {Label} to {Label}";
                else
                {
                    word = reader.ReadWord(out position);
                    if (word is not null && word.Length != 0)
                    {
                        result = new IndexOrLabelBlock(new Label(start, -1), new Label(word, -1));
                        return true;
                    }
                    message = isTry
                        ? "End label expected in .try directive. Expected format: .try {Label} to {Label}"
                        : "End label expected for handler clause. Expected format: handler {Label} to {Label}";
                }
            }

            throw new IlFormatException(message, position, reader.FileName);
        }

        /// <summary>
        /// Turns an assembly reference into its definition. A definition is returned as is.
        /// Otherwise the merger's assembly resolver looks the reference up, the result is cached,
        /// and its row id is updated in the target module. Null input throws ArgumentNullException
        /// and an unresolved reference throws IlFormatException; when throwOnError is false, both
        /// cases return null instead.
        /// </summary>
        [SkipLocalsInit]
        public readonly AssemblyDef Resolve(IAssembly asm, bool throwOnError = true)
        {
            if (asm is null)
            {
                if (throwOnError)
                    global::Throw.ArgumentNullException(ThrowArg.asm);
                return null!;
            }

            if (asm is AssemblyDef assemblyDef)
                return assemblyDef;

            // The lookup is made relative to the target module.
            var resolved = asmResolver.Resolve(asm, source);
            if (resolved is not null)
            {
                asmResolver.AddToCache(resolved);
                return source.UpdateRowId(resolved);
            }

            if (!throwOnError)
                return null!;

            throw global::Error.IlFormatException_MemberNotFound(asm, in tokenReader);
        }

        /// <summary>
        /// The Resolve overloads that follow only fill in defaults: the default generic context,
        /// throwOnError true, findPending false and a discarded pending flag.
        /// </summary>
        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type)
            => _Resolve(type, GenericParamContextX.Default, out _, true, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type, bool throwOnError)
            => _Resolve(type, GenericParamContextX.Default, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type, bool throwOnError, bool findPending)
            => _Resolve(type, GenericParamContextX.Default, out _, throwOnError, findPending);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext)
            => _Resolve(type, gpContext, out _, true, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext, bool throwOnError)
            => _Resolve(type, gpContext, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext, bool throwOnError, bool findPending)
            => _Resolve(type, gpContext, out _, throwOnError, findPending);

        public readonly TypeDef Resolve(ITypeDefOrRef type, out bool pending)
            => _Resolve(type, GenericParamContextX.Default, out pending, true, false);

        public readonly TypeDef Resolve(ITypeDefOrRef type, out bool pending, bool throwOnError)
            => _Resolve(type, GenericParamContextX.Default, out pending, throwOnError, false);

        public readonly TypeDef Resolve(ITypeDefOrRef type, out bool pending, bool throwOnError, bool findPending)
            => _Resolve(type, GenericParamContextX.Default, out pending, throwOnError, findPending);

        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext, out bool pending)
            => _Resolve(type, gpContext, out pending, true, false);

        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext, out bool pending, bool throwOnError)
            => _Resolve(type, gpContext, out pending, throwOnError, false);

        public readonly TypeDef Resolve(ITypeDefOrRef type, GenericParamContext gpContext, out bool pending, bool throwOnError, bool findPending)
            => _Resolve(type, gpContext, out pending, throwOnError, findPending);

        /// <summary>
        /// Returns a TypeDef directly and unwraps a TypeSpec to its scope type. Anything else is
        /// taken as a TypeRef. When it names a corlib type whose signature already holds a TypeDef,
        /// that definition is used; otherwise the TypeRef overload resolves it. pending is true
        /// only when that overload found the type in the merger's pending table.
        /// </summary>
        [SkipLocalsInit]
        private readonly TypeDef _Resolve(ITypeDefOrRef type, GenericParamContext gpContext, out bool pending, bool throwOnError = true, bool findPending = false)
        {
            pending = false;
            if (type is null)
            {
                if (throwOnError)
                    global::Throw.ArgumentNullException(ThrowArg.type);
                return null!;
            }

            if (type is not TypeDef
             && (type is not TypeSpec || (type = ((TypeSpec)type).ScopeType) is not TypeDef))
            {
                // The corlib mapping is the only way a TypeRef becomes a TypeDef here without a
                // full resolution.
                var corLibSig = X.GetCorLibTypeSig(corLibTypes, (TypeRef)type);
                if (corLibSig is null || (type = corLibSig.TypeDefOrRef) is not TypeDef)
                    return Resolve((TypeRef)type, gpContext, out pending, throwOnError, findPending);
            }

            // This line is reached only when type is already a TypeDef, so pending stays false.
            pending = false;
            return (TypeDef)type;
        }

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type)
            => _Resolve(type, GenericParamContextX.Default, out _, true, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type, bool throwOnError)
            => _Resolve(type, GenericParamContextX.Default, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type, bool throwOnError, bool findPending)
            => _Resolve(type, GenericParamContextX.Default, out _, throwOnError, findPending);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext)
            => _Resolve(type, gpContext, out _, true, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext, bool throwOnError)
            => _Resolve(type, gpContext, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext, bool throwOnError, bool findPending)
            => _Resolve(type, gpContext, out _, throwOnError, findPending);

        public readonly TypeDef Resolve(TypeRef type, out bool pending)
            => _Resolve(type, GenericParamContextX.Default, out pending, true, false);

        public readonly TypeDef Resolve(TypeRef type, out bool pending, bool throwOnError)
            => _Resolve(type, GenericParamContextX.Default, out pending, throwOnError, false);

        public readonly TypeDef Resolve(TypeRef type, out bool pending, bool throwOnError, bool findPending)
            => _Resolve(type, GenericParamContextX.Default, out pending, throwOnError, findPending);

        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext, out bool pending)
            => _Resolve(type, gpContext, out pending, true, false);

        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext, out bool pending, bool throwOnError)
            => _Resolve(type, gpContext, out pending, throwOnError, false);

        public readonly TypeDef Resolve(TypeRef type, GenericParamContext gpContext, out bool pending, bool throwOnError, bool findPending)
            => _Resolve(type, gpContext, out pending, throwOnError, findPending);

        /// <summary>
        /// Resolves a type reference to a TypeDef. It tries, in turn, the shared resolver, the
        /// assembly or module named by the outermost resolution scope, and exported-type
        /// forwarding. With findPending set, it finally checks the types that were referenced
        /// earlier but are not yet defined.
        /// </summary>
        [SkipLocalsInit]
        private readonly TypeDef _Resolve(TypeRef type, GenericParamContext gpContext, out bool pending, bool throwOnError = true, bool findPending = false)
        {
            pending = false;

            if (type is null)
            {
                if (throwOnError)
                    global::Throw.ArgumentNullException(ThrowArg.type);
                return null!;
            }

            var module = source;
            var scope = type.ResolutionScope;
            TypeDef? declaringType;

            // A top-level reference with a namespace goes to the shared resolver first. A nested
            // reference instead walks up its chain of declaring TypeRefs to reach the scope of the
            // outermost one.
            if (scope is not TypeRef typeRef)
            {
                if (!UTF8String.IsNullOrEmpty(type.Namespace) && resolver.Resolve(type, module) is TypeDef typeDef)
                    return typeDef;
            }
            else
            {
                while ((scope = typeRef.ResolutionScope) is TypeRef nextTypeRef)
                    typeRef = nextTypeRef;
            }

            if (scope is AssemblyRef assemblyRef)
            {
                // The comparer flags start from the name. Culture, content type and public key are
                // compared only when the reference carries them.
                var flags = assemblyRef.Version is null
                            ? AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version
                            : AssemblyNameComparerFlags.Name;

                if (AssemblyComparerX.HasCulture(assemblyRef.Culture))
                    flags |= AssemblyNameComparerFlags.Culture;
                if (AssemblyComparerX.HasContentType(assemblyRef.Attributes))
                    flags |= AssemblyNameComparerFlags.ContentType;
                if (AssemblyComparerX.HasPublicKey(assemblyRef.PublicKeyOrToken))
                    flags |= AssemblyNameComparerFlags.PublicKeyToken;

                // When the reference names the target assembly itself, no resolution is needed.
                // Otherwise the assembly is resolved, and the result may be null when throwOnError
                // is false.
                AssemblyDef? dstAsm = module.Assembly;
                if (!AssemblyComparerX.Equals(dstAsm, assemblyRef, flags, false))
                    dstAsm = Resolve(assemblyRef, throwOnError);

                // The lookup is by full name. If the assembly does not define the type, its
                // exported types are followed.
                declaringType = dstAsm is null ? null : dstAsm.Find(type.FullName, false) ?? _ResolveExportedType(dstAsm.Modules, type, module);
            }
            else
            {
                ModuleDef? moduleDef = null;
                // A null scope means the target module itself.
                if (scope is null)
                    moduleDef = module;
                else if (scope is ModuleRef moduleRef)
                {
                    if (ModuleEqualityComparerX.EqualsIgnoreAssembly(moduleRef, module))
                        moduleDef = module;
                    else
                    {
                        // Walks every AssemblyRef row token from the first (0x23000001) upward
                        // until one no longer resolves, so all referenced assemblies are searched
                        // for a module with the referenced name.
                        for (uint resolutionToken = 0x23000001u; resolutionToken != 0x24000000u; resolutionToken++)
                        {
                            if (module.ResolveToken(resolutionToken, gpContext) is not AssemblyRef referencedAssembly)
                                break;
                            // The first referenced assembly that resolves and contains a module
                            // with the referenced name supplies the module. Assemblies that fail
                            // to resolve are skipped.
                            if (Resolve(referencedAssembly, false) is AssemblyDef assemblyDef
                             && (moduleDef = assemblyDef.FindModule(moduleRef.Name)) is not null)
                                break;
                        }

                        // No referenced assembly supplied the module.
                        if (moduleDef is null)
                        {
                            if (throwOnError)
                                throw global::Error.IlFormatException_MemberNotFound((ITypeDefOrRef)type, in tokenReader);
                            return null!;
                        }
                    }
                }
                else moduleDef = (ModuleDef)scope;

                // The lookup falls back to the module's exported types.
                declaringType = moduleDef.Find(type.FullName, false) ?? _ResolveExportedType([moduleDef], type, module);
            }

            // The pending table is consulted only when nothing was found and findPending is set. A
            // hit sets pending, so callers know the TypeDef was created from a reference and has
            // not been defined yet.
            if (declaringType is null && findPending
             && (pending = merger.pendingTypeDefs.TryGetValue(new PendingTypeDef(type), out var key)))
                declaringType = key.Value!;

            if (declaringType is not null || !throwOnError)
                return declaringType!;

            throw global::Error.IlFormatException_MemberNotFound((ITypeDefOrRef)type, in tokenReader);
        }

        /// <summary>
        /// Follows exported-type forwarding for at most 30 hops. Each hop finds the exported type
        /// in the current modules, resolves its defining assembly with the first module's assembly
        /// resolver, and returns the type if that assembly defines it. Otherwise the next hop
        /// searches that assembly's modules. A forwarding cycle therefore stops after 30 hops and
        /// yields null.
        /// </summary>
        [SkipLocalsInit]
        private static TypeDef? _ResolveExportedType(IList<ModuleDef>? modules, TypeRef? type, ModuleDef source)
        {
            if (modules is null || type is null)
                return null;

            TypeDef typeDef;

            uint num = 30;
            // With no source module given, the reference's own module serves as the context for
            // assembly resolution.
            source ??= type.Module;

            do
            {
                if (_FindExportedType(modules, type) is not ExportedType exportedType)
                    break;

                // modules[0] exists here, because _FindExportedType found a match in one of the
                // modules.
                if (modules[0].Context.AssemblyResolver.Resolve(exportedType.DefinitionAssembly,
                    source) is not AssemblyDef assemblyDef)
                    break;

                if ((typeDef = assemblyDef.Find(type)!) is not null)
                    return typeDef;

                modules = assemblyDef.Modules;

            } while (--num != 0);

            return null;
        }

        /// <summary>
        /// Linear search of every module's exported types for the first one matching the type
        /// reference. The lock on the module list is held for the whole scan.
        /// </summary>
        [SkipLocalsInit]
        private static ExportedType? _FindExportedType(LazyList<ModuleDef>? modules, TypeRef? type)
        {
            if (modules is null || type is null)
                return null;

            object @lock = modules;
            Monitor.Enter(@lock);

            try
            {
                // The comparer is built from the same fixed option mask as in the IList overload
                // below.
                SigComparer comparer = new((SigComparerOptions)0x880101);
                for (int i = 0, length = modules.Count; i != length; i++)
                {
                    var exportedTypes = modules[i].ExportedTypes;
                    for (int j = 0, lenJ = exportedTypes.Count; j != lenJ; j++)
                    {
                        var exportedType = exportedTypes[j];
                        if (comparer.Equals(exportedType, type))
                            return exportedType;
                    }
                }
            }
            finally { Monitor.Exit(@lock); }

            return null;
        }

        /// <summary>
        /// Lists that are not lazy are scanned without a lock; LazyList instances go through the
        /// locking overload.
        /// </summary>
        [SkipLocalsInit]
        private static ExportedType? _FindExportedType(IList<ModuleDef>? modules, TypeRef type)
        {
            if (modules is null || type is null)
                return null;

            if (modules is LazyList<ModuleDef> ms)
                return _FindExportedType(ms, type);

            SigComparer comparer = new((SigComparerOptions)0x880101);
            for (int i = 0, length = modules.Count; i != length; i++)
            {
                var exportedTypes = modules[i].ExportedTypes!;
                for (int j = 0, lenJ = exportedTypes.Count; j != lenJ; j++)
                {
                    var exportedType = exportedTypes[j];
                    if (comparer.Equals(exportedType, type))
                        return exportedType;
                }
            }
            return null;
        }

        /// <summary>
        /// Follows an exported type through its defining assemblies for at most 50 hops and returns
        /// the first TypeDef found by full name. Between hops, the next exported type is looked up
        /// in the resolved assembly's modules. When the chain ends, an assembly resolves to null,
        /// or the limit is reached, null is returned. throwOnError only affects the assembly
        /// resolution step.
        /// </summary>
        [SkipLocalsInit]
        public readonly TypeDef Resolve(ExportedType et, bool throwOnError = true)
        {
            TypeDef typeDef;

            uint num = 50;
            while (et != null)
            {
                var asm = Resolve(et.DefinitionAssembly, throwOnError);
                if (asm is null)
                    break;

                if ((typeDef = asm.Find(et.FullName, false)!) is not null)
                    return typeDef;

                et = _FindExportedType(asm.Modules, et)!;
                if (--num == 0)
                    break;
            }

            return null!;
        }

        /// <summary>
        /// Same locked scan as the TypeRef overload, except that two exported types are compared
        /// with the TypeExtraNoScope options.
        /// </summary>
        [SkipLocalsInit]
        private static ExportedType? _FindExportedType(LazyList<ModuleDef>? modules, ExportedType et)
        {
            if (modules is null || et is null)
                return null;

            object @lock = modules;
            Monitor.Enter(@lock);

            try
            {
                SigComparer comparer = new(SigComparerOptionsX.TypeExtraNoScope);
                for (int i = 0, length = modules.Count; i != length; i++)
                {
                    var exportedTypes = modules[i].ExportedTypes;
                    for (int j = 0, lenJ = exportedTypes.Count; j != lenJ; j++)
                    {
                        var other = exportedTypes[j];
                        if (comparer.Equals(other, et))
                            return other;
                    }
                }
            }
            finally { Monitor.Exit(@lock); }

            return null;
        }

        /// <summary>
        /// LazyList instances go to the locking overload; other lists are scanned directly.
        /// </summary>
        [SkipLocalsInit]
        private static ExportedType? _FindExportedType(IList<ModuleDef>? modules, ExportedType et)
        {
            if (modules is null || et is null)
                return null;

            if (modules is LazyList<ModuleDef> ms)
                return _FindExportedType(ms, et);

            SigComparer comparer = new(SigComparerOptionsX.TypeExtraNoScope);
            for (int i = 0, length = modules.Count; i != length; i++)
            {
                var exportedTypes = modules[i].ExportedTypes!;
                for (int j = 0, lenJ = exportedTypes.Count; j != lenJ; j++)
                {
                    var other = exportedTypes[j];
                    if (comparer.Equals(other, et))
                        return other;
                }
            }

            return null;
        }

        /// <summary>
        /// These overloads fill in defaults as the type overloads do. pendingType reports whether
        /// the declaring type came from the pending table.
        /// </summary>
        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field)
            => _Resolve(field, GenericParamContextX.Default, out _, out _, true, false);

        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field, bool throwOnError)
            => _Resolve(field, GenericParamContextX.Default, out _, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field, bool throwOnError, bool findPending)
            => _Resolve(field, GenericParamContextX.Default, out _, out _, throwOnError, findPending);

        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext)
            => _Resolve(field, gpContext, out _, out _, true, false);

        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext, bool throwOnError)
            => _Resolve(field, gpContext, out _, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext, bool throwOnError, bool findPending)
            => _Resolve(field, gpContext, out _, out _, throwOnError, findPending);

        public readonly FieldDef Resolve(IField field, out bool pending, out bool pendingType)
            => _Resolve(field, GenericParamContextX.Default, out pending, out pendingType, true, false);

        public readonly FieldDef Resolve(IField field, out bool pending, out bool pendingType, bool throwOnError)
            => _Resolve(field, GenericParamContextX.Default, out pending, out pendingType, throwOnError, false);

        public readonly FieldDef Resolve(IField field, out bool pending, out bool pendingType, bool throwOnError, bool findPending)
            => _Resolve(field, GenericParamContextX.Default, out pending, out pendingType, throwOnError, findPending);

        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext, out bool pending, out bool pendingType)
            => _Resolve(field, gpContext, out pending, out pendingType, true, false);

        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError)
            => _Resolve(field, gpContext, out pending, out pendingType, throwOnError, false);

        public readonly FieldDef Resolve(IField field, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError, bool findPending)
            => _Resolve(field, gpContext, out pending, out pendingType, throwOnError, findPending);

        /// <summary>
        /// Resolves a field in up to four steps, each tried only when the previous one yields null.
        /// The steps are: an existing FieldDef, the shared resolver on the MemberRef, a search by
        /// name and signature in the resolved declaring type, and, with findPending, the merger's
        /// pending field table. Any input that is not a FieldDef is treated as a MemberRef.
        /// </summary>
        [SkipLocalsInit]
        private readonly FieldDef _Resolve(IField field, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError = true, bool findPending = false)
        {
            pending = false;
            pendingType = false;
            if (field is null)
            {
                if (throwOnError)
                    global::Throw.ArgumentNullException(ThrowArg.field);
                return null!;
            }

            if (field is not FieldDef fieldDef
             && (fieldDef = resolver.Resolve((MemberRef)field) as FieldDef) is null
             && (field as MemberRef)!.DeclaringType is ITypeDefOrRef declaringType
             && (declaringType = Resolve(declaringType, gpContext, out pendingType, throwOnError, findPending)!) is not null
             && (fieldDef = ((TypeDef)declaringType).FindField((field as MemberRef)!.Name, (field as MemberRef)!.Signature as FieldSig
             , (SigComparerOptions)0x901E2, source)) is null
             && findPending && (pending = merger.pendingFieldDefs.TryGetValue(new PendingFieldDef(field), out var key)))
                fieldDef = key.Value!;

            if (fieldDef is not null || !throwOnError)
                return fieldDef!;

            throw global::Error.IlFormatException_MemberNotFound(field, in tokenReader);
        }

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method)
            => _Resolve(method, GenericParamContextX.Default, out _, out _, true, false);

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method, bool throwOnError)
            => _Resolve(method, GenericParamContextX.Default, out _, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method, bool throwOnError, bool findPendingTypeOrMethod)
            => _Resolve(method, GenericParamContextX.Default, out _, out _, throwOnError, findPendingTypeOrMethod);

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext)
            => _Resolve(method, gpContext, out _, out _, true, false);

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext, bool throwOnError)
            => _Resolve(method, gpContext, out _, out _, throwOnError, false);

        [SkipLocalsInit]
        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext, bool throwOnError, bool findPendingTypeOrMethod)
            => _Resolve(method, gpContext, out _, out _, throwOnError, findPendingTypeOrMethod);

        public readonly MethodDef Resolve(IMethod method, out bool pending, out bool pendingType)
            => _Resolve(method, GenericParamContextX.Default, out pending, out pendingType, true, false);

        public readonly MethodDef Resolve(IMethod method, out bool pending, out bool pendingType, bool throwOnError)
            => _Resolve(method, GenericParamContextX.Default, out pending, out pendingType, throwOnError, false);

        public readonly MethodDef Resolve(IMethod method, out bool pending, out bool pendingType, bool throwOnError, bool findPendingTypeOrMethod)
            => _Resolve(method, GenericParamContextX.Default, out pending, out pendingType, throwOnError, findPendingTypeOrMethod);

        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext, out bool pending, out bool pendingType)
            => _Resolve(method, gpContext, out pending, out pendingType, true, false);

        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError)
            => _Resolve(method, gpContext, out pending, out pendingType, throwOnError, false);

        public readonly MethodDef Resolve(IMethod method, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError, bool findPendingTypeOrMethod)
            => _Resolve(method, gpContext, out pending, out pendingType, throwOnError, findPendingTypeOrMethod);

        /// <summary>
        /// Follows the same chain as the field version, for methods. A MethodDef is returned
        /// without further lookups, and a MethodSpec is first reduced to its generic method, so the
        /// result is a method definition, never an instantiation.
        /// </summary>
        [SkipLocalsInit]
        private readonly MethodDef _Resolve(IMethod method, GenericParamContext gpContext, out bool pending, out bool pendingType, bool throwOnError = true, bool findPendingTypeOrMethod = false)
        {
            pending = false;
            pendingType = false;
            if (method is null)
            {
                if (throwOnError)
                    global::Throw.ArgumentNullException(ThrowArg.method);
                return null!;
            }

            // A MethodSpec contributes its generic method; any other IMethod is cast to
            // IMethodDefOrRef.
            IMethodDefOrRef? methodDefOrRef = method is MethodSpec methodSpec ? methodSpec.Method : (IMethodDefOrRef)method;

            MethodDef? methodDef = methodDefOrRef as MethodDef;
            if (methodDef is null && methodDefOrRef is MemberRef memberRef
             && (methodDef = resolver.Resolve(memberRef) as MethodDef) is null
             && memberRef.DeclaringType is ITypeDefOrRef declaringType
             && (declaringType = Resolve(declaringType, gpContext, out pendingType, throwOnError, findPendingTypeOrMethod)!) is not null
             && (methodDef = ((TypeDef)declaringType).FindMethod(memberRef.Name, memberRef.Signature as MethodSig
             , (SigComparerOptions)0xA03E2, source)) is null
             && findPendingTypeOrMethod && (pending = merger.pendingMethodDefs.TryGetValue(new PendingMethodDef(memberRef), out var key)))
                methodDef = key.Value!;

            if (methodDef is not null || !throwOnError)
                return methodDef!;

            throw global::Error.IlFormatException_MemberNotFound(method, in tokenReader);
        }

        /// <summary>
        ///     Adds a <see cref="DeclSecurity"/> to the specified <see cref="IList{DeclSecurity}"/> when it is empty,
        ///     otherwise merges its security attributes into the entries with the same action.
        /// </summary>
        /// <param name="ds">The declarative security to add.</param>
        /// <param name="dsModule">The module that owns <paramref name="ds"/>.</param>
        /// <param name="dst">The destination list.</param>
        /// <param name="reader">The reader used for merging.</param>
        public static void AddDeclSec(DeclSecurity ds, ModuleDef dsModule, IList<DeclSecurity> dst, ref IlReader reader)
        {
            // Adds a declarative security entry to a list with no entry of its action; otherwise
            // merges its attributes into every entry with the same action. A null list is ignored.
            int count = 0;
            bool found = false;
            if (dst is null)
                return;

            if ((count = dst.Count) == 0)
            {
                dst.Add(ds);
                return;
            }

            SecurityAction action = ds.Action;
            var attrs = ds.SecurityAttributes;
            var incomingAttrs = attrs;
            // incomingAttrs stays null when the new entry has no attribute list or an empty one,
            // so only non-empty sets are merged.
            if (attrs is not null && incomingAttrs.Count == 0)
                incomingAttrs = null;

            for (int i = 0; i != count; i++)
            {
                DeclSecurity declSec = dst[i];
                if (declSec is not null && declSec.Action == action)
                {
                    found = true;
                    // A matching entry without attributes is left unchanged. When the new entry is
                    // also empty, the method stops here without adding anything.
                    if ((attrs = declSec.SecurityAttributes) is null || attrs.Count == 0)
                    {
                        if (incomingAttrs is null)
                            return;
                        continue;
                    }

                    if (incomingAttrs is not null)
                        MergeSecurityAttributes(incomingAttrs, dsModule, attrs, ref reader);
                }
            }

            // The new entry is added only when no existing entry has its action.
            if (!found)
                dst.Add(ds);
        }

        /// <summary>
        /// Merges parsed generic parameters into the owner's list and returns an error message, or
        /// null on success. A newly created owner with no parameters simply receives them all.
        /// Otherwise each source parameter is matched against the existing ones by name and number.
        /// When both agree, flags, custom attributes and constraints are merged. When exactly one
        /// agrees, a conflict message is returned unless overwrite is set, in which case the
        /// existing parameter takes the source name or number. Unmatched parameters are appended.
        /// </summary>
        [SkipLocalsInit]
        private string? MergeGenParams(ref ListBuilder<GenericParam> src, IList<GenericParam> dst, ITypeOrMethodDef? gpp, bool createdNew)
        {
            if (src.count == 0)
                return null;

            // Fast path: there is nothing to match against, so each parameter and its constraints
            // only receive row ids in the target module.
            if (dst.Count == 0 && createdNew)
            {
                object @lock = dst;
                Monitor.Enter(@lock);
                try
                {
                    foreach (var gp in src)
                    {
                        if (gp is null)
                            continue;

                        dst.Add(UpdateRowId(gp)!);
                        foreach (var item in gp.GenericParamConstraints)
                            UpdateRowId(item);
                    }
                    return null;
                }
                finally { Monitor.Exit(@lock); }
            }

            // Unmatched parameters are collected here and appended after the scan, because dst is
            // being enumerated inside the loop.
            ListBuilder<GenericParam> builder = new(src.count);
            try
            {
                // Custom attributes are merged under a generic context taken from the owner:
                // either the type alone, or the method together with its declaring type.
                GenericParamContext gpContext = gpp is not null ? gpp.IsType ? new((TypeDef)gpp) : new(((MethodDef)gpp).DeclaringType, (MethodDef)gpp) : GenericParamContextX.Default;

                object @lock = dst;
                Monitor.Enter(@lock);

                try
                {
                    foreach (var gp in src)
                    {
                        if (gp is null)
                            continue;

                        ushort gpNumber = gp.Number;
                        string gpName = gp.Name.ToComparableValue();

                        bool matchedAny = false;
                        using (var items = dst.GetEnumerator())
                        {
                            while (items.MoveNext())
                            {
                                var item = items.Current;
                                if (item is null)
                                    continue;

                                // Example: source T with number 0 against existing U with number
                                // 0. The names differ and the numbers match, so without overwrite
                                // the merge fails, and with overwrite U is renamed T. A parameter
                                // that differs in both name and number is skipped.
                                if (!NameComparerX.Equals(item.Name.ToComparableValue(), gpName))
                                {
                                    if (item.Number != gpNumber)
                                        continue;

                                    if (!overwrite)
                                        return (gpp!.IsType ? "Numbers are equal but names are not equal for method generic parameters. Type: " : "Numbers are equal but names are not equal for method generic parameters. Method: ") + gpp.FullName;

                                    item.Name = UTF8StringPool.Intern(gpName);
                                }
                                else if (item.Number != gpNumber)
                                {
                                    if (!overwrite)
                                        return (gpp!.IsType ? "Names are equal but numbers are not equal for method generic parameters. Type: " : "Names are equal but numbers are not equal for method generic parameters. Method: ") + gpp.FullName;

                                    item.Number = gpNumber;
                                }

                                // A source parameter can match more than one existing entry; each
                                // match is merged and the scan continues.
                                matchedAny = true;

                                // Flags are OR-ed, so merging can add constraint and variance bits
                                // but never clears them.
                                item.Flags |= gp.Flags;

                                MergeCustomAttributes(gp.CustomAttributes, gp.Module, gpContext, item.CustomAttributes, item.Module, gpContext, ref this);

                                var gpGenericParamConstraints = gp.GenericParamConstraints;

                                if (gpGenericParamConstraints.Count != 0)
                                {
                                    var comparer = GetSigComparer();
                                    IList<GenericParamConstraint> existingConstraints = item.GenericParamConstraints;
                                    object constraintsLock = existingConstraints;
                                    Monitor.Enter(constraintsLock);
                                    try
                                    {
                                        foreach (var gpc in gpGenericParamConstraints)
                                        {
                                            if (gpc is null)
                                                continue;

                                            // A constraint is added only when the signature
                                            // comparer finds no equal constraint already present.
                                            // Each new row is a fresh object that keeps only the
                                            // constraint type.
                                            if (existingConstraints.Count != 0)
                                            {
                                                using var currents = existingConstraints.GetEnumerator();
                                                while (currents.MoveNext())
                                                    if (comparer.Equals(currents.Current.Constraint, gpc.Constraint))
                                                        goto NextConstraint;
                                            }
                                            existingConstraints.Add(UpdateRowId(new GenericParamConstraintUser(gpc.Constraint))!);
                                        NextConstraint: { }
                                        }
                                    }
                                    finally { Monitor.Exit(constraintsLock); }
                                }
                            }
                        }

                        if (!matchedAny)
                            builder.Add(gp);
                    }

                    int i = 0;
                    int length = builder.count;

                    // As the two branches read it, a count of one sits in elem and two or more sit
                    // in arr, so a non-zero length >>> 1 selects the array. For example, a count
                    // of 1 adds builder.elem, and a count of 3 adds arr[0] to arr[2].
                    if ((length >>> 1) != 0)
                    {
                        var array = builder.arr!;
                        do
                        {
                            dst.Add(UpdateRowId(ObmeLia.Memory.Unsafe.GetRef(array, i))!);
                        } while (++i != length);
                    }
                    else if (length != 0)
                        dst.Add(UpdateRowId(builder.elem)!);
                }
                finally { Monitor.Exit(@lock); }
            }
            finally { builder.Dispose(); }

            return null;
        }

        /// <summary>
        /// Wrapper that discards the declaring-type outputs.
        /// </summary>
        private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, Position methodPos)
            => GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

        /// <summary>
        /// A MethodSpec is replaced by its generic method, and a MethodDef is returned as found
        /// with every output cleared. Anything else is taken as a MemberRef and may create both its
        /// declaring type and the method.
        /// </summary>
        private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, Position methodPos, out bool createdNewDeclType, out PendingTypeDef? pendingTypeResult)
        {
            if (method is MethodSpec methodSpec)
                method = methodSpec.Method;

            if (method is MethodDef methodDef)
            {
                createdNew = false;
                createdNewDeclType = false;
                pendingTypeResult = null;
                return methodDef;
            }

            return GetOrCreateMethod((MemberRef)method, out createdNew, methodPos, out createdNewDeclType, out pendingTypeResult);
        }

        private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, Position methodPos)
            => GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

        /// <summary>
        /// Finds or creates, in the target module, the method that a MemberRef names. The method is
        /// then looked up through the overload with all signature parts compared and PrivateScope
        /// attributes.
        /// </summary>
        [SkipLocalsInit]
        private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, Position methodPos, out bool createdNewDeclType, out PendingTypeDef? pendingTypeResult)
        {
            var declaringType = method.DeclaringType;
            createdNewDeclType = false;
            pendingTypeResult = null;

            // A declaring type outside the current scope must resolve, or an exception is thrown.
            // Inside the current scope, a TypeRef, or a TypeSpec whose scope type is not a
            // TypeDef, is found or created as a pending type; for a TypeSpec the scope type
            // replaces declaringType first.
            if (!IsCurrentScope(declaringType.Scope))
                declaringType = Resolve(declaringType);
            else if (declaringType is not TypeDef
             && (declaringType is TypeRef || (declaringType = ((TypeSpec)declaringType).ScopeType) is not TypeDef))
                declaringType = GetOrCreateType(declaringType, methodPos, out createdNewDeclType, out pendingTypeResult);

            var methodSig = method.MethodSig;
            return GetOrCreateMethod((TypeDef)declaringType, method.Name.ToComparableValue(),
                methodSig, MethodAttributes.PrivateScope,
                methodSig.Params, false, out createdNew, methodPos, MethodSigCompareOptions.All);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AssemblyRef ReadExternAssembly() => ReadAssembly(out _, true);

        /// <summary>
        /// Decides whether a type with the given base type is a value type. The base must be the
        /// cached ValueType or Enum reference, a corlib type in namespace System that passes the
        /// Enum/ValueType name check, or a corlib type that resolves (pending types included) and
        /// whose own base passes the same test. The type itself must not be one of those corlib
        /// types, and a null base gives false.
        /// </summary>
        private static bool IsValueType(ITypeDefOrRef? baseType, TypeDef type, ref IlReader reader)
        {
            if (baseType is null)
                return false;

            var cache = reader.corLibCache;
            if (cache.ValueTypeRef != baseType && cache.EnumRef != baseType)
            {
                // A base outside corlib ends the search, so the recursion below only walks corlib
                // types.
                if (!baseType.DefinitionAssembly.IsCorLib2())
                    return false;

                UTF8String name, namespaceOfBaseType;
                if (baseType is TypeRef typeRef)
                {
                    name = typeRef.Name;
                    namespaceOfBaseType = typeRef.Namespace;
                }
                else if (baseType is TypeDef typeDef)
                {
                    name = typeDef.Name;
                    namespaceOfBaseType = typeDef.Namespace;
                }
                else return false;

                // For example, a base of System.ValueType passes on the name check without any
                // resolution. Any other corlib base is resolved, and its own base is tested
                // recursively.
                if ((!namespaceOfBaseType.EqualsSystem() || !name.EqualsEnumOrValueType())
                 && (reader.Resolve(baseType, out _, false, true) is not TypeDef typeDef2
                 || !IsValueType(typeDef2.BaseType, typeDef2, ref reader)))
                    return false;
            }

            return !type.DefinitionAssembly.IsCorLib2() || !type.Namespace.EqualsSystem() || !type.Name.EqualsEnumOrValueType();
        }

        /// <summary>
        /// Returns the TypeDef for a reference, creating a new TypeDefUser when it does not
        /// resolve; createdNew is true only in that case. A nested reference first gets its
        /// declaring type the same way, unless the declaringType argument already matches it. With
        /// isCreatingType, any pending placeholder for the type is taken over and placed in a
        /// nested list or the module's type list. Otherwise the type is registered in the pending
        /// table, or the entry already there is reused, and reported through pendingTypeResult.
        /// </summary>
        private TypeDef GetOrCreateType(TypeRef type, Position typeSigPosition, out bool createdNew, out PendingTypeDef? pendingTypeResult, bool isCreatingType = false, TypeDef? declaringType = null)
        {
            pendingTypeResult = null;

            // Resolution does not throw here; a null result is what triggers creation.
            TypeDef typeDef = Resolve(type, false)!;
            if (createdNew = typeDef is null)
            {
                bool createdNewDeclType;
                // A TypeRef resolution scope marks a nested type.
                var declaringTypeRef = type.ResolutionScope as TypeRef;

                if (declaringTypeRef is not null)
                {
                    if (declaringType is not null)
                    {
                        var comparer = GetSigComparer();
                        if (comparer.Equals(declaringType, declaringTypeRef))
                            goto CommonCode;
                    }
                    declaringType = GetOrCreateType(declaringTypeRef, typeSigPosition, out createdNewDeclType, out _);
                }

            CommonCode:
                typeDef = new TypeDefUser(type.Namespace, type.Name, null!);
                if (declaringType is not null)
                    typeDef.DeclaringType2 = declaringType;

                var pendingTypes = merger.pendingTypeDefs;
                // The entry pairs the new TypeDef with the file and position, and is used to look
                // up a placeholder for the same type.
                PendingTypeDef pendingEntry = new(typeDef, tokenReader.FileName, typeSigPosition);

                if (isCreatingType)
                {
                    // GetAndRemove moves the placeholder out of the pending table, so later
                    // lookups no longer report this type as pending.
                    if (pendingTypes.GetAndRemove(pendingEntry, out var item))
                        typeDef = item.Value!;

                    // The lists below set the declaring type again and refuse a type that already
                    // has one.
                    typeDef.DeclaringType2 = null;

                    if (declaringType is not null)
                    {
                        // A pending declaring type receives the nested type through DeclaringType,
                        // which also adds it to that type's NestedTypes.
                        if (pendingTypes.TryGetValue(new(declaringType), out var item2))
                            typeDef.DeclaringType = item2.Value;
                        else
                            declaringType.NestedTypes.Add(typeDef);
                    }
                    else source.Types.Add(typeDef);
                }
                else
                {
                    // GetOrAdd returns true when an entry already existed. That entry's TypeDef is
                    // then used, so every reference shares one placeholder.
                    if (pendingTypes.GetOrAdd(pendingEntry, out var item))
                        typeDef = item.Value!;
                    pendingTypeResult = item ?? pendingEntry;

                    if (declaringType is not null)
                    {
                        // DeclaringType2 only records the link without adding the type to
                        // NestedTypes. The type joins a list when the isCreatingType branch places
                        // it.
                        if (pendingTypes.TryGetValue(new(declaringType), out var item2))
                            typeDef.DeclaringType = item2.Value;
                        else
                            typeDef.DeclaringType2 = declaringType;
                    }
                }
            }
            // Both paths end by assigning a row id in the target module, including for a type that
            // resolved.
            return UpdateRowId(typeDef)!;
        }

        /// <summary>
        /// Adds an exported type to the target module, or merges it into an entry with the same
        /// name and namespace. The search and the add happen under a lock on the module.
        /// </summary>
        private void ImportExportedType(ExportedTypeUser et)
        {
            ExportedType? existing = null;

            lock (source)
            {
                var name = et.TypeName;
                var @namespace = et.TypeNamespace;

                IList<ExportedType> exportedTypes = source.ExportedTypes;
                foreach (var et2 in exportedTypes)
                {
                    if (et2 is null)
                        continue;

                    if (NameComparerX.Equals(et2.TypeName, name)
                     && NameComparerX.Equals(et2.TypeNamespace, @namespace))
                    {
                        existing = et2;
                        break;
                    }
                }

                if (existing is null)
                    exportedTypes.Add(source.UpdateRowId(et));
            }

            // The merge happens after the module lock is released, under a lock on the existing
            // entry only. Attribute flags are OR-ed and Implementation is replaced by the new
            // value.
            if (existing is not null)
            {
                lock (existing)
                {
                    existing.Attributes |= et.Attributes;
                    existing.Implementation = et.Implementation;
                }
            }
        }

        /// <summary>
        /// Reads one constant and rejects any lookahead word left over after it.
        /// </summary>
        [SkipLocalsInit]
        private Constant ReadConstant(ITypeOrMethodDef? gpp, out ConstOrCAArgType type, out bool isPending, ReadConstantFlags flags = ReadConstantFlags.None)
        {
            NextWord next = default;
            var constant = ReadConstant(gpp, ref next, out type, out isPending, flags);
            if (next.HasValue)
                throw Error("Unexpected token after constant.", next.Position);
            return constant;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Constant ReadConstant(ITypeOrMethodDef? gpp, ref NextWord next, ReadConstantFlags flags = ReadConstantFlags.None)
            => ReadConstant(gpp, ref next, out _, out _, flags);

        /// <summary>
        /// Reads a type given either as a double-quoted reflection name, parsed with the default
        /// generic context, or as an IL type signature. The signature may be a plain type reference
        /// or a function pointer, and a signature result is converted to an ITypeDefOrRef.
        /// </summary>
        private ITypeDefOrRef ReadUserDefinedSubType()
        {
            NextWord next = NextWord.None;
            Position p;
            object? sig;
            if (tokenReader.Peek() == '"')
            {
                sig = TypeNameParser.ParseAsTypeSigReflection(source, tokenReader.ReadStringSpan(out p, false), asmRefFinder, GenericParamContextX.Default);
                if (sig is null)
                    Throw("Type signature expected for user-defined sub type. Reflection name permitted.", p);
            }
            else sig = ReadTypeSig(null, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
            return sig is ITypeDefOrRef defOrRef ? defOrRef : X.ToTypeDefOrRef2((TypeSig)sig!);
        }

        /// <summary>
        /// A class or valuetype keyword followed by a single quote switches to reflection type-name
        /// syntax. That name is resolved in the generic context of gpp: the type alone, or a method
        /// with its declaring type. Any other word is stored in next, so ReadTypeSig sees it as its
        /// first token and nothing read from the cursor is lost.
        /// </summary>
        private TypeSig ReadTypeSigOrReflection(ITypeOrMethodDef? gpp, ref NextWord next)
        {
            string? val = next.Read(ref tokenReader, out var p, out bool isSpan, false);
            if (val is not null && (val.Length != 0 | isSpan))
            {
                if (SEQ.GetClassOrValueTypeCode(val) != ClassOrValueTypeCode.Unknown
                 && tokenReader.Peek() == '\'')
                {
                    GenericParamContext genericCtx = gpp is null ? GenericParamContextX.Default :
                        gpp is TypeDef ? new((TypeDef)gpp) : new(((MethodDef)gpp).DeclaringType, (MethodDef)gpp);
                    var sig = TypeNameParser.ParseAsTypeSigReflection(source, tokenReader.ReadStringSpan(true), asmRefFinder, genericCtx);
                    if (sig is not null)
                        return sig;
                    Throw("Type signature expected. Reflection name permitted.", p);
                }
                next = new(val, isSpan, in p);
            }
            return ReadTypeSig(gpp, ref next, ReadTypeSigFlags.None, TypeDefKind.None);
        }

        /// <summary>
        /// Works like ReadTypeSigOrReflection but returns a type reference. When kind is set, the
        /// keyword must agree with it: a struct kind needs valuetype and any other kind needs
        /// class. A reflection result that is a TypeSpec is rejected. A TypeRef into the current
        /// scope is found or created, and a TypeDef from another module becomes a TypeRef in the
        /// target module. code reports the keyword seen, or Unknown.
        /// </summary>
        private ITypeDefOrRef ReadTypeRefOrReflection(out ClassOrValueTypeCode code, ref NextWord next, ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
        {
            GenericParamContext genericCtx = GenericParamContextX.Default;
            var val = next.Read(ref tokenReader, out var p, out var isSpan, false);
            if (val is not null && (val.Length != 0 | isSpan))
            {
                if ((code = SEQ.GetClassOrValueTypeCode(val)) != ClassOrValueTypeCode.Unknown)
                {
                    if (kind != TypeDefKind.None && ((kind & TypeDefKind.Struct) == 0) != (code is ClassOrValueTypeCode.Class))
                        Throw(code is not ClassOrValueTypeCode.Class ? "Class type signature expected. Reflection name permitted." : "Value type signature expected. Reflection name permitted.", p);

                    if (tokenReader.Peek() == '\'')
                    {
                        ITypeDefOrRef? typeDefOrRef = null;
                        if (TypeNameParser.ParseAsTypeSigReflection(source, tokenReader.ReadStringSpan(true), asmRefFinder, genericCtx) is not TypeDefOrRefSig sig
                         || (typeDefOrRef = sig.TypeDefOrRef) is TypeSpec)
                            Throw("Type reference expected. Reflection name permitted.", p);

                        if (typeDefOrRef is TypeRef typeRef)
                            typeDefOrRef = ResolveIfCurrentScope(typeRef, p);
                        else if (!ModuleEqualityComparerX.Equals(((TypeDef)typeDefOrRef!).Module, source,
                            AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version | AssemblyNameComparerFlags.PublicKeyToken | AssemblyNameComparerFlags.Culture, false))
                            typeDefOrRef = X.ToTypeRef((TypeDef)typeDefOrRef, source);

                        // ToTypeSig checks the type against kind here; its result is discarded.
                        if (kind != TypeDefKind.None)
                            ToTypeSig(typeDefOrRef, code, p, true, false, kind);

                        return typeDefOrRef!;
                    }
                }

                next = new(val, isSpan, in p);
            }
            else code = ClassOrValueTypeCode.Unknown;

            return ReadTypeRef(ref next, flags & ~ReadTypeRefFlags.AllowClassOrValueTypeSig, kind);
        }

        /// <summary>
        /// Reads a marshal type and rejects a trailing lookahead token.
        /// </summary>
        [SkipLocalsInit]
        private MarshalType ReadMarshalType()
        {
            NextWord next = NextWord.None;
            MarshalType marshalType = ReadMarshalType(ref next, false);
            return next.HasValue ? throw Error("Unexpected token.", next.Position) : marshalType;
        }

        /// <summary>
        /// Stores a constant on a field and sets HasDefault when there is one; null clears the
        /// constant without touching the flag. A null value takes its element type from the
        /// declared type after modifier and pinned wrappers are skipped, so a string field gets the
        /// string element type. With no declared type, the zero element type is used.
        /// </summary>
        [SkipLocalsInit]
        private static void SetConstant(FieldDef field, Constant? constant, TypeSig? constantType)
        {
            if (constant is not null)
            {
                field.Attributes |= FieldAttributes.HasDefault;
                if (constant.Value is null)
                {
                    TypeSig? typeSig = constantType;
                    while (typeSig is ModifierSig or PinnedSig)
                        typeSig = typeSig.Next;
                    constant.Type = typeSig is not null ? typeSig.ElementType : default;
                }
            }
            field.Constant = constant;
        }

        /// <summary>
        /// Same rules as the field overload, applied to a property.
        /// </summary>
        [SkipLocalsInit]
        private static void SetConstant(PropertyDef property, Constant? constant, TypeSig? constantType)
        {
            if (constant is not null)
            {
                property.Attributes |= PropertyAttributes.HasDefault;
                if (constant.Value is null)
                {
                    TypeSig? typeSig = constantType;
                    while (typeSig is ModifierSig or PinnedSig)
                        typeSig = typeSig.Next;
                    constant.Type = typeSig is not null ? typeSig.ElementType : default;
                }
            }
            property.Constant = constant;
        }

        /// <summary>
        /// Same rules as the field overload, applied to a parameter.
        /// </summary>
        [SkipLocalsInit]
        private static void SetConstant(ParamDef param, Constant? constant, TypeSig? constantType)
        {
            if (constant is not null)
            {
                param.Attributes |= ParamAttributes.HasDefault;
                if (constant.Value is null)
                {
                    TypeSig? typeSig = constantType;
                    while (typeSig is ModifierSig or PinnedSig)
                        typeSig = typeSig.Next;
                    constant.Type = typeSig is not null ? typeSig.ElementType : default;
                }
            }
            param.Constant = constant;
        }

        /// <summary>
        /// Reads the part of a .locals directive after the keyword: an optional init word, then '('
        /// with entries "[index] type name" separated by commas, then ')'. init reports whether the
        /// word was present. Entries are keyed and sorted by index, so the result is in index order
        /// whatever the source order, and a repeated index throws. If no '(' follows, an empty list
        /// is returned.
        /// </summary>
        private SortedList<uint, Local> ReadLocals(MethodDef method, ref NextWord next, out bool init)
        {
            init = false;
            ref IlTokenReader reader = ref tokenReader;
            SortedList<uint, Local> localSigTemp = [];
            Position position;
            bool isSpan;
            int c;
            string? word;

            // With no lookahead word, '(' goes straight to the list and end of input returns no
            // locals.
            if (!next.HasValue)
            {
                switch (c = reader.CompareRead('('))
                {
                    case IlTokenReader.CharsEqualResult: goto ReadLocalList;
                    case IlTokenReader.NoCharReadResult: goto EndLocals;
                    default: word = reader.ReadWordNoSkipWhite(out position, out isSpan); break;
                }
            }
            else word = next.Read(out position, out isSpan);

            if (word is null)
                goto EndLocals;

            // The word is compared as four packed characters, and a quoted span never matches. An
            // empty unquoted word means no word was present, and parsing continues with '('.
            if (word.Length != 4 || isSpan || ObmeLia.Memory.Unsafe.Get4Chars(word) != 32651548277211241)
            {
                if (word.Length != 0 || isSpan)
                {
                    word = "Local initialization span expected. Unexpected token.";
                    goto Throw;
                }
            }
            else init = true; // ".locals init" case

            if (reader.CompareRead('(') != IlTokenReader.CharsEqualResult)
                goto EndLocals;

        ReadLocalList:
            if ((c = reader.Read(out position)) != ')')
            {
                while (true)
                {
                    if (c != '[')
                    {
                        word = "Local indexer expected.";
                        goto Throw;
                    }

                    ParsingErrorCode errorCode = reader.TryReadInteger(out int index, out position);
                    if (errorCode is not ParsingErrorCode.NoError)
                    {
                        word = Number.GetErrorMessageInt(errorCode, "Local index", -4);
                        goto Throw;
                    }

                    if (reader.Read(out position) != ']')
                    {
                        word = "']' expected. Unclosed local indexer span.";
                        goto Throw;
                    }

                    // The type is read in the method's generic context and may be pinned or a
                    // function pointer.
                    TypeSig? typeSig = ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowPinned | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);

                    word = ReadDottedName(ref next, ref position, out _, NameOwnerCode.Local);

                    if (word is null)
                    {
                        word = "Name expected for local variable.";
                        goto Throw;
                    }

                    if (localSigTemp.ContainsKey((uint)index))
                    {
                        word = "Duplicate local index.";
                        goto Throw;
                    }

                    localSigTemp.Add((uint)index, new Local(typeSig!, word, index));

                    // Any token other than ',' ends the list, and that token must be ')'.
                    if ((c = reader.Read(out position)) != ',')
                        break;

                    c = reader.Read(out position);
                }

                // The message tells end of input apart from an unexpected token.
                if (c != ')')
                {
                    word = c == IlTokenReader.NoCharReadResult
                        ? "')' expected. Unclosed local list span."
                        : "Unexpected token in locals directive.";
                    goto Throw;
                }
            }

        EndLocals:
            return localSigTemp;

        Throw:
            throw Error(word!, position);
        }

        /// <summary>
        /// Finds an AssemblyRef in the module that matches the comparand on the parts that flags
        /// selects. When Version is not compared, the highest version among matches wins: with
        /// "Lib" 4.0 listed before "Lib" 6.0, 6.0 is taken, and in the reverse order 4.0 is
        /// rejected. When Version is compared, the last match wins. Null arguments or empty flags
        /// return null.
        /// </summary>
        [SkipLocalsInit]
        internal static AssemblyRef? GetCachedAssemblyRef(ModuleDef module, IAssembly comparand, AssemblyNameComparerFlags flags, ConcurrentDictionary<string, AssemblyRef>? asmRefCache = null)
        {
            AssemblyRef? retVal = null;
            if (module is not null && comparand is not null && flags != 0)
            {
                Version? bestVersion = null;

                string name;
                if ((flags & AssemblyNameComparerFlags.Name) != 0)
                {
                    name = comparand.Name!.ToComparableValue();
                    // A name-only lookup is answered from the cache before any scan.
                    if (flags == AssemblyNameComparerFlags.Name && asmRefCache != null && asmRefCache.TryGetValue(name, out retVal))
                        return retVal;
                }
                else name = string.Empty;

                // Parts not selected by flags are left null or zero and are never compared.
                Version? v = (flags & AssemblyNameComparerFlags.Version) != 0 ? comparand.Version : null;
                PublicKeyBase? k = (flags & AssemblyNameComparerFlags.PublicKeyToken) != 0 ? comparand.PublicKeyOrToken : null;
                UTF8String? c = (flags & AssemblyNameComparerFlags.Culture) != 0 ? comparand.Culture : null;
                AssemblyAttributes attrs = (flags & AssemblyNameComparerFlags.ContentType) != 0 ? comparand.Attributes & AssemblyAttributes.ContentType_Mask : 0;

                // Row tokens of the AssemblyRef table are probed in order until one does not
                // resolve, which ends the scan.
                for (uint resolutionToken = 0x23000001u; resolutionToken != 0x24000000u; resolutionToken++)
                {
                    if (module.ResolveToken(resolutionToken) is not AssemblyRef assemblyRef)
                        break;

                    // Every selected part must match. The final clause then applies the version
                    // rule that decides whether this match replaces the current choice.
                    if (((flags & AssemblyNameComparerFlags.Name) == 0 || AssemblyComparerX.NameEquals(assemblyRef.Name.ToComparableValue(), name))
                     && ((flags & AssemblyNameComparerFlags.Version) == 0 || AssemblyComparerX.VersionEquals(assemblyRef.Version, v))
                     && ((flags & AssemblyNameComparerFlags.PublicKeyToken) == 0 || AssemblyComparerX.TokenEquals(assemblyRef.PublicKeyOrToken, k))
                     && ((flags & AssemblyNameComparerFlags.Culture) == 0 || AssemblyComparerX.CultureEquals(assemblyRef.Culture, c))
                     && ((flags & AssemblyNameComparerFlags.ContentType) == 0 || (assemblyRef.Attributes & AssemblyAttributes.ContentType_Mask) == attrs)
                     && (bestVersion == null || (flags & AssemblyNameComparerFlags.Version) != 0
                     || (assemblyRef.Version != null && !AssemblyComparerX.VersionGT(bestVersion, assemblyRef.Version))))
                    {
                        retVal = assemblyRef;
                        bestVersion = assemblyRef.Version;
                    }
                }

                // GetOrAdd keeps the value of a concurrent writer that got there first, so all
                // callers receive the same reference.
                if (retVal != null && flags == AssemblyNameComparerFlags.Name && asmRefCache != null)
                    retVal = asmRefCache.GetOrAdd(name, retVal);
            }
            return retVal;
        }

        /// <summary>
        /// Reads a type reference and rejects a trailing lookahead token, naming that token in the
        /// message.
        /// </summary>
        [SkipLocalsInit]
        private ITypeDefOrRef ReadTypeRef(ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
        {
            NextWord next = default;
            ITypeDefOrRef result = ReadTypeRef(out _, ref next, flags, kind);

            if (next.HasValue)
                throw Error("Unexpected token: '" + next.Read(out Position p, out _) + "'.", p);

            return result;
        }

        private ITypeDefOrRef ReadTypeRef(ref NextWord next, ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
            => ReadTypeRef(out _, ref next, flags, kind);

        /// <summary>
        /// Walks nested references up to the outermost scope. A reference into the current module
        /// or assembly is found or created as a TypeDef there; any other reference is returned
        /// unchanged.
        /// </summary>
        [SkipLocalsInit]
        private ITypeDefOrRef ResolveIfCurrentScope(TypeRef type, Position typePos)
        {
            IResolutionScope scope = type.ResolutionScope;
            while (scope is TypeRef typeRef)
                scope = typeRef.ResolutionScope;

            return !IsCurrentScope((IScope)scope) ? type : GetOrCreateType(type, typePos, out _, out _);
        }

        /// <summary>
        ///     Returns <paramref name="type"/> unless <paramref name="scope"/> is the current module or assembly,
        ///     in which case the type is resolved or created in the current module.
        /// </summary>
        private ITypeDefOrRef ResolveIfCurrentScope(IScope scope, TypeRef type, Position typePos)
            => !IsCurrentScope(scope) ? type : GetOrCreateType(type, typePos, out _, out _);

        /// <summary>
        /// Compares a scope with the target: a ModuleDef against the module, an AssemblyRef against
        /// the module's assembly, and any other scope as a ModuleRef by full name, ignoring case.
        /// </summary>
        [SkipLocalsInit]
        private bool IsCurrentScope(IScope scope)
        {
            var s = scope.ScopeType;
            if (s == ScopeType.ModuleDef)
                return ModuleEqualityComparerX.Equals(source, (ModuleDef)scope, (SigComparerOptions)0xB03EE);
            else if (s == ScopeType.AssemblyRef)
                return AssemblyComparerX.Equals(source.Assembly, (IAssembly)scope, (SigComparerOptions)0xB03EE);
            return NameComparerX.EqualsIgnoreCase(((ModuleRef)scope).FullName, source.FullName);
        }

        /// <summary>
        /// The scope passes through a local copy, so the caller does not see the scope chosen by
        /// the ref overload.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TypeRef ReadTypeName(ref NextWord next, IResolutionScope? resolutionScope, bool allowCorLibNames)
            => ReadTypeName(ref next, ref resolutionScope, allowCorLibNames);

        /// <summary>
        /// Reads a type name into a TypeRef. With no scope given and allowCorLibNames set, IL
        /// keywords map to corlib types and resolutionScope is set to the corlib reference.
        /// Otherwise a dotted name is read: parts followed by '.' form the namespace and the last
        /// part is the name. Each '/' makes the type read so far the scope of the next nested name.
        /// </summary>
        [SkipLocalsInit]
        private TypeRef ReadTypeName(ref NextWord next, scoped ref IResolutionScope? resolutionScope, bool allowCorLibNames)
        {
            TypeRef? typeRef = null;
            ref IlTokenReader reader = ref tokenReader;

            Position position = reader.Position;
            IResolutionScope? saved;
            int num;
            bool isSpan;
            byte sizeOrExtend = 0; // 0: None, 1: Native, 2: Unsigned, 3: Native+Unsigned

            // A pending lookahead word is used as the first part instead of reading from the
            // cursor.
            string? n = next.HasValue ? next.Read(out position, out isSpan) : ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.None);
            // An empty unquoted name means no name was present.
            if (n is null || ((n.Length | (isSpan ? 1 : 0)) == 0))
            {
                n = "Type name expected.";
                goto Throw;
            }

            saved = resolutionScope;
            // Quoted names are never treated as keywords.
            if (!isSpan && KeywordX.TryParse(n, out Keyword key))
            {
                // A keyword is an error when an explicit scope was given or corlib names are not
                // allowed.
                if (saved is null && allowCorLibNames)
                {
                    var corLibTypes = this.corLibTypes;
                    CorLibTypeSig corLibSig;

                // Prefix keywords loop back here: "unsigned" sets bit 2, "native" sets 1, and each
                // base keyword accepts only certain states. "native unsigned int" reaches INT with
                // state 3 and gives UIntPtr; "unsigned int32" reaches INT32 with 2 and gives
                // UInt32. "unsigned native int" fails, because native requires state 0.
                Case:
                    switch (key)
                    {
                        case Keyword.VOID     when sizeOrExtend == 0: corLibSig = corLibTypes.Void;           break;
                        case Keyword.BOOL     when sizeOrExtend == 0: corLibSig = corLibTypes.Boolean;        break;
                        case Keyword.CHAR     when sizeOrExtend == 0: corLibSig = corLibTypes.Char;           break;
                        case Keyword.INT      when sizeOrExtend == 1: corLibSig = corLibTypes.IntPtr;         break;
                        case Keyword.INT      when sizeOrExtend == 3: corLibSig = corLibTypes.UIntPtr;        break;
                        case Keyword.UINT     when sizeOrExtend == 1: corLibSig = corLibTypes.UIntPtr;        break;
                        case Keyword.INT8     when sizeOrExtend == 0: corLibSig = corLibTypes.SByte;          break;
                        case Keyword.INT8     when sizeOrExtend == 2: corLibSig = corLibTypes.Byte;           break;
                        case Keyword.UINT8    when sizeOrExtend == 0: corLibSig = corLibTypes.Byte;           break;
                        case Keyword.INT16    when sizeOrExtend == 0: corLibSig = corLibTypes.Int16;          break;
                        case Keyword.INT16    when sizeOrExtend == 2: corLibSig = corLibTypes.UInt16;         break;
                        case Keyword.UINT16   when sizeOrExtend == 0: corLibSig = corLibTypes.UInt16;         break;
                        case Keyword.INT32    when sizeOrExtend == 0: corLibSig = corLibTypes.Int32;          break;
                        case Keyword.INT32    when sizeOrExtend == 2: corLibSig = corLibTypes.UInt32;         break;
                        case Keyword.UINT32   when sizeOrExtend == 0: corLibSig = corLibTypes.UInt32;         break;
                        case Keyword.INT64    when sizeOrExtend == 0: corLibSig = corLibTypes.Int64;          break;
                        case Keyword.INT64    when sizeOrExtend == 2: corLibSig = corLibTypes.UInt64;         break;
                        case Keyword.UINT64   when sizeOrExtend == 0: corLibSig = corLibTypes.UInt64;         break;
                        case Keyword.FLOAT32  when sizeOrExtend == 0: corLibSig = corLibTypes.Single;         break;
                        case Keyword.FLOAT64  when sizeOrExtend == 0: corLibSig = corLibTypes.Double;         break;
                        case Keyword.OBJECT   when sizeOrExtend == 0: corLibSig = corLibTypes.Object;         break;
                        case Keyword.STRING   when sizeOrExtend == 0: corLibSig = corLibTypes.String;         break;
                        case Keyword.TYPEDREF when sizeOrExtend == 0: corLibSig = corLibTypes.TypedReference; break;

                        case Keyword.UNSIGNED when (sizeOrExtend & 2) == 0: sizeOrExtend |= 2; goto NextKeyword;
                        case Keyword.NATIVE   when  sizeOrExtend == 0: sizeOrExtend = 1; goto NextKeyword;
                        default:
                            goto Error;
                    }

                    resolutionScope = corLibAsmRef;
                    // A corlib signature that wraps a TypeRef returns that reference. One that
                    // wraps a TypeDef gets a new TypeRef built from its namespace and name, with
                    // the corlib reference as scope.
                    var corLibType = ((TypeDefOrRefSig)corLibSig).TypeDefOrRef;
                    return corLibType as TypeRef ?? new TypeRefUser(source, ((TypeDef)corLibType).Namespace, ((TypeDef)corLibType).Name, resolutionScope);

                NextKeyword:
                    n = reader.ReadWord(out isSpan);
                    // A prefix must be followed by another unquoted keyword; anything else is
                    // reported as an unknown type.
                    if (n is null || n.Length == 0 | isSpan || !KeywordX.TryParse(n, out key))
                        goto Error;
                    goto Case;
                }
                goto Error;
            }

            StringBuilder? output = null;
            // The target module becomes the scope when none was given, and the assignment also
            // reaches the caller through the ref parameter.
            saved ??= (resolutionScope = source);
            while (true)
            {
                // A part followed directly by '.' belongs to the namespace, which accumulates with
                // dots in a cached StringBuilder. For example, "A.B.C/D" gives namespace "A.B" and
                // name C for the first TypeRef. After '/', D becomes a TypeRef whose scope is C.
                if ((num = reader.CompareReadNoSkipWhite('.')) == IlTokenReader.CharsEqualResult)
                {
                    if (output is null)
                        output = StringBuilderCache.Acquire(n.Length);
                    else if (output.Length != 0)
                        output.Append('.');
                    output.Append(n);
                }
                else
                {
                    // Namespace and name are interned through the string pool.
                    typeRef = new TypeRefUser(source, output is null ? UTF8String.Empty : UTF8StringPool.Intern(StringBuilderCache.GetStringAndRelease(ref output)), UTF8StringPool.Intern(n), saved);

                    // Any character other than '/' ends the name. A '/' is consumed, and another
                    // name must follow.
                    if (num != '/')
                        return typeRef;
                    reader.MoveNextNoSkipWhite();
                }

                if ((n = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.None)) is null)
                    break;
                if ((n.Length | (isSpan ? 1 : 0)) != 0)
                {
                    // Unquoted keywords and opcode names cannot be later parts of a type name.
                    if (!isSpan && (KeywordX.IsDefined(n) || OpCodeX.IsDefined(n)))
                        goto Error;
                    // The scope moves to the type just built only after '/'; after '.' it stays
                    // the same.
                    if (num != IlTokenReader.CharsEqualResult)
                        saved = typeRef;
                }
                else break;
            }
            n = "Type name expected.";

        Throw:
            throw Error(n, position);

        // The message depends on whether an "unsigned" or "native" prefix was read.
        Error:
            n = string.Format(sizeOrExtend == 0
                ? "Type reference expected. Unexpected keyword '{0}'."
                : "Unexpected keyword '{0}'. Type reference expected. Unknown type with 'unsigned' and/or 'native'.", n);
            goto Throw;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TypeSig ReadTypeSig(ITypeOrMethodDef? gpp, ref NextWord next, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags = ReadTypeSigFlags.None, TypeDefKind kind = TypeDefKind.None)
            => ReadTypeSig(gpp, ref next, out _, out _, out _, in methodGenParams, flags, kind);

        /// <summary>
        /// Reads "(" type ["," type]* ")" into a list in source order, and "()" gives an empty
        /// list. Types are read with VarNumOnly. next starts empty, is passed through each
        /// ReadTypeSig, and returns any lookahead to the caller.
        /// </summary>
        [SkipLocalsInit]
        private List<TypeSig> ReadMethodParamSig(ITypeOrMethodDef? gpp, out NextWord next)
        {
            ref IlTokenReader reader = ref tokenReader;
            if (reader.Read(out Position position) != '(')
                throw Error("Method parameters expected.", position);

            next = default;
            List<TypeSig> typeSigs = [];
            var c = reader.CompareRead(')');
            if (c != IlTokenReader.CharsEqualResult)
            {
                // End of input right after '(' is reported as an unclosed span.
                if (c != IlTokenReader.NoCharReadResult)
                {
                    TypeSig typeSig;
                    do
                    {
                        if ((typeSig = ReadTypeSig(gpp, ref next, ReadTypeSigFlags.VarNumOnly, TypeDefKind.None)) is null)
                            throw Error("Method parameter type signature expected.", position);
                        typeSigs.Add(typeSig);

                        c = reader.Read();
                    } while (c == ',');

                    if (c == ')')
                        return typeSigs;
                }

                throw Error(c == IlTokenReader.NoCharReadResult
                    ? "Unclosed method parameter signature span."
                    : "Unexpected token. Method parameter type signature expected. Unclosed method parameter signature span.", position);
            }

            return typeSigs;
        }

        /// <summary>
        /// Reads a dotted name and rejects a trailing lookahead token; the message names the owner
        /// kind given by code.
        /// </summary>
        private string? ReadDottedName(ref Position currentPos, out bool isSpan, NameOwnerCode code)
        {
            NextWord next = default;
            string? retVal = ReadDottedName(ref next, ref currentPos, out isSpan, code);
            if (next.HasValue)
                throw Error("Unexpected token after " + NameOwnerCodeX.GetName(code) + ": '" + next.Read(out Position p, out _) + "'.", p);
            return retVal;
        }

        /// <summary>
        /// These properties read shared state through merger, so every reader built over the same
        /// merger sees the same target module, resolvers, caches and data list.
        /// </summary>
        internal readonly ModuleDef source
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.source;
        }

        internal readonly AssemblyResolver asmResolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.asmResolver;
        }

        internal readonly Resolver resolver
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.resolver;
        }

        internal readonly AssemblyRefFinder asmRefFinder
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.asmRefFinder;
        }

        internal readonly AssemblyRef corLibAsmRef
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.corLibRef;
        }

        internal readonly CorLibTypes corLibTypes
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.corLibTypes;
        }

        internal readonly CorLibCache corLibCache
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.corLibCache;
        }

        internal readonly ConcurrentDictionary<string, AssemblyRef> asmRefCache
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.asmRefCache;
        }

        internal readonly ObmeLia.ConcurrentListBuilder<RvaData> rvaDatas
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => merger.rvaDatas;
        }

        /// <summary>
        /// debugType and overwrite are returned by ref, so assigning through them changes the
        /// merger for all of its readers.
        /// </summary>
        internal readonly ref DebugType debugType
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref merger.debugType;
        }

        internal readonly ref bool overwrite
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref merger.overwrite;
        }

        /// <summary>
        /// Each call creates a new comparer from a fixed option mask and the target module.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal readonly SigComparer GetSigComparer()
            => new((SigComparerOptions)0xB03EE, source);

        /// <summary>
        /// Errors are built as IlFormatException with the token reader's file name, so every
        /// message points at the file being parsed.
        /// </summary>
        internal void Throw(string message)
            => throw Error(message);

        internal void Throw(string message, in Position position)
            => throw Error(message, in position);

        internal void Throw(string message, Position position)
            => Throw(message, in position);

        internal IlFormatException Error(string message, in Position position)
            => new(message, in position, tokenReader.FileName);

        internal IlFormatException Error(string message, Position position)
            => Error(message, in position);

        /// <summary>
        /// All public constructors funnel into this one.
        /// </summary>
        private IlReader(IlTokenReader tokenReader, IlMerger merger)
        {
            this.merger = merger;
            this.tokenReader = tokenReader;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="ObmeLia.ILSupport.IlReader"/> struct.
        /// </summary>
        /// <param name="merger">The merger that holds the target module.</param>
        /// <exception cref="ArgumentNullException"><paramref name="merger"/> was <see langword="null"/>.</exception>
        public IlReader(IlMerger merger) : this(default, merger ?? throw global::Error.ArgumentNullException(nameof(merger))) { }

        /// <inheritdoc cref="ObmeLia.ILSupport.IlReader(ObmeLia.ILSupport.IlMerger)"/>
        /// <param name="source">The source module.</param>
        public IlReader(ModuleDef source) : this(default(IlTokenReader), new IlMerger(source ?? throw global::Error.ArgumentNullException(ThrowArg.source))) { }

        /// <inheritdoc cref="ObmeLia.ILSupport.IlReader(ObmeLia.ILSupport.IlMerger)"/>
        /// <inheritdoc cref="IlTokenReader(string?)" path="/param[@name='fileName']"/>
        public IlReader(IlMerger merger, string? fileName)
            : this(new(fileName), merger) { }

        /// <inheritdoc cref="ObmeLia.ILSupport.IlReader(ObmeLia.ILSupport.IlMerger)"/>
        /// <param name="source">The source module.</param>
        /// <inheritdoc cref="IlTokenReader(string?)" path="/param[@name='fileName']"/>
        public IlReader(ModuleDef source, string? fileName)
            : this(new IlTokenReader(fileName), new IlMerger(source)) { }

        /// <summary>
        /// Generic wrapper over the target module's UpdateRowId that keeps the static type of the
        /// row.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T? UpdateRowId<T>(T? tableRow) where T : IMDTokenProvider
            => (T?)source.UpdateRowId(tableRow!);

        /// <summary>
        /// Parses an optional '&lt;...&gt;' generic parameter list into genParams, which is cleared
        /// first. Before each name there may be a constraint list in parentheses, '+' or '-' for
        /// variance (only one of them), and '.ctor', 'class' and 'valuetype' (each at most once).
        /// Parameters are numbered 0, 1, 2 and so on in order. A quoted name may be a keyword; an
        /// unquoted keyword is rejected.
        /// </summary>
        [SkipLocalsInit]
        private void ReadGenParamsAsList(ref ListBuilder<GenericParam> genParams, ITypeOrMethodDef gpp)
        {
            ref IlTokenReader reader = ref tokenReader;

            const string
                TOKEN_MUST_CLOSE = "Must close generic scope.",
                TOKEN_MUST_CLOSE2 = "Must close generic parameter constraint scope.",
                TOKEN_DUP_VARATTR = "Duplicate variance attributes for generic parameter.",
                TOKEN_DUP_SPCON_ctor = "Duplicate special constraint, '.ctor', for generic parameter.",
                TOKEN_DUP_SPCON_vtype = "Duplicate special constraint, 'valuetype', for generic parameter.",
                TOKEN_DUP_SPCON_class = "Duplicate special constraint, 'class', for generic parameter.",
                TOKEN_EMPTY = "Empty generic parameters initialization. Generic parameter name expected.";

            ushort index = 0;
            GenericParamAttributes flags = 0;
            bool requiresIsUnmanaged = false;
            int c;
            bool isSpan;
            string? kw;
            Position pos;
            GenericParamUser gpUser;

            genParams.Clear();
            // Without '<' the method returns, leaving the list cleared and empty.
            if (reader.CompareRead('<') != IlTokenReader.CharsEqualResult)
                return;

            // Constraints are collected in a set that uses a signature comparer, so a constraint
            // type given twice is kept only once.
            HashSet<GenericParamConstraint> newConstraints = new(new SignatureEqualityComparer((SigComparerOptions)0xB03EE, source));

            while (true)
            {
                switch (reader.Peek(out pos))
                {
                    case IlTokenReader.NoCharReadResult:
                        kw = TOKEN_MUST_CLOSE;
                        goto Throw;

                    case '(':
                        reader.MoveNextNoSkipWhite();

                        do
                        {
                            // ReadTypeSig reports whether a constraint needs IsUnmanagedAttribute,
                            // and the flag stays set for the current parameter.
                            var sig = ReadTypeSig(gpp, out bool isUnmanaged, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None);
                            ITypeDefOrRef tdr = sig as ITypeDefOrRef ?? X.ToTypeDefOrRef2(sig);
                            requiresIsUnmanaged |= isUnmanaged;
                            newConstraints.Add(new GenericParamConstraintUser(tdr));
                            c = reader.Read(out pos);
                        } while (c == ',');

                        // After ')' the loop goes on reading prefixes for the same parameter.
                        if (c == ')')
                            continue;

                        kw = TOKEN_MUST_CLOSE2;
                        goto Throw;

                    case '+':
                        // The variance bits are checked as a group, so '+' after '-' also counts
                        // as a duplicate.
                        if ((flags & GenericParamAttributes.VarianceMask) != 0)
                            goto DupVarAttr;
                        reader.MoveNextNoSkipWhite();
                        flags |= GenericParamAttributes.Covariant;
                        continue;

                    case ',':
                        reader.MoveNextNoSkipWhite();
                        kw = null;
                        goto AddGenParam;

                    case '-':
                        if ((flags & GenericParamAttributes.VarianceMask) != 0)
                            goto DupVarAttr;
                        reader.MoveNextNoSkipWhite();
                        flags |= GenericParamAttributes.Contravariant;
                        continue;

                    case '.': // Special name detected
                        reader.MoveNextNoSkipWhite();
                        if ((kw = reader.ReadWordNoSkipWhite(out isSpan)) is null)
                        {
                            kw = "Unexpected token: '.'.";
                            goto Throw;
                        }
                        // The word after '.' is compared as four packed characters; any other word
                        // is taken as the parameter name.
                        if (kw.Length != 4 || isSpan || ObmeLia.Memory.Unsafe.Get4Chars(kw) != 32088624093986915)
                            goto CheckQuoted;
                        if ((flags & GenericParamAttributes.DefaultConstructorConstraint) == 0)
                        {
                            flags |= GenericParamAttributes.DefaultConstructorConstraint;
                            continue;
                        }
                        kw = TOKEN_DUP_SPCON_ctor;
                        goto Throw;

                    case 'c':
                        kw = reader.ReadWordNoSkipWhite();
                        // A word starting with 'c' that is not the keyword is a parameter name. It
                        // is checked against keywords but is not treated as quoted; the 'v' case
                        // below works the same way.
                        if (!SEQ.@class(kw))
                            goto CheckKeyword;
                        if ((flags & GenericParamAttributes.ReferenceTypeConstraint) == 0)
                        {
                            flags |= GenericParamAttributes.ReferenceTypeConstraint;
                            continue;
                        }
                        kw = TOKEN_DUP_SPCON_class;
                        goto Throw;

                    case 'v':
                        kw = reader.ReadWordNoSkipWhite();
                        if (!SEQ.valuetype(kw))
                            goto CheckKeyword;
                        if ((flags & GenericParamAttributes.NotNullableValueTypeConstraint) == 0)
                        {
                            flags |= GenericParamAttributes.NotNullableValueTypeConstraint;
                            continue;
                        }
                        kw = TOKEN_DUP_SPCON_vtype;
                        goto Throw;

                    case '>':
                        // A '>' where a name is expected is an error. Right after '<' it means the
                        // list is empty; elsewhere a name is missing.
                        kw = index != 0 ? "Generic parameter name expected." : TOKEN_EMPTY;
                        goto Throw;

                    default:
                        if ((kw = reader.ReadWord(out pos, out isSpan)) is null)
                        {
                            kw = "Generic parameter name expected.";
                            goto Throw;
                        }
                        if ((kw.Length | (isSpan ? 1 : 0)) == 0)
                        {
                            kw = "Unexpected token. Generic parameter name expected.";
                            goto Throw;
                        }
                        goto CheckQuoted;
                }

            CheckQuoted:
                if (isSpan)
                    goto AddGenParam;

            CheckKeyword:
                if (KeywordX.IsDefined(kw))
                {
                    kw = "Unexpected keyword. Generic parameter name expected.";
                    goto Throw;
                }

            // The flags gathered from the prefixes go to this parameter. Constraints move from the
            // set to the parameter, and the set is cleared for the next one.
            AddGenParam:
                genParams.Add(gpUser = new GenericParamUser(index, flags, UTF8StringPool.Intern(kw)));

                if (newConstraints.Count != 0)
                {
                    var constraints = gpUser.GenericParamConstraints;
                    if (constraints is not null)
                    {
                        // A lazy constraint list is filled under its own lock.
                        if (constraints is LazyList<GenericParamConstraint> lz)
                        {
                            object @lock = lz;
                            Monitor.Enter(@lock);
                            try
                            {
                                foreach (var gpc in newConstraints)
                                    lz.Add(gpc);
                            }
                            finally { Monitor.Exit(@lock); }
                        }
                        else
                        {
                            foreach (var gpc in newConstraints)
                                constraints.Add(gpc);
                        }
                    }
                    newConstraints.Clear();
                }

                if (requiresIsUnmanaged)
                {
                    // One IsUnmanagedAttribute is attached to the parameter when any of its
                    // constraints asked for it, and the flag is reset for the next parameter.
                    AddCustomAttribute(new CustomAttribute(corLibCache.GetIsUnmanagedAttributeCtor(ref this, true)),
                        source, gpUser.CustomAttributes, gpUser.Module, gpp, ref this);

                    requiresIsUnmanaged = false;
                }

                // After a parameter, only ',' continues: the prefix flags reset and the number
                // increments. For example, "<+T, class U>" gives T as number 0, covariant, and U
                // as number 1 with the class constraint.
                if ((c = reader.Read(out pos)) != ',')
                    break;

                flags = 0;
                ++index;
            }

            // Anything other than '>' after a parameter leaves the list unclosed.
            if (c == '>')
                return;

            kw = TOKEN_MUST_CLOSE;
            goto Throw;

        DupVarAttr:
            kw = TOKEN_DUP_VARATTR;
        Throw:
            throw Error(kw!, pos);
        }
    }
}

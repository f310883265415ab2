using dnlib.DotNet;
using dnlib.DotNet.MD;
using dnlib.DotNet.Writer;
using dnlib.PE;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using AssemblyHashAlgorithm = dnlib.DotNet.AssemblyHashAlgorithm;
using CallingConvention = dnlib.DotNet.CallingConvention;
using EventAttributes = dnlib.DotNet.EventAttributes;
using FieldAttributes = dnlib.DotNet.FieldAttributes;
using MethodAttributes = dnlib.DotNet.MethodAttributes;
using MethodImplAttributes = dnlib.DotNet.MethodImplAttributes;
using PropertyAttributes = dnlib.DotNet.PropertyAttributes;
using TypeAttributes = dnlib.DotNet.TypeAttributes;

namespace ObmeLia.ILSupport
{
    public partial struct IlReader
    {
        /// <summary>
        /// Where a '.custom' goes instead of the owner of the scope: the field just declared, or the
        /// parameter or generic parameter a '.param' named. Any other directive resets it.
        /// </summary>
        private CustomAttributeCollection? caTarget;

        /// <summary>
        /// The ilasm words of the security actions, in the order of their values from 1 on.
        /// </summary>
        private static readonly string[] securityActions = ["request", "demand", "assert", "deny", "permitonly", "linkcheck", "inheritcheck", "reqmin", "reqopt", "reqrefuse", "prejitgrant", "prejitdeny", "noncasdemand", "noncaslinkdemand", "noncasinheritance"];

        /// <summary>
        /// Reads the declarations of a file up to its end, or, for a class (type), of the class body up
        /// to and including its '}'. Methods and fields outside a class go to the global type.
        /// </summary>
        [SkipLocalsInit]
        internal void ReadDeclarations(TypeDef? type)
        {
            ref IlTokenReader reader = ref tokenReader;
            TypeDef owner = type ?? source.GlobalType;
            Position position;
            int c;

            while ((c = reader.Read(out position)) == '.')
            {
                string? directive = reader.ReadWordNoSkipWhite(out bool isSpan);
                if (directive != "custom")
                    caTarget = null;

                switch (isSpan ? null : directive)
                {
                    // What a class or method body names last is no target outside it.
                    case "class": ReadClass(type); caTarget = null; continue;
                    case "method": ReadMethod(owner, position); caTarget = null; continue;
                    case "field": caTarget = ReadField(owner).CustomAttributes; continue;
                    case "data": ReadData(); continue;
                    case "custom": ReadCustom(type, caTarget ?? (type is null ? source.CustomAttributes : type.CustomAttributes)); continue;
                }

                if (type is not null)
                {
                    switch (isSpan ? null : directive)
                    {
                        case "property": ReadProperty(type); continue;
                        case "event": ReadEvent(type); continue;
                        case "override": ReadOverride(type, null); continue;
                        case "permissionset":
                            AddDeclSec(ReadPermissionSet(), source, type.DeclSecurities, ref this);
                            type.Attributes |= TypeAttributes.HasSecurity;
                            continue;
                        case "pack": type.PackingSize = (ushort)ReadHeaderValue("Packing size", ushort.MaxValue); continue;
                        case "size": type.ClassSize = (uint)ReadHeaderValue("Class size", uint.MaxValue); continue;
                        case "param":
                            if (reader.ReadWord(out position) != "type")
                                throw Error("'type' expected. Class generic parameter expected. Expected format: .param type [index] | .param type name", position);
                            caTarget = ReadGenericParamTarget(type.GenericParameters).CustomAttributes;
                            continue;
                    }
                }
                else
                {
                    ModuleWriterOptionsBase? options = merger.writerOptions;
                    switch (isSpan ? null : directive)
                    {
                        case "assembly": ReadAssemblyDecl(); continue;
                        case "module": ReadModuleDecl(); continue;
                        case "subsystem":
                            var subsystem = (Subsystem)ReadHeaderValue("Subsystem", ushort.MaxValue);
                            if (options is not null)
                                options.PEHeadersOptions.Subsystem = subsystem;
                            continue;
                        case "corflags":
                            var flags = (ComImageFlags)ReadHeaderValue("Runtime header flags", uint.MaxValue);
                            if (options is not null)
                                options.Cor20HeaderOptions.Flags = flags;
                            continue;
                        case "imagebase":
                            ulong imageBase = ReadHeaderValue("Image base", ulong.MaxValue);
                            if (options is not null)
                                options.PEHeadersOptions.ImageBase = imageBase;
                            continue;
                        case "stackreserve":
                            ulong stackReserve = ReadHeaderValue("Stack reserve", ulong.MaxValue);
                            if (options is not null)
                                options.PEHeadersOptions.SizeOfStackReserve = stackReserve;
                            continue;
                        case "file":
                            if (reader.ReadWord(out isSpan) != "alignment" || isSpan)
                                break;
                            var alignment = (uint)ReadHeaderValue("File alignment", uint.MaxValue);
                            if (options is not null)
                                options.PEHeadersOptions.FileAlignment = alignment;
                            continue;
                    }
                }

                throw Error("Unsupported directive: '." + directive + "'.", position);
            }

            if (type is not null ? c != '}' : c != IlTokenReader.NoCharReadResult)
                throw Error(c == IlTokenReader.NoCharReadResult ? "'}' expected. Unclosed class body." : "Unexpected token. Directive expected.", position);
        }

        /// <summary>
        /// Reads an unsigned number of the header directives, which may not exceed max.
        /// </summary>
        private ulong ReadHeaderValue(string what, ulong max)
        {
            ParsingErrorCode errorCode = tokenReader.TryReadInteger(out ulong value, out Position position);
            if (errorCode == ParsingErrorCode.NoError && value > max)
                errorCode = ParsingErrorCode.Overflow;
            if (errorCode != ParsingErrorCode.NoError)
                throw Error(Number.GetErrorMessageInt(errorCode, what, (sbyte)(max == ulong.MaxValue ? 8 : max == uint.MaxValue ? 4 : 2)), position);
            return value;
        }

        /// <summary>
        /// Reads a '.class' declaration: its flags, name, generic parameters, 'extends', 'implements'
        /// and body. A class that already exists is merged into; its flags and base type change only
        /// with overwrite. declaringType is the enclosing class of a nested one. '.class extern'
        /// declares an exported type.
        /// </summary>
        [SkipLocalsInit]
        private void ReadClass(TypeDef? declaringType)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            TypeAttributes flags = 0;
            Position position;
            string? word;
            bool isSpan;

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                switch (word)
                {
                    case "extern" when flags == 0: ReadExportedType(); return;
                    case "public": flags = flags & ~TypeAttributes.VisibilityMask | TypeAttributes.Public; continue;
                    case "private": flags &= ~TypeAttributes.VisibilityMask; continue;
                    case "nested":
                        flags = flags & ~TypeAttributes.VisibilityMask | ReadNestedVisibility();
                        continue;
                    case "auto": flags &= ~TypeAttributes.LayoutMask; continue;
                    case "sequential": flags = flags & ~TypeAttributes.LayoutMask | TypeAttributes.SequentialLayout; continue;
                    case "explicit": flags = flags & ~TypeAttributes.LayoutMask | TypeAttributes.ExplicitLayout; continue;
                    case "ansi": flags &= ~TypeAttributes.StringFormatMask; continue;
                    case "unicode": flags = flags & ~TypeAttributes.StringFormatMask | TypeAttributes.UnicodeClass; continue;
                    case "autochar": flags = flags & ~TypeAttributes.StringFormatMask | TypeAttributes.AutoClass; continue;
                    case "interface": flags |= TypeAttributes.Interface | TypeAttributes.Abstract; continue;
                    case "abstract": flags |= TypeAttributes.Abstract; continue;
                    case "sealed": flags |= TypeAttributes.Sealed; continue;
                    case "serializable": flags |= TypeAttributes.Serializable; continue;
                    case "beforefieldinit": flags |= TypeAttributes.BeforeFieldInit; continue;
                    case "specialname": flags |= TypeAttributes.SpecialName; continue;
                    case "rtspecialname": flags |= TypeAttributes.RTSpecialName; continue;
                    case "import": flags |= TypeAttributes.Import; continue;
                    case "windowsruntime": flags |= TypeAttributes.WindowsRuntime; continue;
                }
                break;
            }

            if (word is null || (word.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Type.GetError(), position);
            next = new(word, isSpan, in position);
            TypeRef typeRef = ReadTypeName(ref next, declaringType is null ? null : declaringType.ToTypeRef(source), false);
            TypeDef type = GetOrCreateType(typeRef, position, out bool createdNew, out _, true, declaringType);
            if (createdNew)
            {
                // The module's find cache, when enabled, does not see types added after it was built.
                source.ResetTypeDefFindCache();
            }
            if (createdNew || overwrite)
                type.Attributes = flags;

            ListBuilder<GenericParam> genParams = default;
            try
            {
                ReadGenParamsAsList(ref genParams, type);
                if (MergeGenParams(ref genParams, type.GenericParameters, type, createdNew) is string message)
                    throw Error(message, position);
            }
            finally { genParams.Dispose(); }

            while ((word = next.Read(ref reader, out position, out isSpan)) is not null && !isSpan)
            {
                if (word == "extends")
                {
                    var baseType = X.ToTypeDefOrRef(ReadTypeSig(type, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None), source);
                    if (createdNew || overwrite || type.BaseType is null)
                        type.BaseType = baseType;
                }
                else if (word == "implements")
                {
                    var comparer = GetSigComparer();
                    do
                    {
                        var iface = X.ToTypeDefOrRef(ReadTypeSig(type, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None), source);
                        foreach (var impl in type.Interfaces)
                        {
                            if (impl is not null && comparer.Equals(impl.Interface, iface))
                                goto Next;
                        }
                        type.Interfaces.Add(UpdateRowId(new InterfaceImplUser(iface))!);
                    Next: { }
                    } while (!next.HasValue && reader.CompareRead(',') == IlTokenReader.CharsEqualResult);
                }
                else break;
            }

            if (word is null || (word.Length | (isSpan ? 1 : 0)) != 0 || reader.Read(out position) != '{')
                throw Error("'{' expected. Class body expected.", position);
            ReadDeclarations(type);
        }

        /// <summary>
        /// Reads the word after 'nested': public, private, family, assembly, famandassem or famorassem.
        /// </summary>
        private TypeAttributes ReadNestedVisibility()
        {
            switch (tokenReader.ReadWord(out Position position))
            {
                case "public": return TypeAttributes.NestedPublic;
                case "private": return TypeAttributes.NestedPrivate;
                case "family": return TypeAttributes.NestedFamily;
                case "assembly": return TypeAttributes.NestedAssembly;
                case "famandassem": return TypeAttributes.NestedFamANDAssem;
                case "famorassem": return TypeAttributes.NestedFamORAssem;
            }
            throw Error("Nested type visibility expected after 'nested'.", position);
        }

        /// <summary>
        /// Reads '.class extern' flags, name and a body of '.assembly extern name', '.class extern name'
        /// (the enclosing exported type) and '.custom', and adds the exported type to the module.
        /// </summary>
        [SkipLocalsInit]
        private void ReadExportedType()
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            TypeAttributes flags = 0;
            Position position;
            string? word;
            bool isSpan;

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                switch (word)
                {
                    case "public": flags = flags & ~TypeAttributes.VisibilityMask | TypeAttributes.Public; continue;
                    case "private": flags &= ~TypeAttributes.VisibilityMask; continue;
                    case "forwarder": flags |= TypeAttributes.Forwarder; continue;
                    case "nested": flags = flags & ~TypeAttributes.VisibilityMask | ReadNestedVisibility(); continue;
                }
                break;
            }

            if (word is null || (word.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Type.GetError(), position);
            next = new(word, isSpan, in position);
            TypeRef name = ReadTypeName(ref next, null, false);
            var et = new ExportedTypeUser(source, 0, name.Namespace, name.Name, flags, null);

            if (reader.Read(out position) != '{')
                throw Error("'{' expected. Exported type body expected.", position);
            int c;
            while ((c = reader.Read(out position)) == '.')
            {
                switch (reader.ReadWordNoSkipWhite(out isSpan))
                {
                    case "assembly" when reader.ReadWord() == "extern":
                        string? asmName = ReadDottedName(ref position, out isSpan, NameOwnerCode.TypeResolutionScope);
                        if (asmName is null || (asmName.Length | (isSpan ? 1 : 0)) == 0)
                            throw Error("Assembly name expected.", position);
                        et.Implementation = GetCachedAssemblyRef(source, new AssemblyRefUser(asmName), AssemblyNameComparerFlags.Name, asmRefCache)
                            ?? asmRefCache.GetOrAdd(NameComparerX.ToComparableValue(asmName), UpdateRowId(new AssemblyRefUser(asmName))!);
                        continue;

                    case "class" when reader.ReadWord() == "extern":
                        TypeRef outer = ReadTypeName(ref next, null, false);
                        foreach (var other in source.ExportedTypes)
                        {
                            if (other is not null && NameComparerX.Equals(other.TypeName, outer.Name) && NameComparerX.Equals(other.TypeNamespace, outer.Namespace))
                                et.Implementation = other;
                        }
                        if (et.Implementation is null)
                            throw Error("Exported type not found. Name: '" + outer.FullName + "'", position);
                        continue;

                    case "custom":
                        ReadCustom(null, et.CustomAttributes);
                        continue;
                }
                throw Error("Unsupported directive in exported type body.", position);
            }

            if (c != '}')
                throw Error("'}' expected. Unclosed exported type body.", position);
            if (et.Implementation is null)
                throw Error("'.assembly extern' or '.class extern' expected in exported type body.", position);
            ImportExportedType(et);
        }

        /// <summary>
        /// Reads a '.field' declaration: an optional '[offset]', flags ('marshal(...)' among them),
        /// type, name, 'at label' and '= constant'. A field that already exists in type is merged
        /// into, one an earlier reference left pending is taken over. Returns the field.
        /// </summary>
        [SkipLocalsInit]
        private FieldDef ReadField(TypeDef type)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            FieldAttributes flags = 0;
            MarshalType? marshalType = null;
            Position position;
            uint? offset = null;
            string? word, label = null;
            bool isSpan;
            int access;

            if (reader.CompareRead('[') == IlTokenReader.CharsEqualResult)
            {
                ParsingErrorCode errorCode = reader.TryReadInteger(out uint value, out position);
                if (errorCode != ParsingErrorCode.NoError || reader.Read(out position) != ']')
                    throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Field offset", 4) : "']' expected. Unclosed field offset.", position);
                offset = value;
            }

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                if ((access = GetMemberAccess(word)) >= 0)
                {
                    flags = flags & ~FieldAttributes.FieldAccessMask | (FieldAttributes)access;
                    continue;
                }
                switch (word)
                {
                    case "static": flags |= FieldAttributes.Static; continue;
                    case "initonly": flags |= FieldAttributes.InitOnly; continue;
                    case "literal": flags |= FieldAttributes.Literal; continue;
                    case "notserialized": flags |= FieldAttributes.NotSerialized; continue;
                    case "specialname": flags |= FieldAttributes.SpecialName; continue;
                    case "rtspecialname": flags |= FieldAttributes.RTSpecialName; continue;
                    case "marshal":
                        marshalType = ReadMarshalType();
                        flags |= FieldAttributes.HasFieldMarshal;
                        continue;
                }
                break;
            }

            if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                next = new(word, isSpan, in position);
            TypeSig fieldType = ReadTypeSig(type, ref next, ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
            string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Field);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Field.GetError(), position);
            Position fieldPos = position;

            if ((word = reader.ReadWord(out position, out isSpan)) == "at" && !isSpan)
            {
                if ((label = reader.ReadWord(out position, out isSpan)) is null || (label.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error("Data label expected after 'at'.", position);
            }
            else if (word is null || (word.Length | (isSpan ? 1 : 0)) != 0)
                throw Error("Unexpected token after field name.", position);

            var fieldSig = new FieldSig(fieldType);
            FieldDef? field = type.FindField(name, fieldSig, (SigComparerOptions)0x901E2, source);
            bool createdNew = field is null;
            if (field is null)
            {
                field = new FieldDefUser(UTF8StringPool.Intern(name), fieldSig, flags) { DeclaringType2 = type };
                if (merger.pendingFieldDefs.GetAndRemove(new PendingFieldDef(field, reader.FileName, in fieldPos), out var item))
                    (field = item.Value!).FieldSig = fieldSig;
                // The list sets the declaring type again and refuses a field that already has one.
                field.DeclaringType2 = null;
                type.Fields.Add(UpdateRowId(field)!);
            }

            if (createdNew || overwrite)
                field.Attributes = flags;
            if (offset is not null)
                field.FieldOffset = offset;
            if (marshalType is not null)
                field.MarshalType = marshalType;
            if (label is not null)
                merger.AddRvaDataRef(new RvaDataRef(label, field, reader.FileName, in position));
            if (reader.CompareRead('=') == IlTokenReader.CharsEqualResult)
                SetConstant(field, ReadConstant(type, out _, out _), fieldType);
            return field;
        }

        /// <summary>
        /// The member access of a field or method flag word, or -1 for another word.
        /// </summary>
        private static int GetMemberAccess(string word) => word switch
        {
            "privatescope" or "compilercontrolled" => 0,
            "private" => 1,
            "famandassem" => 2,
            "assembly" => 3,
            "family" => 4,
            "famorassem" => 5,
            "public" => 6,
            _ => -1
        };

        /// <summary>
        /// Reads a '.method' header: flags, calling convention, return type with its 'marshal(...)',
        /// name, generic parameters, parameters ('[in]', '[out]', '[opt]', type, 'marshal(...)',
        /// name) and implementation flags, then the '{' and the body. A method that already exists in
        /// type with the same name and signature is merged into; one an earlier reference left pending
        /// is taken over. A method without 'static' has this.
        /// </summary>
        [SkipLocalsInit]
        private void ReadMethod(TypeDef type, in Position methodPos)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            MethodAttributes flags = 0;
            MethodImplAttributes implFlags = 0;
            List<ParamDef> paramDefs = [];
            Position position;
            string? word;
            bool isSpan;
            int access;

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                if ((access = GetMemberAccess(word)) >= 0)
                {
                    flags = flags & ~MethodAttributes.MemberAccessMask | (MethodAttributes)access;
                    continue;
                }
                switch (word)
                {
                    case "static": flags |= MethodAttributes.Static; continue;
                    case "final": flags |= MethodAttributes.Final; continue;
                    case "virtual": flags |= MethodAttributes.Virtual; continue;
                    case "hidebysig": flags |= MethodAttributes.HideBySig; continue;
                    case "newslot": flags |= MethodAttributes.NewSlot; continue;
                    case "strict": flags |= MethodAttributes.CheckAccessOnOverride; continue;
                    case "abstract": flags |= MethodAttributes.Abstract; continue;
                    case "specialname": flags |= MethodAttributes.SpecialName; continue;
                    case "rtspecialname": flags |= MethodAttributes.RTSpecialName; continue;
                    case "reqsecobj": flags |= MethodAttributes.RequireSecObject; continue;
                    case "unmanagedexp": flags |= MethodAttributes.UnmanagedExport; continue;
                }
                break;
            }

            if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                next = new(word, isSpan, in position);
            CallingConvention callingConvention = ReadCallingConvention(ref next);
            if ((flags & MethodAttributes.Static) == 0)
                callingConvention |= CallingConvention.HasThis;

            ListBuilder<GenericParam> genParams = default;
            try
            {
                mvarNames = [];
                TypeSig retType = ReadTypeSig(type, ref next, out position, out _, out _, in genParams, ReadTypeSigFlags.ReadingMethodDef | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
                string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Method);
                if (name == "marshal" && !isSpan)
                {
                    paramDefs.Add(new ParamDefUser(UTF8String.Empty, 0, ParamAttributes.HasFieldMarshal) { MarshalType = ReadMarshalType() });
                    name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Method);
                }
                if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error(NameOwnerCode.Method.GetError(), position);

                ReadGenParamsAsList(ref genParams, type);
                if (mvarNames.Count != 0)
                    retType = ResolveGenericMVarNames(retType, in genParams);
                mvarNames = null;
                var paramTypes = ReadMethodParams(type, in genParams, paramDefs);

                while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
                {
                    switch (word)
                    {
                        case "cil": implFlags = implFlags & ~MethodImplAttributes.CodeTypeMask | MethodImplAttributes.IL; continue;
                        case "native": implFlags = implFlags & ~MethodImplAttributes.CodeTypeMask | MethodImplAttributes.Native; continue;
                        case "optil": implFlags = implFlags & ~MethodImplAttributes.CodeTypeMask | MethodImplAttributes.OPTIL; continue;
                        case "runtime": implFlags = implFlags & ~MethodImplAttributes.CodeTypeMask | MethodImplAttributes.Runtime; continue;
                        case "managed": implFlags &= ~MethodImplAttributes.Unmanaged; continue;
                        case "unmanaged": implFlags |= MethodImplAttributes.Unmanaged; continue;
                        case "forwardref": implFlags |= MethodImplAttributes.ForwardRef; continue;
                        case "preservesig": implFlags |= MethodImplAttributes.PreserveSig; continue;
                        case "internalcall": implFlags |= MethodImplAttributes.InternalCall; continue;
                        case "synchronized": implFlags |= MethodImplAttributes.Synchronized; continue;
                        case "noinlining": implFlags |= MethodImplAttributes.NoInlining; continue;
                        case "aggressiveinlining": implFlags |= MethodImplAttributes.AggressiveInlining; continue;
                        case "nooptimization": implFlags |= MethodImplAttributes.NoOptimization; continue;
                        case "aggressiveoptimization": implFlags |= MethodImplAttributes.AggressiveOptimization; continue;
                    }
                    break;
                }
                if (word is null || (word.Length | (isSpan ? 1 : 0)) != 0 || reader.Read(out position) != '{')
                    throw Error("'{' expected. Method body expected.", position);

                int genParamCount = genParams.count;
                var methodSig = new MethodSig(genParamCount != 0 ? callingConvention | CallingConvention.Generic : callingConvention, (uint)genParamCount, retType, paramTypes);
                MethodDef method = GetOrCreateMethod(type, name, methodSig, flags, paramTypes, true, out bool createdNew, methodPos, MethodSigCompareOptions.All);
                if (createdNew || overwrite)
                {
                    method.Attributes = flags;
                    method.ImplAttributes = implFlags;
                    method.MethodSig = methodSig;
                }
                if (MergeGenParams(ref genParams, method.GenericParameters, method, createdNew) is string message)
                    throw Error(message, methodPos);

                foreach (var paramDef in paramDefs)
                {
                    ParamDef target = GetOrCreateParamDef(method, paramDef.Sequence, out bool createdNewParam);
                    if (createdNewParam || createdNew || overwrite)
                    {
                        target.Name = paramDef.Name;
                        target.Attributes = paramDef.Attributes;
                        target.MarshalType = paramDef.MarshalType;
                    }
                }

                ReadMethodBody(method, createdNew, in methodPos);
            }
            finally { genParams.Dispose(); }
        }

        /// <summary>
        /// Reads the parameters of a method declaration in parentheses: '[in]', '[out]' and '[opt]',
        /// the type, 'marshal(...)' and the name, each of which but the type may be left out. Returns
        /// the types; a parameter with a name, flag or native type also gets a ParamDef in paramDefs.
        /// </summary>
        [SkipLocalsInit]
        private List<TypeSig> ReadMethodParams(TypeDef type, in ListBuilder<GenericParam> genParams, List<ParamDef> paramDefs)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            List<TypeSig> paramTypes = [];
            Position position;
            int c;

            if (reader.Read(out position) != '(')
                throw Error("Method parameters expected.", position);
            if (reader.CompareRead(')') == IlTokenReader.CharsEqualResult)
                return paramTypes;

            do
            {
                ParamAttributes flags = 0;
                MarshalType? marshalType = null;
                while (reader.CompareRead('[', out position) == IlTokenReader.CharsEqualResult)
                {
                    switch (reader.ReadWord(out position))
                    {
                        case "in": flags |= ParamAttributes.In; break;
                        case "out": flags |= ParamAttributes.Out; break;
                        case "opt": flags |= ParamAttributes.Optional; break;
                        default: throw Error("'in', 'out' or 'opt' expected in parameter flags.", position);
                    }
                    if (reader.Read(out position) != ']')
                        throw Error("']' expected. Unclosed parameter flags.", position);
                }

                paramTypes.Add(ReadTypeSig(type, ref next, out position, out _, out _, in genParams, ReadTypeSigFlags.ReadingMethodDef | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None));
                string? name = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.Parameter);
                if (name == "marshal" && !isSpan)
                {
                    marshalType = ReadMarshalType();
                    flags |= ParamAttributes.HasFieldMarshal;
                    name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Parameter);
                }
                if (name is null)
                    throw Error("')' expected. Unclosed method parameters.", position);
                if ((name.Length | (isSpan ? 1 : 0) | (int)flags) != 0)
                    paramDefs.Add(new ParamDefUser(UTF8StringPool.Intern(name), (ushort)paramTypes.Count, flags) { MarshalType = marshalType });
            } while ((c = reader.Read(out position)) == ',');

            if (c != ')')
                throw Error(c == IlTokenReader.NoCharReadResult ? "')' expected. Unclosed method parameters." : "Unexpected token in method parameters.", position);
            return paramTypes;
        }

        /// <summary>
        /// The ParamDef of method with the given sequence number (0 for the return value); a new one
        /// is added when the method has none.
        /// </summary>
        private ParamDef GetOrCreateParamDef(MethodDef method, ushort sequence, out bool createdNew)
        {
            createdNew = false;
            foreach (var paramDef in method.ParamDefs)
            {
                if (paramDef is not null && paramDef.Sequence == sequence)
                    return paramDef;
            }
            createdNew = true;
            ParamDef created = UpdateRowId(new ParamDefUser(UTF8String.Empty, sequence))!;
            method.ParamDefs.Add(created);
            return created;
        }

        /// <summary>
        /// Reads the generic parameter of a '.param type' directive, '[index]' or its name, among
        /// genParams.
        /// </summary>
        [SkipLocalsInit]
        private GenericParam ReadGenericParamTarget(IList<GenericParam> genParams)
        {
            ref IlTokenReader reader = ref tokenReader;
            Position position;
            ushort number = 0;
            string? name = null;

            if (reader.CompareRead('[', out position) == IlTokenReader.CharsEqualResult)
            {
                ParsingErrorCode errorCode = reader.TryReadInteger(out number, out position);
                if (errorCode != ParsingErrorCode.NoError || reader.Read(out position) != ']')
                    throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Generic parameter index", 2) : "']' expected. Unclosed generic parameter index.", position);
            }
            else if ((name = reader.ReadWord(out position, out bool isSpan)) is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.GenericParameter.GetError(), position);

            foreach (var gp in genParams)
            {
                if (gp is not null && (name is null ? gp.Number == number : NameComparerX.Equals(gp.Name, name)))
                    return gp;
            }
            throw Error("Generic parameter not found.", position);
        }

        /// <summary>
        /// Reads a '.property' declaration: flags, calling convention, type, name, parameter types,
        /// '= constant' and a body of '.get', '.set', '.other' and '.custom'. A property of type with
        /// the same name and signature is merged into.
        /// </summary>
        [SkipLocalsInit]
        private void ReadProperty(TypeDef type)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            PropertyAttributes flags = 0;
            Position position;
            string? word;
            bool isSpan;

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                if (word == "specialname")
                    flags |= PropertyAttributes.SpecialName;
                else if (word == "rtspecialname")
                    flags |= PropertyAttributes.RTSpecialName;
                else break;
            }

            if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                next = new(word, isSpan, in position);
            CallingConvention callingConvention = ReadCallingConvention(ref next);
            TypeSig propertyType = ReadTypeSig(type, ref next, ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
            string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Property);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Property.GetError(), position);
            var sig = new PropertySig((callingConvention & CallingConvention.HasThis) != 0, propertyType, ReadMethodParamSig(type, out next).ToArray());

            var comparer = GetSigComparer();
            PropertyDef? property = null;
            foreach (var other in type.Properties)
            {
                if (other is not null && NameComparerX.Equals(other.Name, name) && comparer.Equals(other.PropertySig, sig))
                    property = other;
            }
            if (property is null)
                type.Properties.Add(property = UpdateRowId(new PropertyDefUser(UTF8StringPool.Intern(name), sig, flags))!);
            else if (overwrite)
                property.Attributes = flags;

            if (reader.CompareRead('=') == IlTokenReader.CharsEqualResult)
                SetConstant(property, ReadConstant(type, out _, out _), propertyType);

            if (reader.Read(out position) != '{')
                throw Error("'{' expected. Property body expected.", position);
            int c;
            while ((c = reader.Read(out position)) == '.')
            {
                switch (reader.ReadWordNoSkipWhite(out isSpan))
                {
                    case "get": property.GetMethod = ReadAccessor(type); continue;
                    case "set": property.SetMethod = ReadAccessor(type); continue;
                    case "other": AddAccessor(property.OtherMethods, ReadAccessor(type)); continue;
                    case "custom": ReadCustom(type, property.CustomAttributes); continue;
                }
                throw Error("Unsupported directive in property body.", position);
            }
            if (c != '}')
                throw Error("'}' expected. Unclosed property body.", position);
        }

        /// <summary>
        /// Reads an '.event' declaration: flags, type, name and a body of '.addon', '.removeon',
        /// '.fire', '.other' and '.custom'. An event of type with the same name is merged into.
        /// </summary>
        [SkipLocalsInit]
        private void ReadEvent(TypeDef type)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            EventAttributes flags = 0;
            Position position;
            string? word;
            bool isSpan;

            while ((word = reader.ReadWord(out position, out isSpan)) is not null && !isSpan)
            {
                if (word == "specialname")
                    flags |= EventAttributes.SpecialName;
                else if (word == "rtspecialname")
                    flags |= EventAttributes.RTSpecialName;
                else break;
            }

            if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                next = new(word, isSpan, in position);
            var eventType = X.ToTypeDefOrRef(ReadTypeSig(type, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None), source);
            string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Event);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Event.GetError(), position);

            EventDef? @event = null;
            foreach (var other in type.Events)
            {
                if (other is not null && NameComparerX.Equals(other.Name, name))
                    @event = other;
            }
            if (@event is null)
                type.Events.Add(@event = UpdateRowId(new EventDefUser(UTF8StringPool.Intern(name), eventType, flags))!);
            else if (overwrite)
                (@event.Attributes, @event.EventType) = (flags, eventType);

            if (reader.Read(out position) != '{')
                throw Error("'{' expected. Event body expected.", position);
            int c;
            while ((c = reader.Read(out position)) == '.')
            {
                switch (reader.ReadWordNoSkipWhite(out isSpan))
                {
                    case "addon": @event.AddMethod = ReadAccessor(type); continue;
                    case "removeon": @event.RemoveMethod = ReadAccessor(type); continue;
                    case "fire": @event.InvokeMethod = ReadAccessor(type); continue;
                    case "other": AddAccessor(@event.OtherMethods, ReadAccessor(type)); continue;
                    case "custom": ReadCustom(type, @event.CustomAttributes); continue;
                }
                throw Error("Unsupported directive in event body.", position);
            }
            if (c != '}')
                throw Error("'}' expected. Unclosed event body.", position);
        }

        /// <summary>
        /// Reads the method reference of a property or event accessor, which must be a method of the
        /// target module; one not yet declared stays pending.
        /// </summary>
        private MethodDef ReadAccessor(TypeDef type)
        {
            NextWord next = default;
            var method = ReadMethodRef(type, ref next, out Position position);
            if (next.HasValue)
                throw Error("Unexpected token after accessor.", next.Position);
            return method as MethodDef ?? throw Error("Accessor must be a method of the target module.", position);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void AddAccessor(IList<MethodDef> methods, MethodDef method)
        {
            if (!methods.Contains(method))
                methods.Add(method);
        }

        /// <summary>
        /// Reads an '.override': 'type::name' or 'method' with a method reference names the overridden
        /// method; in a method body, body is that method, in a class 'with' and the method reference of
        /// the body follow. 'type::name' takes the signature of the body.
        /// </summary>
        [SkipLocalsInit]
        private void ReadOverride(TypeDef type, MethodDef? body)
        {
            ref IlTokenReader reader = ref tokenReader;
            ITypeOrMethodDef gpp = (ITypeOrMethodDef?)body ?? type;
            NextWord next = default;
            IMethod? declaration = null;
            ITypeDefOrRef? owner = null;
            string? name = null;

            string? word = reader.ReadWord(out Position position, out bool isSpan);
            if (word == "method" && !isSpan)
                declaration = ReadMethodRef(gpp, ref next, out position);
            else
            {
                if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                    next = new(word, isSpan, in position);
                owner = X.ToTypeDefOrRef(ReadTypeSig(gpp, ref next, out position, out _, out _, default, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None), source);
                if (next.HasValue || reader.Read(out position) != ':' || reader.CompareReadNoSkipWhite(':') != IlTokenReader.CharsEqualResult)
                    throw Error("'::' expected followed by the method name.", next.HasValue ? next.Position : position);
                if ((name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Method)) is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error(NameOwnerCode.Method.GetError(), position);
            }

            if (body is null)
            {
                if ((word = next.Read(ref reader, out position, out isSpan)) != "with" || isSpan)
                    throw Error("'with' expected followed by the overriding method.", position);
                if ((word = reader.ReadWord(out position, out isSpan)) is not null && (word.Length | (isSpan ? 1 : 0)) != 0 && (word != "method" || isSpan))
                    next = new(word, isSpan, in position);
                body = ReadMethodRef(type, ref next, out position) as MethodDef ?? throw Error("Overriding method must be a method of the target module.", position);
            }
            if (next.HasValue)
                throw Error("Unexpected token after method reference.", next.Position);

            var sig = body.MethodSig;
            declaration ??= owner is TypeDef ownerDef
                ? GetOrCreateMethod(ownerDef, name!, sig, MethodAttributes.PrivateScope, sig.Params, false, out _, position, MethodSigCompareOptions.All)
                : UpdateRowId(new MemberRefUser(source, UTF8StringPool.Intern(name!), sig, owner))!;
            if (declaration is not IMethodDefOrRef methodDeclaration)
                throw Error("Overridden method must not be a generic instance.", position);

            var comparer = GetSigComparer();
            foreach (var other in body.Overrides)
            {
                if (comparer.Equals(other.MethodDeclaration, methodDeclaration))
                    return;
            }
            body.Overrides.Add(new MethodOverride(body, methodDeclaration));
        }

        /// <summary>
        /// Reads a '.permissionset': the security action, '=' and either a blob, or '{' security
        /// attributes, each a type, '=' and '{' named arguments '}', separated by ',' '}'.
        /// </summary>
        [SkipLocalsInit]
        private DeclSecurity ReadPermissionSet()
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            string? word = reader.ReadWord(out Position position);
            int action = Array.IndexOf(securityActions, word) + 1;
            if (action == 0)
                throw Error("Security action expected.", position);
            if (reader.Read(out position) != '=')
                throw Error("'=' expected followed by the permission set.", position);
            if (reader.CompareRead('{') != IlTokenReader.CharsEqualResult)
                return new DeclSecurityUser((SecurityAction)action, DeclSecurityReader.Read(source, reader.ReadBlob()));

            List<SecurityAttribute> attributes = [];
            int c;
            do
            {
                var attributeType = ReadTypeRef(out _, ref next, ReadTypeRefFlags.AllowClassOrValueTypeSig, TypeDefKind.None);
                if (next.HasValue || reader.Read(out position) != '=' || reader.Read(out position) != '{')
                    throw Error("'= {' expected followed by the named arguments of the security attribute.", next.HasValue ? next.Position : position);
                ListBuilder<CANamedArgument> namedArgs = default;
                try
                {
                    bool isPending = false;
                    ReadCANamedArgs(ref namedArgs, null, ref next, ref isPending);
                    var attribute = new SecurityAttribute(attributeType);
                    namedArgs.AddTo(attribute.NamedArguments);
                    attributes.Add(attribute);
                }
                finally { namedArgs.Dispose(); }
            } while ((c = reader.Read(out position)) == ',');

            if (c != '}')
                throw Error("'}' expected. Unclosed permission set.", position);
            return new DeclSecurityUser((SecurityAction)action, attributes);
        }

        /// <summary>
        /// Reads '.assembly extern' or the module's own '.assembly' with its body of '.ver', '.publickey',
        /// '.hash algorithm', '.culture', '.custom' and '.permissionset'. A module without an assembly
        /// gets one; the name and identity of an existing one change only with overwrite.
        /// </summary>
        [SkipLocalsInit]
        private void ReadAssemblyDecl()
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            Position position = reader.Position;
            string? name = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.TypeResolutionScope);
            if (name == "extern" && !isSpan)
            {
                ReadExternAssembly();
                return;
            }
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error("Assembly name expected.", position);

            var asm = source.Assembly;
            bool createdNew = asm is null;
            if (asm is null)
                (asm = new AssemblyDefUser(UTF8StringPool.Intern(name))).Modules.Add(source);
            else if (overwrite)
                asm.Name = UTF8StringPool.Intern(name);
            bool setIdentity = createdNew || overwrite;

            if (reader.Read(out position) != '{')
                throw Error("'{' expected. Assembly body expected.", position);
            int c;
            while ((c = reader.Read(out position)) == '.')
            {
                switch (reader.ReadWordNoSkipWhite(out isSpan))
                {
                    case "ver":
                        var version = ReadVersion();
                        if (setIdentity)
                            asm.Version = version;
                        continue;

                    case "publickey":
                        if (reader.Read(out position) != '=')
                            throw Error("'=' expected followed by a byte array.", position);
                        var publicKey = new PublicKey(reader.ReadBlob());
                        if (setIdentity)
                        {
                            asm.PublicKey = publicKey;
                            asm.Attributes |= AssemblyAttributes.PublicKey;
                        }
                        continue;

                    case "hash":
                        if (reader.ReadWord(out position) != "algorithm")
                            throw Error("'algorithm' expected after '.hash'.", position);
                        var hashAlgorithm = (AssemblyHashAlgorithm)ReadHeaderValue("Hash algorithm", uint.MaxValue);
                        if (setIdentity)
                            asm.HashAlgorithm = hashAlgorithm;
                        continue;

                    case "culture":
                    case "locale":
                        string culture = reader.ReadStringSpan(out position) ?? throw Error("Quoted culture name expected.", position);
                        if (setIdentity)
                            asm.Culture = culture;
                        continue;

                    case "custom":
                        ReadCustom(null, asm.CustomAttributes);
                        continue;

                    case "permissionset":
                        AddDeclSec(ReadPermissionSet(), source, asm.DeclSecurities, ref this);
                        continue;
                }
                throw Error("Unsupported directive in assembly body.", position);
            }
            if (c != '}')
                throw Error("'}' expected. Unclosed assembly body.", position);
        }

        /// <summary>
        /// Reads '.module extern name', a module reference, or '.module name', which renames the
        /// module only with overwrite.
        /// </summary>
        [SkipLocalsInit]
        private void ReadModuleDecl()
        {
            NextWord next = default;
            Position position = tokenReader.Position;
            string? name = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.Module);
            bool isExtern = name == "extern" && !isSpan;
            if (isExtern)
                name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.Module);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Module.GetError(), position);

            if (isExtern)
                UpdateRowId(new ModuleRefUser(source, UTF8StringPool.Intern(name)));
            else if (overwrite)
                source.Name = UTF8StringPool.Intern(name);
        }

        /// <summary>
        /// Reads the declaration directives that stand in a method body: '.custom' (for the method, or
        /// the parameter the last '.param' named), '.param [n] = constant', '.param type', '.override',
        /// '.permissionset' and '.data'. Returns false for any other directive.
        /// </summary>
        [SkipLocalsInit]
        private bool TryReadMethodDirective(string directive, MethodDef method)
        {
            ref IlTokenReader reader = ref tokenReader;
            if (directive == "custom")
            {
                ReadCustom(method, caTarget ?? method.CustomAttributes);
                return true;
            }

            caTarget = null;
            switch (directive)
            {
                case "param":
                    if (reader.CompareRead('[') != IlTokenReader.CharsEqualResult)
                    {
                        if (reader.ReadWord(out Position pos) != "type")
                            throw Error("'[' or 'type' expected. Expected format: .param [index] | .param type [index] | .param type name", pos);
                        caTarget = ReadGenericParamTarget(method.GenericParameters).CustomAttributes;
                        return true;
                    }

                    ParsingErrorCode errorCode = reader.TryReadInteger(out ushort sequence, out Position p);
                    if (errorCode != ParsingErrorCode.NoError || reader.Read(out p) != ']')
                        throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Parameter index", 2) : "']' expected. Unclosed parameter index.", p);
                    var sig = method.MethodSig;
                    if (sequence > sig.Params.Count)
                        throw Error("Parameter index out of range.", p);
                    ParamDef paramDef = GetOrCreateParamDef(method, sequence, out _);
                    if (reader.CompareRead('=') == IlTokenReader.CharsEqualResult)
                        SetConstant(paramDef, ReadConstant(method, out _, out _), sequence == 0 ? sig.RetType : sig.Params[sequence - 1]);
                    caTarget = paramDef.CustomAttributes;
                    return true;

                case "override":
                    ReadOverride(method.DeclaringType, method);
                    return true;

                case "permissionset":
                    AddDeclSec(ReadPermissionSet(), source, method.DeclSecurities, ref this);
                    method.Attributes |= MethodAttributes.HasSecurity;
                    return true;

                case "data":
                    ReadData();
                    return true;
            }
            return false;
        }
    }
}

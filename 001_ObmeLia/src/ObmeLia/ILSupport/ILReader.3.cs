/*
 * Parses ILAsm-style source text into dnlib metadata and resolves the references it meets against
 * the module being merged. Each parse method takes the token reader by reference, consumes one
 * construct (a .line or .data directive, locals, generic parameters, a type name, a custom
 * attribute), and either builds dnlib objects or throws an ILFormatException carrying the position
 * and file name. The resolve methods map TypeRefs, MemberRefs, ExportedTypes and assembly
 * references to definitions, following type forwarders and, on request, consulting the merger's
 * pending type and method tables. The module, resolvers, caches and pending lists come from the
 * merger in the constructor, so items a reader records there reach the merger.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;

using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.Pdb;

namespace ObmeLia.ILSupport
{
    internal partial struct ILReader
    {
        private SequencePoint ReadLine()
        {
            ParsingErrorCode s;
            int sl, sc = 0, el = 0, ec = 0;
            NextWord next = default;
            string? message = null;
            Position position;

            // A ref local to the field, so every read below advances this reader's own token
            // position.
            ref ILTokenReader reader = ref this.reader;

            // .line <integer> ...
            if ((byte)(s = reader.TryReadInteger(out sl, out position)) != 0 || sl < 0)
            {
                // A read that succeeded but gave a negative number is reported as IntNeg;
                // otherwise the reader's own failure code picks the message. Every integer below
                // is checked the same way.
                message = Number.GetErrorMessageInt((byte)s == 0 ? ParsingErrorCode.IntNeg : s, "Start line of sequence point", -4);
            }
            else
            {
                // .line <integer> : <integer> ...
                if (reader.CompareRead(':', out position) == -2)
                {
                    if ((byte)(s = reader.TryReadInteger(out sc, out position)) != 0 || sc < 0)
                    {
                        message = Number.GetErrorMessageInt((byte)s == 0 ? ParsingErrorCode.IntNeg : s, "Start column of sequence point", -4);
                    }
                    // .line <integer> : <integer> : <integer> ...
                    else if (reader.CompareRead(':', out position) != -2)
                    {
                        // Only a start column was given: the point ends on the start line at
                        // column 65535.
                        el = sl;
                        ec = 65535;
                    }
                    else if ((byte)(s = reader.TryReadInteger(out el, out position)) != 0 || el < 0)
                    {
                        message = Number.GetErrorMessageInt((byte)s == 0 ? ParsingErrorCode.IntNeg : s, "End line of sequence point", -4);
                    }
                    // .line <integer> : <integer> : <integer> : <integer> ...
                    else if (reader.CompareRead(':', out position) != -2)
                    {
                        // An end line without an end column: the end column defaults to 65535.
                        ec = 65535;
                    }
                    else if ((byte)(s = reader.TryReadInteger(out ec, out position)) != 0 || ec < 0)
                    {
                        message = Number.GetErrorMessageInt((byte)s == 0 ? ParsingErrorCode.IntNeg : s, "End column of sequence point", -4);
                    }
                }
                else
                {
                    // No ':' after the start line: the point spans columns 0 through 65535 of that
                    // line.
                    sc = 0;
                    el = sl;
                    ec = 65535;
                }

                if (message == null)
                {
                    // .line ... '<dottedname>'
                    string? file = ReadDottedName(ref next, ref position, out bool isSpan, NameOwnerCode.Directive);
                    // The name counts when it is non-empty or came from a span, so an empty span
                    // is still a file name while an empty plain word is not.
                    if (file != null && ((uint)file.Length | (isSpan ? 1u : 0u)) != 0)
                    {
                        SequencePoint result = new SequencePoint(file.CreatePdbDocument())
                        {
                            StartLine = sl,
                            StartColumn = sc,
                            EndLine = el,
                            EndColumn = ec
                        };

                        return result;
                    }

                    message = "File name expected in line directive.";
                }
            }

            // Every failure path ends here, at the position of the last token read.
            throw Error(message!, position);
        }

        /// <summary>
        /// Parses a .data directive in one of three shapes: a single typed item, a braced list of
        /// items, or a named block 'name = item' or 'name = { item, ... }'. The items are read into
        /// an RvaData. A named block is registered in the merger's shared dictionary and in both
        /// lists; a second declaration of the same name is logged at the first declaration's file
        /// and position and then thrown at the current one. An unnamed block is passed to WriteTo
        /// with this reader's last block as the target, and a non-null result is an error text that
        /// is reported the same way.
        /// </summary>
        private void ReadData()
        {
            string? ret;
            RvaData data;
            Position position, dataPos;
            ref ILTokenReader reader = ref this.reader;

            // Item type code for the single-item forms; it stays 0 for the list forms.
            byte code = 0;
            int c;
            bool isList;

            // .data '{' ...
            if (reader.CompareRead('{', out position) == -2)
            {
                dataPos = position;
                data = new RvaData();
                isList = true;
            }
            else
            {
                // A null word means nothing follows the directive; an empty word means the next
                // token is not a word.
                ret = reader.ReadWord(out position);
                if (ret == null)
                {
                    throw Error("Empty .data directive.", position);
                }

                if (ret.Length == 0)
                {
                    throw Error("Unexpected token in data.", position);
                }

                dataPos = position;
                // A word that parses as an item type makes this an unnamed single item; any other
                // word is taken as the data name.
                if ((code = (byte)TryParseDataItemType(ret)) != 0)
                {
                    // .data ddItem
                    data = new RvaData();
                    isList = false;
                }
                else
                {
                    // .data <IDSTRING> '=' ...
                    if (reader.Read(out position) != '=')
                    {
                        throw Error("'=' expected followed by data declaration body. Data declaration body format: ddItem | '{' ddItem [ ',' ddItem ]* '}'", position);
                    }

                    // A named block keeps the file and the position after '=' so that a later
                    // duplicate can point back at it.
                    data = new RvaData(ret, reader.FileName, position);

                    // .data <IDSTRING> '=' '{' ...
                    if (reader.CompareRead('{') == -2)
                    {
                        isList = true;
                    }
                    else
                    {
                        ret = reader.ReadWord(out position);
                        // After 'name =' only a braced list or a single typed item may follow.
                        if (ret == null || ret.Length == 0 || (code = (byte)TryParseDataItemType(ret)) == 0)
                        {
                            throw Error("Data declaration body expected. Expected format: ddItem | '{' ddItem [ ',' ddItem ]* '}'", position);
                        }

                        isList = false;
                    }
                }
            }

            if (isList)
            {
                // An empty list '{ }' is accepted and leaves the block without items.
                if (reader.CompareRead('}', out position) != -2)
                {
                    do
                    {
                        // '{' ddItem [ ',' ddItem ]*
                        ReadDataItem(data, ConstOrCAArgType.Const);
                    }
                    while ((c = reader.CompareRead(',', out position)) == -2);

                    // '{' ddItem [ ',' ddItem ]* '}'
                    if (c != '}')
                    {
                        throw Error("Unexpected token. Unclosed data declaration item list.", position);
                    }

                    // CompareRead leaves a non-matching character unread, so the closing '}' that
                    // passed the check above is consumed here.
                    reader.MoveNextNoSkipWhite();
                }
            }
            else
            {
                // The single item uses the type code read earlier, cast to the argument type enum.
                ReadDataItem(data, (ConstOrCAArgType)code);
            }

            // This list belongs to this reader alone, while merger.rvaDatas and rvaDataDic are
            // shared by all readers of the merge.
            List<RvaData> rvaDatas = this.rvaDatas;
            int count = rvaDatas.Count;
            RvaData otherData;

            ret = data.Name;
            if (ret != null)
            {
                // GetOrAdd returns whichever instance is stored under the name, so reference
                // equality with data shows that this call inserted it; only then is the block
                // added to both lists.
                if ((object)(otherData = merger.rvaDataDic.GetOrAdd(ret, data)) == data)
                {
                    merger.rvaDatas.Add(data);
                    rvaDatas.Add(data);
                    return;
                }

                // Duplicate data.
                ret = "Duplicate data declaration. Data: '" + ret + "'";
            }
            else
            {
                // Find overwrited bytes.
                if (count == 0 || (ret = data.WriteTo(otherData = rvaDatas[count - 1])) == null)
                {
                    // There is nothing to check when this reader has no earlier block or WriteTo
                    // returns no message.
                    return;
                }

                // A conflict in unnamed data is reported at the start of that data rather than at
                // the last token read.
                position = dataPos;
            }

            // The error is first logged at the other block's file and position and then thrown at
            // the current one, so both places appear in the output.
            merger.logger.Error(ret, otherData.FileName, otherData.Position);
            throw Error(ret, position);
        }

        /// <summary>
        /// Reads the label form '{Label} to {Label}' of a try or handler block into a pair of
        /// labels with index -1. It returns false when the first token is not a word, so that the
        /// caller can parse another form. A missing first word, a missing 'to' or a missing end
        /// label throws, with a message chosen by isTry.
        /// </summary>
        private static bool ReadLabelRange(ref ILTokenReader reader, bool isTry, out IndexOrLabelBlock result)
        {
            string? start, end;
            string message;
            Position position;

            // {Label} ...
            start = reader.ReadWord(out position);
            if (start == null)
            {
                message = isTry ?
                    "Scope block or label range expected in .try directive. Expected format: \".try {ScopeBlock}\" | \".try {Label} to {Label}\"" :
                    "Scope block or label range for handler clause expected. Expected format: \"{ScopeBlock}\" | \"handler {Label} to {Label}\"";
            }
            else if (start.Length == 0)
            {
                result = default;
                return false;
            }
            else
            {
                // {Label} to ...
                end = reader.ReadWord(out position);
                if (end == null || end.Length == 0 || ((PinnedString)end)._2Chars != 0x006F_0074u) // "to"
                {
                    message = isTry ?
                        "'to' expected followed by end label in .try directive. Expected format: .try {Label} to {Label}" :
                        "'to' expected followed by end label for handler clause. Expected format: handler {Label} to {Label}";
                }
                else
                {
                    // {Label} to {Label}
                    end = reader.ReadWord(out position);
                    if (end != null && end.Length != 0)
                    {
                        result = new IndexOrLabelBlock(new Label(start, -1), new Label(end, -1));
                        return true;
                    }

                    message = isTry ?
                        "End label expected in .try directive. Expected format: .try {Label} to {Label}" :
                        "End label expected for handler clause. Expected format: handler {Label} to {Label}";
                }
            }

            throw new ILFormatException(message, position, reader.FileName);
        }

        /// <summary>
        /// Resolves an assembly reference through the shared AssemblyResolver, relative to this
        /// module. A hit is added to the resolver's cache and passed through the module's
        /// UpdateRowId before it is returned. A miss throws at the reader's current position, or
        /// returns null when throwOnError is false.
        /// </summary>
        internal AssemblyDef? Resolve(IAssembly asm, bool throwOnError = true)
        {
            AssemblyDef? result;

            AssemblyResolver asmResolver = this.asmResolver;
            ModuleDefMD module = this.module;

            if ((result = asmResolver.Resolve(asm, module)) != null)
            {
                asmResolver.AddToCache(result);
                return module.UpdateRowId(result);
            }

            if (throwOnError)
            {
                ref ILTokenReader reader = ref this.reader;
                throw new ILFormatException($"Assembly not found. Name: '{asm.FullName}'", reader.Position, reader.FileName);
            }

            return null;
        }

        internal TypeDef? Resolve(ITypeDefOrRef type, bool throwOnError = true)
            => Resolve(type, out _, throwOnError);

        /// <summary>
        /// Maps a type reference to its definition. A TypeDef is returned as it is, and a TypeSpec
        /// is first reduced to its ScopeType. A TypeRef that names a core library type is swapped
        /// for that CorLibTypeSig's TypeDefOrRef, which ends the search when it is a TypeDef. Every
        /// other case goes to the TypeRef overload, which is the only path that can set pending.
        /// </summary>
        internal TypeDef? Resolve(ITypeDefOrRef type, out bool pending, bool throwOnError = true, bool findPending = false)
        {
            ITypeDefOrRef result = type;
            if (result is not TypeDef)
            {
                if (result is TypeSpec)
                {
                    result = ((TypeSpec)result).ScopeType;
                }

                if (result is not TypeDef)
                {
                    CorLibTypeSig? corlib = Extensions.GetCorLibTypeSig(corLibTypes, (TypeRef)result);
                    if (corlib == null || (result = corlib.TypeDefOrRef) is not TypeDef)
                    {
                        // Here result is still the original TypeRef or is the core library type's
                        // TypeDefOrRef, and it is looked up by scope.
                        return Resolve((TypeRef)result, out pending, throwOnError, findPending);
                    }
                }
            }

            pending = false;
            return (TypeDef)result;
        }

        /// <summary>
        /// Finds the TypeDef for a TypeRef by first locating the scope the type lives in: an
        /// assembly reference (this assembly or one that is resolved), a module reference (this
        /// module, or a module of some referenced assembly), a ModuleDef, or this module when there
        /// is no scope. In that scope the type is looked up by full name and then through
        /// exported-type forwarding. With findPending, a miss is looked up in the merger's pending
        /// type definitions, and pending is set on a hit. A final miss throws only when
        /// throwOnError is set.
        /// </summary>
        internal TypeDef? Resolve(TypeRef type, out bool pending, bool throwOnError = true, bool findPending = false)
        {
            pending = false;

            IResolutionScope? scope;
            TypeDef? result;
            ModuleDef? target;

            ModuleDef module = this.module;

            scope = type.ResolutionScope;
            // For a nested type the chain of outer TypeRefs is walked only to reach its scope; the
            // lookups below still use the nested type's full name.
            if (scope is TypeRef)
            {
                // Nested type: use the scope of the outermost declaring type.
                do
                {
                    scope = ((TypeRef)scope).ResolutionScope;
                }
                while (scope is TypeRef);
            }
            else if (!UTF8String.IsNullOrEmpty(type.Namespace) &&
                     (result = resolver.Resolve(type, module)) != null)
            {
                // A top-level type with a namespace is first tried through the shared resolver;
                // nested types and types without a namespace skip this step.
                return result;
            }

            if (scope is AssemblyRef)
            {
                // The name is always compared; culture, content type and public key or token join
                // the comparison only when the reference carries them.
                AssemblyNameComparerFlags asmNameFlags = ((AssemblyRef)scope).Version == null ?
                    AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.Version :
                    AssemblyNameComparerFlags.Name;

                if (!UTF8String.IsNullOrEmpty(((AssemblyRef)scope).Culture))
                {
                    asmNameFlags |= AssemblyNameComparerFlags.Culture;
                }

                if (((AssemblyRef)scope).ContentType != AssemblyAttributes.ContentType_Default)
                {
                    asmNameFlags |= AssemblyNameComparerFlags.ContentType;
                }

                if (!PublicKeyBase.IsNullOrEmpty2(((AssemblyRef)scope).PublicKeyOrToken))
                {
                    asmNameFlags |= AssemblyNameComparerFlags.PublicKeyToken;
                }

                AssemblyDef? assembly = module.Assembly;
                // A reference to this module's own assembly uses that assembly directly instead of
                // resolving it.
                if (!AssemblyNameComparer.Equals(assembly, (AssemblyRef)scope, asmNameFlags, false))
                {
                    assembly = Resolve((IAssembly)scope, throwOnError);
                }

                // Resolve with throwOnError false can return null here, and no search is made
                // then.
                result = assembly == null ? null :
                         assembly.Find(type.FullName, false) ??
                         _ResolveExportedType(assembly.Modules, type, module);
            }
            else
            {
                if (scope == null)
                {
                    // A type with no scope lives in this module.
                    target = module;
                }
                else if (scope is ModuleRef)
                {
                    // A module reference that names this module itself.
                    if (ModuleEqualityComparer.EqualsIgnoreAssembly(scope, module))
                    {
                        target = module;
                    }
                    else
                    {
                        target = null;
                        // Otherwise this module's assembly references are tried in token order
                        // until a token no longer resolves to an AssemblyRef. The first resolved
                        // assembly that contains a module with the referenced name becomes the
                        // target.
                        for (uint token = 0x23000001u; token != 0x24000000u; token++)
                        {
                            AssemblyDef? assembly1;
                            AssemblyRef? asmRef1;
                            if ((asmRef1 = module.ResolveToken(token, default) as AssemblyRef) == null)
                            {
                                break;
                            }

                            // Each assembly is resolved without throwing, so one missing reference
                            // does not end the scan.
                            if ((assembly1 = Resolve((IAssembly)asmRef1, false)) != null &&
                                (target = assembly1.FindModule(((ModuleRef)scope).Name)) != null)
                            {
                                break;
                            }
                        }

                        if (target == null)
                        {
                            if (throwOnError)
                            {
                                throw new ILFormatException($"Type not found. Name: '{type.AssemblyQualifiedName}'", this.reader.Position, this.reader.FileName);
                            }

                            return null;
                        }
                    }
                }
                else
                {
                    // Every other scope is treated as a ModuleDef.
                    target = (ModuleDef)scope;
                }

                // The exported-type search starts from the target module alone.
                result = target.Find(type.FullName, false) ??
                         _ResolveExportedType(new[] { target }, type, module);
            }

            if (result == null && findPending)
            {
                // The TypeRef is wrapped in a key for the lookup, and the stored key that is found
                // is cast to PendingTypeDef to reach its value.
                pending = pendingTypeDefs.TryGetValue(new PendingTypeDefKey(type), out PendingTypeDefKey key);
                if (pending)
                {
                    result = ((PendingTypeDef)key).Value;
                }
            }

            if (result == null && throwOnError)
            {
                throw new ILFormatException($"Type not found. Name: '{type.AssemblyQualifiedName}'", this.reader.Position, this.reader.FileName);
            }

            return result;
        }

        /// <summary>
        /// Follows exported-type forwarders. It finds an exported type that matches the TypeRef in
        /// the given modules, resolves that type's defining assembly through the AssemblyResolver
        /// of the first module's context, and looks the type up there. When that assembly forwards
        /// the type again, its modules become the next set searched. The walk returns null when no
        /// exported type matches, when an assembly does not resolve or after 30 hops, so a
        /// forwarding cycle cannot loop forever.
        /// </summary>
        private static TypeDef? _ResolveExportedType(IList<ModuleDef> modules, TypeRef type, ModuleDef? source)
        {
            ExportedType? exportedType;
            TypeDef? result;
            AssemblyDef? assembly;

            // Resolution is relative to the source module, or to the TypeRef's own module when no
            // source is given.
            if (source == null)
            {
                source = type.Module;
            }

            // Hop limit: with count starting at 30, the body runs at most 30 times.
            uint count = 30u;
            do
            {
                if ((exportedType = _FindExportedType(modules, type)) == null)
                {
                    break;
                }

                if ((assembly = ((AssemblyResolver)modules[0].Context.AssemblyResolver).Resolve(exportedType.DefinitionAssembly, source)) == null)
                {
                    break;
                }

                if ((result = assembly.Find(type)) != null)
                {
                    return result;
                }

                modules = assembly.Modules;
            }
            while (--count != 0u);

            return null;
        }

        /// <summary>
        /// Searches the exported types of every module in order and returns the first one the
        /// signature comparer finds equal to the TypeRef. Type scope is not compared, so the
        /// TypeRef's resolution scope does not have to match the exported type's implementation. A
        /// null TypeRef, or no match, gives null.
        /// </summary>
        private static ExportedType? _FindExportedType(IList<ModuleDef> modules, TypeRef type)
        {
            if (type != null)
            {
                IList<ExportedType> exportedTypes;
                ExportedType exportedType;

                int count = modules.Count, i2, count2;
                int i1 = 0;

                SigComparer comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope | SigComparerOptions.TypeRefCanReferenceGlobalType |
                    SigComparerOptions.DontCheckTypeEquivalence | (SigComparerOptions)0x800000);

                while (i1 != count)
                {
                    exportedTypes = modules[i1++].ExportedTypes;
                    i2 = 0;
                    count2 = exportedTypes.Count;

                    while (i2 != count2)
                    {
                        if (comparer.Equals(exportedType = exportedTypes[i2++], type))
                        {
                            return exportedType;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Follows an exported type through its defining assemblies. For each step it resolves the
        /// assembly, looks the type up there by full name, and if the type is absent finds the next
        /// matching exported type in that assembly's modules. A null exported type, an assembly
        /// that does not resolve while throwOnError is false, or 50 steps end the walk with null.
        /// </summary>
        internal TypeDef? Resolve(ExportedType et, bool throwOnError = true)
        {
            AssemblyDef? assembly;

            TypeDef? result;

            uint count = 50u;
            while (et != null)
            {
                if ((assembly = Resolve(et.DefinitionAssembly, throwOnError)) == null)
                {
                    break;
                }

                if ((result = assembly.Find(et.FullName, false)) != null)
                {
                    return result;
                }

                // A null result ends the walk through the while condition on the next pass.
                et = _FindExportedType(assembly.Modules, et)!;
                if (--count == 0)
                {
                    break;
                }
            }

            return null;
        }

        /// <summary>
        /// The same search as the TypeRef overload, but it compares exported types with each other
        /// and uses only two comparer options.
        /// </summary>
        private static ExportedType? _FindExportedType(IList<ModuleDef> modules, ExportedType et)
        {
            if (et != null)
            {
                IList<ExportedType> exportedTypes;
                ExportedType exportedType;

                int count = modules.Count, i2, count2;
                int i1 = 0;

                SigComparer comparer = new SigComparer(SigComparerOptions.DontCompareTypeScope | SigComparerOptions.TypeRefCanReferenceGlobalType);

                while (i1 != count)
                {
                    exportedTypes = modules[i1++].ExportedTypes;
                    i2 = 0;
                    count2 = exportedTypes.Count;

                    while (i2 != count2)
                    {
                        if (comparer.Equals(exportedType = exportedTypes[i2++], et))
                        {
                            return exportedType;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a FieldDef directly and otherwise treats the field as a MemberRef. The shared
        /// resolver is tried first; then the declaring class is resolved, and its field is searched
        /// by name and signature with modifiers ignored. A parent that is not an ITypeDefOrRef
        /// cannot be searched. Each miss throws when throwOnError is set and otherwise returns
        /// null.
        /// </summary>
        internal FieldDef? Resolve(IField field, bool throwOnError = true)
        {
            FieldDef? result;

            if ((result = field as FieldDef) == null)
            {
                if ((result = resolver.Resolve((MemberRef)field) as FieldDef) == null)
                {
                    if (!(((MemberRef)field).Class is ITypeDefOrRef declTypeRef))
                    {
                        if (throwOnError)
                        {
                            throw new ILFormatException($"Field not found. Name: '{field.FullName}'", this.reader.Position, this.reader.FileName);
                        }
                    }
                    else
                    {
                        // This call throws by itself on a missing declaring type when throwOnError
                        // is set.
                        TypeDef? declType = Resolve(declTypeRef, throwOnError);
                        if (declType != null)
                        {
                            result = declType.FindField(((MemberRef)field).Name, ((MemberRef)field).FieldSig,
                                SigComparerOptions.CompareMethodFieldDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken |
                                SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale |
                                SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.IgnoreModifiers |
                                SigComparerOptions.DontCheckTypeEquivalence | (SigComparerOptions)0x800000,
                                module);
                            if (result == null && throwOnError)
                            {
                                throw new ILFormatException($"Field not found. Name: '{field.FullName}'", this.reader.Position, this.reader.FileName);
                            }
                        }
                    }
                }
            }

            return result;
        }

        internal MethodDef? Resolve(IMethod method, bool throwOnError = true)
            => Resolve(method, out _, out _, throwOnError);

        /// <summary>
        /// Resolves a method reference to its MethodDef. A MethodSpec is unwrapped to its method,
        /// and a MethodDef is returned at once. Otherwise the MemberRef goes to the shared
        /// resolver, then to a signature search in the resolved declaring type, and with
        /// findPending to the merger's pending method table. pendingType tells that the declaring
        /// type came from the pending type table, and pending tells that the method came from the
        /// pending method table.
        /// </summary>
        internal MethodDef? Resolve(IMethod method, out bool pending, out bool pendingType, bool throwOnError = true, bool findPending = false)
        {
            pending = false;
            pendingType = false;

            IMethod methodRef = method;
            if (methodRef is MethodSpec)
            {
                methodRef = ((MethodSpec)methodRef).Method;
            }

            if (methodRef is MethodDef)
            {
                return (MethodDef)methodRef;
            }

            MethodDef? result;

            if ((result = resolver.Resolve((MemberRef)methodRef) as MethodDef) == null)
            {
                if (((MemberRef)methodRef).Class is ITypeDefOrRef _declTypeRef &&
                    Resolve(_declTypeRef, out pendingType, throwOnError, findPending) is TypeDef declType)
                {
                    // Unlike the field search, this search makes the core library not special and
                    // does not ignore modifiers.
                    result = declType.FindMethod(((MemberRef)methodRef).Name, ((MemberRef)methodRef).MethodSig,
                        SigComparerOptions.CompareMethodFieldDeclaringType | SigComparerOptions.CompareAssemblyPublicKeyToken |
                        SigComparerOptions.CompareAssemblyVersion | SigComparerOptions.CompareAssemblyLocale |
                        SigComparerOptions.TypeRefCanReferenceGlobalType | SigComparerOptions.MscorlibIsNotSpecial |
                        SigComparerOptions.DontCheckTypeEquivalence | (SigComparerOptions)0x800000,
                        module);

                    if (result == null && findPending)
                    {
                        // The pending table is keyed by the reference after MethodSpec unwrapping,
                        // not by the original argument.
                        PendingMethodDef key = default;
                        key.Key = methodRef;
                        if (pending = pendingMethodDefs.TryGetValue(key, out key))
                        {
                            result = key.Value;
                        }
                    }

                    if (result == null && throwOnError)
                    {
                        throw new ILFormatException($"Method not found. Name: '{method.FullName}'", this.reader.Position, this.reader.FileName);
                    }
                }
                else if (throwOnError)
                {
                    throw new ILFormatException($"Method not found. Name: '{method.FullName}'", this.reader.Position, this.reader.FileName);
                }
            }

            return result;
        }

        /// <summary>
        /// Merges a security declaration into dst. The first entry is added as is; later ones with
        /// the same action merge their attributes into the matching entry, and one with a new action
        /// is added. A null dst ignores the call.
        /// </summary>
        private static void AddDeclSec(DeclSecurity ds, ModuleDef? dsModule, IList<DeclSecurity>? dst, ref ILReader reader)
        {
            if (dst == null)
            {
                return;
            }

            DeclSecurity? old;
            List<SecurityAttribute>? newAttrs;
            List<SecurityAttribute>? oldAttrs;
            SecurityAction newAction;
            SecurityAction oldAction;

            int t;
            // An empty target list takes the declaration object itself.
            if ((t = dst.Count) == 0)
            {
                dst.Add(ds);
                return;
            }

            newAction = ds.Action;
            // Only attributes held in a List can be merged; an empty list is treated the same as
            // none.
            newAttrs = ds.SecurityAttributes as List<SecurityAttribute>;
            if (newAttrs?.Count == 0)
            {
                newAttrs = null;
            }

            int row = 0;
            bool found = false;
            do
            {
                // Every existing entry with the same action is visited, so when several share that
                // action each one receives the new attributes.
                old = dst[row];
                if (old != null && (oldAction = old.Action) == newAction)
                {
                    found = true;
                    oldAttrs = old.SecurityAttributes as List<SecurityAttribute>;
                    if (oldAttrs == null || oldAttrs.Count == 0)
                    {
                        // The matching entry has no attributes and there are none to add, so there
                        // is nothing left to do.
                        if (newAttrs == null)
                        {
                            return;
                        }
                        continue;
                    }

                    if (newAttrs != null)
                    {
                        MergeSecurityAttributes(newAttrs, dsModule, oldAttrs, ref reader);
                    }
                }
            } while (++row != t);

            if (!found)
            {
                dst.Add(ds);
            }
        }

        private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, Position methodPos)
            => GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

        /// <summary>
        /// Returns the MethodDef behind a method reference and creates it when needed. A MethodDef,
        /// or a MethodSpec that wraps one, is returned with all out flags cleared. A MemberRef, or
        /// a MethodSpec that wraps one, goes to the MemberRef overload.
        /// </summary>
        private MethodDef GetOrCreateMethod(IMethod method, out bool createdNew, 
            Position methodPos, out bool createdNewDeclType, out PendingTypeDef? pendingTypeResult)
        {
            if (method is not MethodDef &&
                (method is MemberRef || (method = ((MethodSpec)method).Method) is not MethodDef))
            {
                return GetOrCreateMethod((MemberRef)method, out createdNew, 
                    methodPos, out createdNewDeclType, out pendingTypeResult);
            }

            createdNew = false;
            createdNewDeclType = false;
            pendingTypeResult = null;
            return (MethodDef)method;
        }

        private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, Position methodPos)
            => GetOrCreateMethod(method, out createdNew, methodPos, out _, out _);

        /// <summary>
        /// Finds or creates the MethodDef for a MemberRef. A declaring type outside this module
        /// must resolve to an existing definition. A TypeRef, or a TypeSpec whose scope type is not
        /// a TypeDef, inside this module goes through GetOrCreateType, which reports whether it
        /// created the type or returned a pending entry. The method is then found or created on
        /// that TypeDef by name and signature, at methodPos.
        /// </summary>
        private MethodDef GetOrCreateMethod(MemberRef method, out bool createdNew, 
            Position methodPos, out bool createdNewDeclType, out PendingTypeDef? pendingTypeResult)
        {
            ITypeDefOrRef? declType = method.DeclaringType;
            if (!IsMine(declType.Scope))
            {
                // throwOnError is true, so a missing external declaring type throws here instead
                // of giving null.
                declType = Resolve(declType, true);
                createdNewDeclType = false;
                pendingTypeResult = null;
            }
            else if (declType is not TypeDef &&
                     (declType is TypeRef || (declType = ((TypeSpec)declType).ScopeType) is not TypeDef))
            {
                declType = GetOrCreateType(declType, methodPos, out createdNewDeclType, out pendingTypeResult, false, null);
            }
            else
            {
                createdNewDeclType = false;
                pendingTypeResult = null;
            }

            MethodSig methodSig = method.MethodSig;
            // The parameters of the method come from the reference's own signature.
            return GetOrCreateMethod(
                    (TypeDef)declType!, UTF8String.ToSystemStringOrEmpty(method.Name), methodSig, default, methodSig.Params,
                    false,
                    out createdNew, methodPos
                );
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private AssemblyRef ReadExternAssembly() => ReadAssembly(out _, true);

        /// <summary>
        /// Decides whether a type whose base is baseType is a value type. The base qualifies when
        /// it is the cached ValueType or Enum reference. For a core library base it also qualifies
        /// when its name is System.Enum or System.ValueType, or when it resolves, without throwing
        /// and with pending types consulted, to a type whose own base chain qualifies. The answer
        /// is then false for System.Enum and System.ValueType in the core library themselves,
        /// because those two are reference types.
        /// </summary>
        private static bool IsValueType(ITypeDefOrRef? baseType, TypeDef type, ref ILReader reader)
        {
            if (baseType != null)
            {
                object corLibCache = reader.corLibCache;
                // Reference identity with the cached references is checked before any name
                // comparison or resolution.
                bool isValueType = (object)((CorLibCache)corLibCache).ValueTypeRef == baseType ||
                                   (object)((CorLibCache)corLibCache).EnumRef == baseType;

                if (!isValueType && Extensions.IsCorLib2(baseType.DefinitionAssembly))
                {
                    UTF8String ns, name;
                    if (baseType is TypeRef)
                    {
                        name = ((TypeRef)baseType).Name;
                        ns = ((TypeRef)baseType).Namespace;
                    }
                    else if (baseType is TypeDef)
                    {
                        name = ((TypeDef)baseType).Name;
                        ns = ((TypeDef)baseType).Namespace;
                    }
                    else
                    {
                        return false;
                    }

                    // System.Enum, System.ValueType or a type derived from one of them.
                    isValueType = (UTF8StringCache.EqualsSystem(ns) && UTF8StringCache.EqualsEnumOrValueType(name)) ||
                        (reader.Resolve(baseType, out _, false, true) is TypeDef baseTypeDef &&
                         IsValueType(baseTypeDef.BaseType, baseTypeDef, ref reader));
                }

                if (isValueType)
                {
                    return !Extensions.IsCorLib2(type.DefinitionAssembly) || !UTF8StringCache.EqualsSystem(type.Namespace) ||
                        !UTF8StringCache.EqualsEnumOrValueType(type.Name);
                }
            }

            return false;
        }

        /// <summary>
        /// Adds an exported type to this module, or merges it into the existing entry with the same
        /// name and namespace. The module lock covers the search and the add, since the module is
        /// the merger's shared one. An existing entry is updated under its own lock: the new
        /// attributes are OR-ed in and the implementation is replaced.
        /// </summary>
        private void ImportExportedType(ExportedTypeUser et)
        {
            ExportedType? exportedType = null;
            ModuleDefMD module = this.module;

            lock (module)
            {
                UTF8String name = et.TypeName, ns = et.TypeNamespace;
                IList<ExportedType> exportedTypes = module.ExportedTypes;
                foreach (var item in exportedTypes)
                {
                    if (item != null &&
                        NameEqualityComparer.Equals(item.TypeName, name) &&
                        NameEqualityComparer.Equals(item.TypeNamespace, ns))
                    {
                        exportedType = item;
                        break;
                    }
                }

                if (exportedType == null)
                {
                    exportedTypes.Add(module.UpdateRowId(et));
                    return;
                }
            }

            lock (exportedType)
            {
                exportedType.Attributes |= et.Attributes;
                exportedType.Implementation = et.Implementation;
            }
        }

        /// <summary>
        /// Reads one complete constant and rejects any token left in the lookahead.
        /// </summary>
        private Constant? ReadConstant(ITypeOrMethodDef? gpp, 
            out ConstOrCAArgType type, out bool isPending, ReadConstantFlags flags = default)
        {
            NextWord next = default;
            Constant? c = ReadConstant(gpp, ref next, out type, out isPending, flags);
            if (next.HasValue)
            {
                Throw("Unexpected token after constant.", next.Position);
            }

            return c;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Constant? ReadConstant(ITypeOrMethodDef? gpp, ref NextWord next, ReadConstantFlags flags = default)
            => ReadConstant(gpp, ref next, out _, out _, flags);

        /// <summary>
        /// Reads the type named for a user-defined sub type. It accepts either a double-quoted
        /// reflection type name, parsed by TypeNameParser, or an IL type signature that allows
        /// valuetype and reflection names. A signature result is turned into an ITypeDefOrRef with
        /// ToTypeDefOrRef.
        /// </summary>
        private ITypeDefOrRef ReadUserDefinedSubType()
        {
            NextWord next = default;
            object? t;

            if (reader.Peek() == '"')
            {
                t = TypeNameParser.ParseAsTypeSigReflection(this.module, reader.ReadStringSpan(out Position position, false), new AssemblyRefFinder(this.module), default);
                if (t != null)
                {
                    return ((TypeSig)t).ToTypeDefOrRef();
                }

                Throw("Type signature expected for user-defined sub type. Reflection name permitted.", position);
            }

            t = ReadTypeSig(null, ref next,
                    ReadTypeSigFlags.ValueType | ReadTypeSigFlags.ReflectionName, TypeDefKind.None);

            if (t is ITypeDefOrRef)
            {
                return (ITypeDefOrRef)t;
            }

            return ((TypeSig)t).ToTypeDefOrRef();
        }

        /// <summary>
        /// Reads a type signature and accepts class or valuetype followed by a single-quoted
        /// reflection name. That name is parsed with a generic context built from gpp so that
        /// generic parameters in it can bind: a TypeDef supplies only its own type parameters, and
        /// a MethodDef supplies its declaring type and itself. Any other word is handed back and
        /// the normal signature reader takes over.
        /// </summary>
        private TypeSig ReadTypeSigOrReflection(ITypeOrMethodDef? gpp, ref NextWord next)
        {
            string? word = next.Read(ref reader, out Position position, out bool isSpan, false);
            GenericParamContext gpc = default;

            if (word != null && ((uint)word.Length | (isSpan ? 1u : 0u)) != 0)
            {
                // class 'ReflectionName' | valuetype 'ReflectionName'
                if (SEQ.GetClassOrValueTypeCode(word) != 0 && reader.Peek() == '\'')
                {
                    if (gpp != null)
                    {
                        gpc = gpp is TypeDef ?
                            new GenericParamContext((TypeDef)gpp, null) :
                            new GenericParamContext(((MethodDef)gpp).DeclaringType, (MethodDef)gpp);
                    }

                    TypeSig? typeSigRef = TypeNameParser.ParseAsTypeSigReflection(module, reader.ReadStringSpan(true), new AssemblyRefFinder(module), gpc);
                    if (typeSigRef != null)
                    {
                        return typeSigRef;
                    }

                    Throw("Type signature expected. Reflection name permitted.", position);
                }

                // The word goes back through next, so ReadTypeSig sees it as its first token.
                next = new NextWord(word, isSpan, position);
            }

            return ReadTypeSig(gpp, ref next, ReadTypeSigFlags.None, TypeDefKind.None);
        }

        /// <summary>
        /// Reads a type reference and accepts class or valuetype followed by a single-quoted
        /// reflection name; the keyword found is returned in code. A parsed TypeRef is passed
        /// through ResolveIfMine, a TypeDef from another module becomes a TypeRef for this module,
        /// and a TypeSpec is rejected. Any other input goes to ReadTypeRef with reflection names
        /// turned off.
        /// </summary>
        private ITypeDefOrRef ReadTypeRefOrReflection(out byte code, ref NextWord next, 
            ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
        {
            string? word = next.Read(ref reader, out Position position, out bool isSpan, false);
            if (word != null && ((uint)word.Length | (isSpan ? 1u : 0u)) != 0)
            {
                // 1: class, otherwise valuetype
                if ((code = SEQ.GetClassOrValueTypeCode(word)) != 0)
                {
                    // The keyword must match kind. For example, kind with the ValueType bit and
                    // the keyword class (code 1) gives false != true and throws "Value type
                    // signature expected", while kind without that bit and valuetype gives true !=
                    // false and throws "Class type signature expected".
                    if (kind != TypeDefKind.None && ((kind & TypeDefKind.ValueType) == 0) != (code == 1))
                    {
                        Throw(
                            code != 1
                                ? "Class type signature expected. Reflection name permitted."
                                : "Value type signature expected. Reflection name permitted.",
                            position
                        );
                    }

                    if (reader.Peek() == '\'')
                    {
                        ITypeDefOrRef type = null!;
                        if (!(TypeNameParser.ParseAsTypeSigReflection(module, reader.ReadStringSpan(true), new AssemblyRefFinder(module), default) is TypeDefOrRefSig parsed) ||
                            (type = parsed.TypeDefOrRef) is TypeSpec)
                        {
                            Throw("Type reference expected. Reflection name permitted.", position);
                        }

                        if (type is TypeRef)
                        {
                            type = ResolveIfMine((TypeRef)type, position);
                        }
                        else if (!ModuleEqualityComparer.Equals(((TypeDef)type).Module, module, false))
                        {
                            type = type.ToTypeRef(module);
                        }

                        if (kind != TypeDefKind.None)
                        {
                            // Only ToTypeSig's checks against kind matter here; the signature it
                            // returns is discarded.
                            _ = ToTypeSig(type, code, position, true, false, kind);
                        }

                        return type;
                    }
                }

                next = new NextWord(word, isSpan, position);
            }
            else
            {
                code = 0;
            }

            // The reflection flag is cleared because the reflection form was already handled
            // above.
            return ReadTypeRef(ref next, flags & ~ReadTypeRefFlags.AllowReflection, kind);
        }

        /// <summary>
        /// Reads one marshal type and rejects any token left in the lookahead.
        /// </summary>
        private MarshalType ReadMarshalType()
        {
            NextWord next = default;

            MarshalType? type = ReadMarshalType(ref next, false);
            if (next.HasValue)
            {
                Throw("Unexpected token.", next.Position);
            }
            return type;
        }

        /// <summary>
        /// Attaches a constant to a field and sets HasDefault. A constant without a value takes its
        /// element type from the declared type, with modifier and pinned wrappers stripped, or 0
        /// when no type is given. A null constant replaces the field's constant and leaves the
        /// attribute flags unchanged.
        /// </summary>
        private static void SetConstant(FieldDef field, Constant? constant, TypeSig? constantType)
        {
            if (constant != null)
            {
                field.Attributes |= FieldAttributes.HasDefault;

                if (constant.Value == null)
                {
                    TypeSig? typeSig = constantType;
                    while (typeSig is ModifierOrPinnedSig)
                    {
                        typeSig = typeSig.Next;
                    }

                    // For example, for a declared type 'modopt(X) string' the loop stops at
                    // string, and the constant gets the String element type.
                    constant.Type = (ElementType)(typeSig?.ElementType ?? default);
                }
            }

            field.Constant = constant;
        }

        /// <summary>
        /// The same rule as the field overload, applied to a property.
        /// </summary>
        private static void SetConstant(PropertyDef property, Constant? constant, TypeSig? constantType)
        {
            if (constant != null)
            {
                property.Attributes |= PropertyAttributes.HasDefault;

                if (constant.Value == null)
                {
                    TypeSig? typeSig = constantType;
                    while (typeSig is ModifierOrPinnedSig)
                    {
                        typeSig = typeSig.Next;
                    }

                    constant.Type = (ElementType)(typeSig?.ElementType ?? default);
                }
            }

            property.Constant = constant;
        }

        /// <summary>
        /// The same rule, applied to a parameter under the parameter's lock so that the attribute
        /// flag and the constant are changed together.
        /// </summary>
        private static void SetConstant(ParamDef param, Constant? constant, TypeSig? constantType)
        {
            lock (param)
            {
                if (constant != null)
                {
                    param.Attributes |= ParamAttributes.HasDefault;

                    if (constant.Value == null)
                    {
                        TypeSig? typeSig = constantType;
                        while (typeSig is ModifierOrPinnedSig)
                        {
                            typeSig = typeSig.Next;
                        }

                        constant.Type = (ElementType)(typeSig?.ElementType ?? default);
                    }
                }

                param.Constant = constant;
            }
        }

        /// <summary>
        /// Parses a .locals body into locals keyed and sorted by index. The accepted shapes are '(
        /// ... )', 'init ( ... )' and no list at all. Each entry is '[index] type name', entries
        /// are separated by commas, and '()' gives an empty list. init reports whether the init
        /// keyword was present, and the first word may already be held in next.
        /// </summary>
        private SortedList<uint, Local> ReadLocals(MethodDef method, ref NextWord next, out bool init)
        {
            init = false;
            string? directive = null;

            int c;
            bool opened = false;
            bool isSpan = false;
            ref ILTokenReader reader = ref this.reader;
            Position position = default;
            SortedList<uint, Local> locals = new SortedList<uint, Local>();

            if (!next.HasValue)
            {
                // With no lookahead word: a '(' opens the list, the end of input gives no locals,
                // and anything else is read as a word expected to be init.
                if ((c = reader.CompareRead('(')) == -2)
                {
                    opened = true;
                }
                else if (c == -1)
                {
                    return locals;
                }
                else
                {
                    directive = reader.ReadWordNoSkipWhite(out position, out isSpan);
                }
            }
            else
            {
                directive = next.Read(out position, out isSpan);
            }

            if (!opened)
            {
                if (directive == null)
                {
                    // No word at all means no list follows.
                    return locals;
                }

                // .locals init ( ...
                if ((((c = directive.Length) ^ 4) | (isSpan ? 1 : 0)) == 0 &&
                    ((PinnedString)directive)._4Chars == 0x0074_0069_006E_0069ul) // "init"
                {
                    init = true;
                }
                else if ((c | (isSpan ? 1 : 0)) != 0)
                {
                    // Any other non-empty word, or a span, is an error; an empty word falls
                    // through to the '(' check.
                    throw Error("Local initialization span expected. Unexpected token.", position);
                }

                // Without a following '(', init or an empty word yields no locals.
                if (reader.CompareRead('(') != -2)
                {
                    return locals;
                }
            }

            // A ')' right after '(' means the list is empty.
            if ((c = reader.Read(out position)) != ')')
            {
                while (true)
                {
                    if (c != '[')
                    {
                        throw Error("Local indexer expected.", position);
                    }

                    ParsingErrorCode s;
                    if ((byte)(s = reader.TryReadInteger(out int index, out position)) != 0)
                    {
                        throw Error(Number.GetErrorMessageInt(s, "Local index", -4), position);
                    }

                    if (reader.Read(out position) != ']')
                    {
                        throw Error("']' expected. Unclosed local indexer span.", position);
                    }

                    // [0] <Type> <LocalName>
                    TypeSig type = ReadTypeSig(
                        method, ref next,
                        ReadTypeSigFlags.Pinned | ReadTypeSigFlags.ReflectionName, TypeDefKind.None
                    );

                    if ((directive = ReadDottedName(ref next, ref position, out _, NameOwnerCode.Method)) == null)
                    {
                        throw Error("Name expected for local variable.", position);
                    }

                    // Indices need not be contiguous or in order, because the SortedList orders
                    // them; only a repeated index is rejected. For example, '[1] int32 a, [0]
                    // string b' gives the keys 0 and then 1.
                    if (locals.ContainsKey((uint)index))
                    {
                        throw Error("Duplicate local index.", position);
                    }

                    locals.Add((uint)index, new Local(type, directive, index));

                    if ((c = reader.Read(out position)) != ',')
                    {
                        break;
                    }

                    // After a comma the next character must open another '[' indexer, which the
                    // top of the loop checks.
                    c = reader.Read(out position);
                }

                // The last character read must close the list; -1 means the input ended first.
                if (c != ')')
                {
                    throw Error(c == -1 ? "')' expected. Unclosed local list span." : "Unexpected token in locals directive.", position);
                }
            }

            return locals;
        }

        private sealed class GenericNameSig
        {
        }

        /// <summary>
        /// Searches this module's AssemblyRef rows for the reference that matches the comparand on
        /// the parts selected by flags: the name (compared ignoring case), version, public key
        /// token, culture and content type. When the version is not compared, the match with the
        /// highest version wins. A search on the name alone is served from asmRefCache when
        /// possible and stored there, keyed by name. A null module, a null comparand or empty flags
        /// give null.
        /// </summary>
        private static AssemblyRef? GetAssemblyRef(ModuleDefMD? module, AssemblyRef? comparand, AssemblyNameComparerFlags flags, 
            ConcurrentDictionary<string, AssemblyRef> asmRefCache)
        {
            AssemblyRef? result = null;
            System.StringComparer? comparer = null;
            string? name = null;
            Version? version = null, higherVersion = null;
            UTF8String? culture = null;
            PublicKeyBase? publicKeyOrToken = null;
            AssemblyAttributes contentType = default;

            if (module != null && comparand != null && flags != 0)
            {
                if ((flags & AssemblyNameComparerFlags.Name) != 0)
                {
                    name = UTF8String.ToSystemStringOrEmpty(comparand.Name);
                    // The cache is used only for searches on the name alone, since its key holds
                    // no other part.
                    if (flags == AssemblyNameComparerFlags.Name && asmRefCache.TryGetValue(name, out result))
                    {
                        return result;
                    }

                    comparer = StringComparer.OrdinalIgnoreCase;
                }
                if ((flags & AssemblyNameComparerFlags.Version) != 0)
                {
                    version = comparand.Version;
                }
                if ((flags & AssemblyNameComparerFlags.PublicKeyToken) != 0)
                {
                    publicKeyOrToken = comparand.PublicKeyOrToken;
                }
                if ((flags & AssemblyNameComparerFlags.Culture) != 0)
                {
                    culture = comparand.Culture;
                }
                if ((flags & AssemblyNameComparerFlags.ContentType) != 0)
                {
                    contentType = comparand.Attributes & AssemblyAttributes.ContentType_Mask;
                }

                // These row ids walk the AssemblyRef table from row 1. The walk stops at the first
                // row that fails to resolve, which is taken as the end of the table.
                for (uint rid = 1u; rid != 0x01000000u; rid++)
                {
                    AssemblyRef? candidate;
                    if ((candidate = module.ResolveAssemblyRef(rid)) == null)
                    {
                        break;
                    }

                    if (((flags & AssemblyNameComparerFlags.Name) == 0 ||
                            comparer!.Equals(UTF8String.ToSystemStringOrEmpty(candidate.Name), name)) &&
                        ((flags & AssemblyNameComparerFlags.Version) == 0 ||
                            AssemblyNameComparer.VersionEquals(candidate.Version, version)) &&
                        ((flags & AssemblyNameComparerFlags.PublicKeyToken) == 0 ||
                            PublicKeyBase.TokenEquals(candidate.PublicKeyOrToken, publicKeyOrToken)) &&
                        ((flags & AssemblyNameComparerFlags.Culture) == 0 ||
                            AssemblyNameComparer.CultureEquals(candidate.Culture, culture)) &&
                        ((flags & AssemblyNameComparerFlags.ContentType) == 0 ||
                            (candidate.Attributes & AssemblyAttributes.ContentType_Mask) == contentType))
                    {
                        // Without a version to match, keep the highest version found.
                        if (higherVersion != null && (flags & AssemblyNameComparerFlags.Version) == 0)
                        {
                            Version? candidateVersion = candidate.Version;
                            if (candidateVersion == null || AssemblyNameComparer.VersionGreaterThan(higherVersion, candidateVersion))
                            {
                                continue;
                            }
                        }

                        result = candidate;
                        higherVersion = result.Version;
                    }
                }

                if (result != null && flags == AssemblyNameComparerFlags.Name)
                {
                    // GetOrAdd keeps the entry that reached the cache first, so concurrent
                    // searches share one instance.
                    return asmRefCache.GetOrAdd(name!, result);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Reads one type reference and rejects a leftover lookahead word, naming that word in the
        /// error.
        /// </summary>
        private ITypeDefOrRef ReadTypeRef(ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
        {
            NextWord next = default;

            ITypeDefOrRef type = ReadTypeRef(out byte _, ref next, flags, kind);
            if (!next.HasValue)
            {
                return type;
            }

            throw Error($"Unexpected token: '{next.Read(out Position position, out bool _)}'.", position);
        }

        private ITypeDefOrRef ReadTypeRef(ref NextWord next, ReadTypeRefFlags flags = ReadTypeRefFlags.AllowCorLibKeywords, TypeDefKind kind = TypeDefKind.None)
            => ReadTypeRef(out _, ref next, flags, kind);

        /// <summary>
        /// Walks out of nested TypeRefs to the outermost scope. A type scoped to this module or its
        /// assembly is mapped to a local definition through GetOrCreateType; any other type is
        /// returned unchanged as a TypeRef.
        /// </summary>
        private ITypeDefOrRef ResolveIfMine(TypeRef type, Position typePos)
        {
            IResolutionScope? scope = type.ResolutionScope;

            while (scope is TypeRef)
            {
                scope = ((TypeRef)scope).ResolutionScope;
            }

            return IsMine((IScope)scope!) ? GetOrCreateType(type, typePos, out _, out _, false, null) : type;
        }

        private ITypeDefOrRef ResolveIfMine(IScope scope, TypeRef type, Position typePos)
            => IsMine(scope) ? GetOrCreateType(type, typePos, out _, out _, false, null) : type;

        /// <summary>
        /// Tells whether a scope stands for this module: a ModuleDef equal to it, an AssemblyRef
        /// equal to this module's assembly, or a ModuleRef whose full name matches the module's
        /// full name ignoring case. Every scope type not listed is cast to ModuleRef.
        /// </summary>
        private bool IsMine(IScope scope)
        {
            switch (scope.ScopeType)
            {
                case ScopeType.ModuleDef:
                    return ModuleEqualityComparer.Equals(module, (ModuleDef)scope, false);

                case ScopeType.AssemblyRef:
                    return AssemblyEqualityComparer.Equals(module.Assembly, (AssemblyRef)scope, false);

                default:
                    return StringComparer.EqualsOrdinalIgnoreCase(((ModuleRef)scope).FullName, 
                        module.FullName);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TypeRef ReadTypeName(ref NextWord next, IResolutionScope? resolutionScope, bool allowCorLibNames)
            => ReadTypeName(ref next, ref resolutionScope, allowCorLibNames);

        /// <summary>
        /// Reads a type name into a TypeRef. When no scope is given and allowCorLibNames is set,
        /// ILAsm primitive keywords, with optional native and unsigned prefixes, map to core
        /// library types, and resolutionScope is set to the core library reference. Otherwise
        /// segments joined by '.' make up the namespace and the name, a '/' starts a nested type
        /// whose scope is the type before it, and the scope defaults to this module. Keywords and
        /// opcodes are rejected as name segments.
        /// </summary>
        private TypeRef ReadTypeName(ref NextWord next, ref IResolutionScope? resolutionScope, bool allowCorLibNames)
        {
            // 1: 'native', 2: 'unsigned', 3: both.
            byte corLibTypeKeyword = 0;

            TypeRef result = null!;

            CorLibTypeSig? corLibType = null;
            string? name;
            string message;
            bool isSpan;
            StringBuilder? ns;
            IResolutionScope? implTypeRef;

            ref ILTokenReader reader = ref this.reader;
            Position currentPos = reader.Position;

            // A word already held in next is used first; otherwise a dotted name is read.
            name = next.HasValue ? next.Read(out currentPos, out isSpan) :
                    ReadDottedName(ref next, ref currentPos, out isSpan, NameOwnerCode.Type);
            if (name == null || ((uint)name.Length | (isSpan ? 1u : 0u)) == 0)
            {
                message = "Type name expected.";
            }
            else
            {
                implTypeRef = resolutionScope;
                // A keyword that comes with an explicit scope, or while core library names are
                // off, reaches the error below.
                if (!isSpan && KeywordX.TryParse(name, out Keyword keyword))
                {
                    if (implTypeRef == null && allowCorLibNames)
                    {
                        CorLibTypes corLibTypes = this.corLibTypes;
                        bool readNext;

                        // The loop consumes the prefix keywords: native and unsigned each set
                        // their bit and read the word after them. For example, 'native int' gives
                        // IntPtr, 'native unsigned int' reaches 3 and gives UIntPtr, and 'unsigned
                        // int32' gives UInt32, while 'unsigned native int' fails because native is
                        // accepted only first.
                        do
                        {
                            readNext = false;
                            switch (keyword)
                            {
                                case Keyword.VOID:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Void;
                                    }
                                    break;

                                case Keyword.BOOL:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Boolean;
                                    }
                                    break;

                                case Keyword.CHAR:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Char;
                                    }
                                    break;

                                case Keyword.INT:
                                    if (corLibTypeKeyword == 3)
                                    {
                                        corLibType = corLibTypes.UIntPtr;
                                    }
                                    else if (corLibTypeKeyword == 1)
                                    {
                                        corLibType = corLibTypes.IntPtr;
                                    }
                                    break;

                                case Keyword.UINT:
                                    if (corLibTypeKeyword == 1)
                                    {
                                        corLibType = corLibTypes.UIntPtr;
                                    }
                                    break;

                                case Keyword.INT8:
                                    if (corLibTypeKeyword == 2)
                                    {
                                        corLibType = corLibTypes.Byte;
                                    }
                                    else if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.SByte;
                                    }
                                    break;

                                case Keyword.UINT8:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Byte;
                                    }
                                    break;

                                case Keyword.INT16:
                                    if (corLibTypeKeyword == 2)
                                    {
                                        corLibType = corLibTypes.UInt16;
                                    }
                                    else if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Int16;
                                    }
                                    break;

                                case Keyword.UINT16:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.UInt16;
                                    }
                                    break;

                                case Keyword.INT32:
                                    if (corLibTypeKeyword == 2)
                                    {
                                        corLibType = corLibTypes.UInt32;
                                    }
                                    else if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Int32;
                                    }
                                    break;

                                case Keyword.UINT32:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.UInt32;
                                    }
                                    break;

                                case Keyword.INT64:
                                    if (corLibTypeKeyword == 2)
                                    {
                                        corLibType = corLibTypes.UInt64;
                                    }
                                    else if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Int64;
                                    }
                                    break;

                                case Keyword.UINT64:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.UInt64;
                                    }
                                    break;

                                case Keyword.FLOAT32:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Single;
                                    }
                                    break;

                                case Keyword.FLOAT64:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Double;
                                    }
                                    break;

                                case Keyword.OBJECT:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.Object;
                                    }
                                    break;

                                case Keyword.STRING:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.String;
                                    }
                                    break;

                                case Keyword.TYPEDREF:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibType = corLibTypes.TypedReference;
                                    }
                                    break;

                                // unsigned is accepted once, either alone or after native.
                                case Keyword.UNSIGNED:
                                    if ((corLibTypeKeyword & 2) == 0)
                                    {
                                        corLibTypeKeyword |= 2;
                                        readNext = true;
                                    }
                                    break;

                                // native is accepted only as the first prefix.
                                case Keyword.NATIVE:
                                    if (corLibTypeKeyword == 0)
                                    {
                                        corLibTypeKeyword = 1;
                                        readNext = true;
                                    }
                                    break;
                            }

                            // A following word that is missing, empty, a span or not a keyword
                            // stops the loop with no type chosen, and the error below names that
                            // word.
                            if (readNext &&
                                ((name = reader.ReadWord(out isSpan)) == null || (name.Length == 0 | isSpan) || !KeywordX.TryParse(name, out keyword)))
                            {
                                readNext = false;
                            }
                        }
                        while (readNext);

                        if (corLibType != null)
                        {
                            // The core library reference is passed back to the caller as the scope
                            // that was used.
                            resolutionScope = corLibAsmRef;
                            ITypeDefOrRef corLibTypeRef = corLibType.TypeDefOrRef;
                            // A core library TypeDef is wrapped in a new TypeRef for this module
                            // that uses the same namespace and name.
                            return corLibTypeRef is TypeRef ? (TypeRef)corLibTypeRef :
                                new TypeRefUser(module, ((TypeDef)corLibTypeRef).Namespace, ((TypeDef)corLibTypeRef).Name,
                                    resolutionScope);
                        }
                    }

                    message = string.Format(corLibTypeKeyword == 0
                        ? "Type reference expected. Unexpected keyword '{0}'."
                        : "Unexpected keyword '{0}'. Type reference expected. Unknown type with 'unsigned' and/or 'native'.",
                        name);
                }
                else
                {
                    ns = null;

                    if (implTypeRef == null)
                    {
                        // A name with no scope is scoped to this module.
                        resolutionScope = module;
                        implTypeRef = module;
                    }

                    int relation;
                    message = "Type name expected.";

                    while (true)
                    {
                        // -2 means a '.' was consumed; any other value is the next character,
                        // which the nested check below compares with '/'. For example, in
                        // 'System.Collections.Generic.List`1/Enumerator' the first three segments
                        // go into the namespace, 'List`1' becomes a TypeRef when '/' is met, and
                        // 'Enumerator' becomes a TypeRef scoped to it.
                        if (-2 == (relation = reader.CompareReadNoSkipWhite('.')))
                        {
                            // TypeNamespace | NestedTypeNamespace '.'
                            if (ns == null)
                            {
                                // The namespace builder is acquired only when the first '.' is
                                // seen.
                                ns = StringBuilderCache.Acquire(name.Length);
                            }
                            else if (ns.Length != 0)
                            {
                                ns.Append('.');
                            }
                            ns.Append(name);
                        }
                        else
                        {
                            result = new TypeRefUser(module,
                                ns == null ? UTF8String.Empty : UTF8StringPool.Intern(StringBuilderCache.GetStringAndRelease(ref ns)),
                                UTF8StringPool.Intern(name), implTypeRef);

                            // '/' is followed by a nested type name.
                            if ('/' != relation)
                            {
                                return result;
                            }

                            // Skips the '/' before the nested name is read.
                            reader.MoveNextNoSkipWhite();
                        }

                        if ((name = ReadDottedName(ref next, ref currentPos, out isSpan, NameOwnerCode.Type)) == null ||
                            ((uint)name.Length | (isSpan ? 1u : 0u)) == 0)
                        {
                            break;
                        }

                        if (!isSpan && (KeywordX.IsDefined(name) || OpCodeX.IsDefined(name)))
                        {
                            message = string.Format("Type reference expected. Unexpected keyword '{0}'.", name);
                            break;
                        }

                        // After a '/', the TypeRef just built becomes the scope of the nested type
                        // read next; after a '.', the scope does not change.
                        if (-2 != relation)
                        {
                            implTypeRef = result;
                        }
                    }
                }
            }

            // Every exit from the loop ends here, at the position of the last name read.
            throw Error(message, currentPos);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TypeSig ReadTypeSig(ITypeOrMethodDef? gpp, ref NextWord next, in ListBuilder<GenericParam> methodGenParams,
            ReadTypeSigFlags flags = ReadTypeSigFlags.None, TypeDefKind kind = TypeDefKind.None)
            => ReadTypeSig(gpp, ref next, out _, out _, out _, in methodGenParams, flags, kind);

        /// <summary>
        /// Parses '&lt;' type, type, ... '&gt;' into a list of signatures. Each argument must be
        /// followed directly by ',' or '&gt;' and must pass Extensions.IsValidGenericTypeArgument.
        /// An argument whose validity is not yet known is accepted now and recorded in the merger's
        /// pending list, with its file and position, for a later check. Each signature is passed
        /// through UpdateRowId before it is added.
        /// </summary>
        private List<TypeSig> ReadGenericArguments(ITypeOrMethodDef? gpp)
        {
            NextWord next = default;
            int c;

            ref ILTokenReader reader = ref this.reader;
            Position position;

            PendingGenArgType pending;

            // One record is reused for every argument; only its position and value change from one
            // argument to the next.
            pending.FileName = reader.FileName;

            if (reader.Read(out position) != '<')
            {
                throw Error("Generic arguments expected.", position);
            }

            List<TypeSig> genArgs = new List<TypeSig>();
            ref var deferred = ref merger.pendingGenArgTypes;
            do
            {
                reader.SkipBlanks();

                // Errors about this argument are reported at its first non-blank character.
                position = reader.Position;

                TypeSig sig = ReadTypeSig(gpp, ref next, ReadTypeSigFlags.ReflectionName, TypeDefKind.None);

                if (next.HasValue)
                {
                    throw Error("Unexpected token in generic argument list.", position);
                }

                // 0: invalid, 1: valid, otherwise: decided later
                if ((c = Extensions.IsValidGenericTypeArgument(sig, ref this)) == 0)
                {
                    throw Error("Invalid generic argument.", position);
                }

                if (c != 1)
                {
                    pending.Position = position;
                    pending.Value = sig;
                    deferred.Add(pending);
                }

                genArgs.Add(UpdateRowId(sig));
                // A comma continues the list; any other character must be the closing '>'.
                c = reader.Read(out position);
            } while (',' == c);

            if ('>' == c)
            {
                return genArgs;
            }

            throw Error(c == -1 ? "Unclosed generic arguments scope." : "Unexpected token in generic argument list.", position);
        }

        /// <summary>
        /// Parses a parenthesized, comma-separated list of parameter type signatures, and '()'
        /// gives an empty list. next is returned so the caller sees any word the signature reader
        /// read ahead. Errors inside the list are reported at the opening parenthesis.
        /// </summary>
        private List<TypeSig> ReadMethodParamSig(ITypeOrMethodDef? gpp, out NextWord next)
        {
            int c;

            ref ILTokenReader reader = ref this.reader;

            if (reader.Read(out Position position) != '(')
            {
                throw Error("Method parameters expected.", position);
            }

            next = default;

            List<TypeSig> methodParams = new List<TypeSig>();
            // -2 means the ')' was consumed at once; -1 means the input ended inside the
            // parentheses.
            if ((c = reader.CompareRead(')')) != -2)
            {
                if (c == -1)
                {
                    throw Error("Unclosed method parameter signature span.", position);
                }

                do
                {
                    TypeSig param = ReadTypeSig(gpp, ref next, ReadTypeSigFlags.MethodParam, TypeDefKind.None);
                    if (param == null)
                    {
                        throw Error("Method parameter type signature expected.", position);
                    }
                    methodParams.Add(param);
                }
                while ((c = reader.Read()) == ',');

                if (c != ')')
                {
                    throw Error(c == -1
                        ? "Unclosed method parameter signature span."
                        : "Unexpected token. Method parameter type signature expected. Unclosed method parameter signature span.",
                        position);
                }
            }

            return methodParams;
        }

        /// <summary>
        /// Reads one dotted name and rejects a leftover lookahead word, naming the owner kind in
        /// the message.
        /// </summary>
        private string? ReadDottedName(ref Position currentPos, out bool isSpan, NameOwnerCode code)
        {
            NextWord next = default;
            string? ret = ReadDottedName(ref next, ref currentPos, out isSpan, code);
            if (!next.HasValue)
            {
                return ret;
            }

            throw Error(
                $"Unexpected token after {NameOwnerCodeX.GetName(code)}: '{next.Read(out Position position, out bool _)}'.",
                position);
        }

        /// <summary>
        /// Throws at the reader's current position.
        /// </summary>
        internal void Throw(string message)
        {
            ref ILTokenReader reader = ref this.reader;
            throw new ILFormatException(message, reader.Position, reader.FileName);
        }

        internal void Throw(string message, Position position)
        {
            ref ILTokenReader reader = ref this.reader;
            throw new ILFormatException(message, position, reader.FileName);
        }

        /// <summary>
        /// Builds the exception without throwing it, so callers write 'throw Error(...)' and the
        /// compiler sees that path end.
        /// </summary>
        internal ILFormatException Error(string message, Position position)
        {
            ref ILTokenReader reader = ref this.reader;
            return new ILFormatException(message, position, reader.FileName);
        }

        /// <summary>
        /// Records an error in the merger's logger and lets parsing continue.
        /// </summary>
        internal void LogError(string message, Position position)
        {
            ref ILTokenReader reader = ref this.reader;
            merger.logger.Error(message, reader.FileName, position);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private T UpdateRowId<T>(T tableRow) where T : IMDTokenProvider => module.UpdateRowId(tableRow);

        /// <summary>
        /// Creates a reader for one file. Each reader has its own token reader and its own list of
        /// data blocks, while the module, the resolvers, the core library data, the caches and the
        /// pending tables are taken from the merger.
        /// </summary>
        public ILReader(ILMerger merger, string file)
        {
            rvaDatas = new List<RvaData>();
            this.reader = new ILTokenReader(file);

            this.merger = merger;
            this.module = merger.module;
            this.asmResolver = merger.asmResolver;
            this.resolver = merger.resolver;
            this.corLibTypes = merger.corLibTypes;
            this.debugType = merger.debugType;
            this.overwrite = merger.overwrite;
            this.corLibAsmRef = merger.corLibAsmRef;
            this.pendingTypeDefs = merger.pendingTypeDefs;
            this.pendingMethodDefs = merger.pendingMethodDefs;
            this.asmRefCache = merger.asmRefCache;
            this.corLibCache = merger.corLibCache;
        }

        /// <summary>
        /// Parses an optional '&lt;' ... '&gt;' generic parameter list into genParams, which is
        /// cleared first. For each parameter, variance signs, special constraints (class,
        /// valuetype, .ctor) and parenthesized type constraints build up until a name is read. The
        /// name creates a GenericParamUser, numbered from 0, that carries them all. A comma resets
        /// that state for the next parameter. A repeated special constraint or variance sign
        /// throws, and a constraint that reports unmanaged also adds the custom attribute whose
        /// constructor comes from corLibCache.GetIsUnmanagedAttributeCtor.
        /// </summary>
        [SecuritySafeCritical]
        private void ReadGenParamsAsList(ref ListBuilder<GenericParam> genParams, ITypeOrMethodDef? gpp)
        {
            GenericParamAttributes attrs = GenericParamAttributes.NonVariant;
            ushort number = 0;
            bool isUnmanaged = false;
            string? directive;

            ref ILTokenReader reader = ref this.reader;
            genParams.Clear();

            // Without a '<' there are no generic parameters, and genParams stays empty.
            if (reader.CompareRead('<') != -2)
            {
                return;
            }

            int c;
            bool isSpan;
            object constraint;

            // Type constraints read before the parameter's name; they move into the parameter once
            // it exists, and the set is then cleared.
            HashSet<GenericParamConstraint> constraints = new HashSet<GenericParamConstraint>();

            Position position;
            int relation;

            // Example: '<+class (X) T, .ctor U>' gives T as number 0, covariant, with the
            // reference type constraint and one type constraint, and U as number 1 with the
            // default constructor constraint.
            while (true)
            {
                // Peek chooses the branch without consuming anything; each branch advances the
                // reader itself.
                switch (c = reader.Peek(out position))
                {
                    case -1:
                        throw Error("Must close generic scope.", position);

                    // Type constraints
                    case '(':
                        reader.MoveNextNoSkipWhite();

                        do
                        {
                            constraint = ReadTypeSig(gpp, out bool _isUnmanaged, 
                                ReadTypeSigFlags.ValueType, TypeDefKind.None);

                            if (constraint is not ITypeDefOrRef)
                            {
                                constraint = ((TypeSig)constraint).ToTypeDefOrRef();
                            }
                            isUnmanaged |= _isUnmanaged;

                            constraints.Add(new GenericParamConstraintUser((ITypeDefOrRef)constraint));
                        } while ((relation = reader.Read(out position)) == ',');

                        if (')' == relation)
                        {
                            // After the closing ')' the loop goes on, so more constraints or the
                            // name may follow.
                            continue;
                        }
                        throw Error("Must close generic parameter constraint scope.", position);

                    case '.': // Constructor constraint
                        reader.MoveNextNoSkipWhite();

                        if ((directive = reader.ReadWordNoSkipWhite(out isSpan)) == null)
                        {
                            throw Error("Unexpected token: '.'.", position);
                        }

                        // Only the exact four-character word, read right after '.' with no white
                        // space between, is the constructor constraint.
                        if ((((directive.Length ^ 4) | (isSpan ? 1 : 0)) == 0) &&
                            ((PinnedString)directive)._4Chars == 0x0072_006F_0074_0063ul) // "ctor"
                        {
                            if ((attrs & GenericParamAttributes.DefaultConstructorConstraint) != 0)
                            {
                                throw Error("Duplicate special constraint, '.ctor', for generic parameter.", position);
                            }

                            attrs |= GenericParamAttributes.DefaultConstructorConstraint;
                            continue;
                        }

                        if (!isSpan && KeywordX.IsDefined(directive))
                        {
                            throw Error("Unexpected keyword. Generic parameter name expected.", position);
                        }
                        break;

                    case 'c':
                        directive = reader.ReadWordNoSkipWhite();
                        // A word starting with 'c' that is neither class nor a keyword falls
                        // through and becomes the parameter name.
                        if (SEQ.@class(directive))
                        {
                            if ((attrs & GenericParamAttributes.ReferenceTypeConstraint) != 0)
                            {
                                throw Error("Duplicate special constraint, 'class', for generic parameter.", position);
                            }

                            attrs |= GenericParamAttributes.ReferenceTypeConstraint;
                            continue;
                        }

                        if (KeywordX.IsDefined(directive))
                        {
                            throw Error("Unexpected keyword. Generic parameter name expected.", position);
                        }
                        break;

                    case 'v':
                        directive = reader.ReadWordNoSkipWhite();
                        // The same as the 'c' branch: any word that is neither valuetype nor a
                        // keyword becomes the name.
                        if (SEQ.valuetype(directive))
                        {
                            if ((attrs & GenericParamAttributes.NotNullableValueTypeConstraint) != 0)
                            {
                                throw Error("Duplicate special constraint, 'valuetype', for generic parameter.", position);
                            }

                            attrs |= GenericParamAttributes.NotNullableValueTypeConstraint;
                            continue;
                        }

                        if (KeywordX.IsDefined(directive))
                        {
                            throw Error("Unexpected keyword. Generic parameter name expected.", position);
                        }
                        break;

                    // Covariant
                    case '+':
                        // Only one variance sign is allowed per parameter.
                        if ((attrs & GenericParamAttributes.VarianceMask) != 0)
                        {
                            throw Error("Duplicate variance attributes for generic parameter.", position);
                        }

                        reader.MoveNextNoSkipWhite();
                        attrs |= GenericParamAttributes.Covariant;
                        continue;

                    // Contravariant
                    case '-':
                        if ((attrs & GenericParamAttributes.VarianceMask) != 0)
                        {
                            throw Error("Duplicate variance attributes for generic parameter.", position);
                        }

                        reader.MoveNextNoSkipWhite();
                        attrs |= GenericParamAttributes.Contravariant;
                        continue;

                    case ',':
                        reader.MoveNextNoSkipWhite();
                        directive = null;
                        break;

                    // A '>' where a name is expected: either after a comma or in an empty '<>'.
                    case '>':
                        throw Error(number != 0
                            ? "Generic parameter name expected."
                            : "Empty generic parameters initialization. Generic parameter name expected.",
                            position);

                    default:
                        directive = reader.ReadWord(out position, out isSpan);
                        if (directive == null)
                        {
                            throw Error("Generic parameter name expected.", position);
                        }

                        if (((uint)directive.Length | (isSpan ? 1u : 0u)) == 0)
                        {
                            throw Error("Unexpected token. Generic parameter name expected.", position);
                        }

                        if (!isSpan && KeywordX.IsDefined(directive))
                        {
                            throw Error("Unexpected keyword. Generic parameter name expected.", position);
                        }
                        break;
                }

                // number is the parameter's position in the list, counted from 0.
                GenericParamUser param = new GenericParamUser(
                    number, attrs, UTF8StringPool.Intern(directive)
                );
                genParams.Add(param);

                // The pending constraints move into the parameter, and the set is cleared for the
                // next one.
                if (constraints.Count != 0)
                {
                    var paramConstraints = param.GenericParamConstraints;
                    foreach (var item in constraints)
                    {
                        paramConstraints.Add(item);
                    }

                    constraints.Clear();
                }

                if (isUnmanaged)
                {
                    AddCustomAttribute(
                            new CustomAttribute(
                                    corLibCache.GetIsUnmanagedAttributeCtor(ref this, true)),
                            module,
                            param.CustomAttributes,
                            param.Module, gpp, ref this);
                }

                // A comma resets the attributes and the unmanaged flag and advances the number;
                // anything else ends the list and must be '>'.
                if ((relation = reader.Read(out position)) != ',')
                {
                    break;
                }

                attrs = GenericParamAttributes.NonVariant;
                isUnmanaged = false;
                number++;
            }

            if (relation == '>')
            {
                return;
            }

            throw Error("Must close generic scope.", position);
        }

        /// <summary>
        /// Parses a custom attribute: a constructor reference, then nothing, '= { ... }' with
        /// structured constructor and named arguments, or '= (' followed by a blob read by
        /// ReadBlob. The attribute is added to caList through AddCustomAttribute. If any argument
        /// could not be settled yet, it is also queued in the merger's pending list with its file
        /// and start position.
        /// </summary>
        [SecuritySafeCritical]
        private unsafe void ReadCustom(ITypeOrMethodDef? gpp, CustomAttributeCollection caList)
        {
            NextWord next = default;
            bool hasPending = false;

            ref ILTokenReader reader = ref this.reader;
            reader.SkipBlanks();

            ListBuilder<CAArgument> applyArgs = default;
            ListBuilder<CANamedArgument> fieldArgs = default;
            CustomAttribute customAttribute;
            PendingCA pending;
            int c;

            Position currentPos;
            Position position = currentPos = reader.Position;
            IMethod __find = ReadCtorRef(gpp, ref currentPos, ref next);

            // The constructor reference is viewed as an ICustomAttributeType by trying MemberRef,
            // then MethodDef, then MethodSpec.
            ICustomAttributeType caType =
                (ICustomAttributeType?)(__find as MemberRef) ?? (ICustomAttributeType?)(__find as MethodDef) ??
                (ICustomAttributeType)(__find as MethodSpec)!;

            UpdateRowId(caType);

            // Without '=' the attribute has no arguments.
            if (reader.CompareRead('=') != -2)
            {
                customAttribute = new CustomAttribute(caType);
            }
            else if ((c = reader.CompareRead('{', out currentPos)) == -2)
            {
                try
                {
                    // Named arguments are read only when ReadCACtorArgs returns false. The pending
                    // flag is passed by pointer so that named arguments can also set it.
                    if (!ReadCACtorArgs(ref applyArgs, gpp, ref next, out hasPending))
                    {
                        ReadCANamedArgs(ref fieldArgs, gpp, ref next, &hasPending);
                    }

                    customAttribute = new CustomAttribute(caType);

                    applyArgs.AddTo(customAttribute.ConstructorArguments);
                    fieldArgs.AddTo(customAttribute.NamedArguments);
                }
                finally
                {
                    // The argument builders are released even when parsing throws.
                    fieldArgs.Dispose();
                    applyArgs.Dispose();
                }
            }
            else if ('(' == c)
            {
                byte[] blob = reader.ReadBlob();
                // A blob that carries no arguments gives an attribute without a blob.
                customAttribute = IsCustomAttributeBlobEmpty(blob) ?
                    new CustomAttribute(caType) :
                    new CustomAttribute(caType, blob);
            }
            else
            {
                throw Error(c == -1
                    ? "Custom attribute arguments expected."
                    : "Unexpected token. Custom attribute arguments expected.",
                    currentPos);
            }

            // A lookahead word left over from argument parsing is an error.
            if (next.HasValue)
            {
                throw Error("Unexpected token.", next.Position);
            }

            if (hasPending)
            {
                pending.CA = customAttribute;

                pending.FileName = reader.FileName;
                // A pending attribute is reported at the start of its constructor reference.
                pending.Position = position;
                merger.pendingCAs.Add(pending);
            }

            AddCustomAttribute(customAttribute,
                module, caList, module, gpp, ref this);
        }

        /// <summary>
        /// Treats an empty blob, or a four-byte blob whose bytes read as the unsigned value 1, as
        /// carrying no arguments. In the ECMA-335 custom attribute blob layout, that value is the
        /// prolog followed by a zero count of named arguments, with no fixed arguments. The uint is
        /// read in machine byte order, so on little-endian hardware the match is the byte sequence
        /// 01 00 00 00.
        /// </summary>
        [SecuritySafeCritical]
        private static unsafe bool IsCustomAttributeBlobEmpty(byte[] blob)
        {
            long count = blob.Length;
            if (count == 0)
            {
                return true;
            }

            if (count != 4)
            {
                return false;
            }

            fixed (byte* ptr = &blob[0])
            {
                return *(uint*)ptr == 1u;
            }
        }
    }
}

using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using ObmeLia.ILSupport.Extensions;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text;
using CallingConvention = dnlib.DotNet.CallingConvention;
using MethodAttributes = dnlib.DotNet.MethodAttributes;

namespace ObmeLia.ILSupport
{
    public partial struct IlReader
    {
        internal IlFormatException Error(string message)
            => new(message, in tokenReader);

        /// <summary>
        /// Reads a name; a word left in next is taken first. Type names come one segment at a time,
        /// since ReadTypeName splits namespace and name at the dots. Other names take the segments
        /// glued on with '.', as in "System.Runtime", and member and method names may begin with one,
        /// as in ".ctor". Returns null at the end of the file and an empty string, consuming nothing,
        /// when no name starts here.
        /// </summary>
        [SkipLocalsInit]
        private string? ReadDottedName(ref NextWord next, ref Position currentPos, out bool isSpan, NameOwnerCode code)
        {
            ref IlTokenReader reader = ref tokenReader;
            string? name = next.Read(ref reader, out currentPos, out isSpan), segment;

            if (name is null || code is NameOwnerCode.Type or NameOwnerCode.TypeName or NameOwnerCode.None
             || (name.Length | (isSpan ? 1 : 0)) == 0 && code is not (NameOwnerCode.Member or NameOwnerCode.Method))
                return name;

            while (reader.CompareReadNoSkipWhite('.') == IlTokenReader.CharsEqualResult)
            {
                if ((segment = reader.ReadWordNoSkipWhite(out Position position, out bool segmentIsSpan)) is null
                 || (segment.Length | (segmentIsSpan ? 1 : 0)) == 0)
                    throw Error(code.GetError(), position);
                name = name + "." + segment;
                isSpan |= segmentIsSpan;
            }
            return name;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private TypeSig ReadTypeSig(ITypeOrMethodDef? gpp, ref NextWord next, ReadTypeSigFlags flags = ReadTypeSigFlags.None, TypeDefKind kind = TypeDefKind.None)
            => ReadTypeSig(gpp, ref next, out _, out _, out _, default, flags, kind);

        /// <summary>
        /// Reads a whole type signature, which no word may follow.
        /// </summary>
        [SkipLocalsInit]
        private TypeSig ReadTypeSig(ITypeOrMethodDef? gpp, out bool isUnmanaged, ReadTypeSigFlags flags = ReadTypeSigFlags.None, TypeDefKind kind = TypeDefKind.None)
        {
            NextWord next = default;
            var typeSig = ReadTypeSig(gpp, ref next, out _, out isUnmanaged, out _, default, flags, kind);
            if (next.HasValue)
                throw Error("Unexpected token after type signature: '" + next.Read(out Position p, out _) + "'.", p);
            return typeSig;
        }

        /// <summary>
        /// Reads a type signature: a primitive keyword ('int32', 'native unsigned int', 'string'...),
        /// 'class' or 'valuetype' with a type reference, '!n' or '!!n' (or a generic parameter name
        /// unless VarNumOnly), 'method' with a function pointer signature (AllowFnPtr), and, with
        /// AllowTypeDefOrRefResult, a type reference alone, as after 'extends' or before '::'.
        /// Suffixes follow: '[]' and '[bounds]' arrays, '*', '&amp;', '&lt;args&gt;' generic instances,
        /// 'pinned' (AllowPinned), 'modreq(type)' and 'modopt(type)'. A word read ahead is left in
        /// next; with AllowArrayBracesToBeAsmRef a '[' that opens the resolution scope of what follows
        /// is left there as the word "[". position is where the signature starts, isUnmanaged tells
        /// that a modreq of System.Runtime.InteropServices.UnmanagedType was read, and isPending
        /// that the type named still waits for its declaration. methodGenParams holds the generic
        /// parameters of a method whose declaration is being read (ReadingMethodDef). kind, when
        /// given, is the kind of type the signature must name.
        /// </summary>
        [SkipLocalsInit]
        private TypeSig ReadTypeSig(ITypeOrMethodDef? gpp, ref NextWord next, out Position position, out bool isUnmanaged, out bool isPending, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags, TypeDefKind kind)
        {
            ref IlTokenReader reader = ref tokenReader;
            TypeSig result;
            Position pos;
            string? word, message;
            bool isSpan;
            int c;

            isUnmanaged = false;
            isPending = false;

            if ((word = next.Read(ref reader, out position, out isSpan)) is null)
            {
                message = "Type signature expected.";
                goto Throw;
            }

            if (!isSpan && word.Length == 0 && reader.CompareRead('!') == IlTokenReader.CharsEqualResult)
                result = ReadGenericVar(gpp, in methodGenParams, flags);
            else if (!isSpan && word == "method")
            {
                if ((flags & ReadTypeSigFlags.AllowFnPtr) == 0)
                {
                    message = "Function pointer type signature not allowed here.";
                    goto Throw;
                }
                result = new FnPtrSig(ReadFnPtrSig(gpp, in methodGenParams, flags));
            }
            else
            {
                // Everything else names a type reference: after 'class' or 'valuetype', as a
                // primitive keyword, or, where allowed, alone.
                if ((flags & ReadTypeSigFlags.AllowTypeDefOrRefResult) == 0 && (isSpan || word != "["
                 && !KeywordX.IsDefined(word) && SEQ.GetClassOrValueTypeCode(word) == ClassOrValueTypeCode.Unknown))
                {
                    message = word.Length == 0 && !isSpan ? "Type signature expected. Unexpected token." : "Type signature expected. Unexpected token: '" + word + "'.";
                    goto Throw;
                }

                if ((word.Length | (isSpan ? 1 : 0)) != 0)
                    next = new(word, isSpan, in position);
                var type = ReadTypeRef(out ClassOrValueTypeCode code, ref next, ReadTypeRefFlags.AllowCorLibKeywords | ReadTypeRefFlags.AllowClassOrValueTypeSig, TypeDefKind.None);
                result = ToTypeSig(type, code, position, true, false, kind)!;
                isPending = type is TypeDef typeDef && IsPending(typeDef);
            }

            while (true)
            {
                switch (c = reader.Peek(out pos))
                {
                    case '[':
                        reader.MoveNextNoSkipWhite();
                        if ((flags & ReadTypeSigFlags.AllowArrayBracesToBeAsmRef) != 0
                         && (c = reader.Peek()) is not (']' or ',' or '.' or '-' or (>= '0' and <= '9')))
                        {
                            // The bracket opens the resolution scope of the type reference that
                            // follows, not array bounds.
                            next = new("[", false, in pos);
                            goto End;
                        }
                        result = ReadArraySig(result);
                        continue;

                    case '*':
                        reader.MoveNextNoSkipWhite();
                        result = new PtrSig(result);
                        continue;

                    case '&':
                        reader.MoveNextNoSkipWhite();
                        result = new ByRefSig(result);
                        continue;

                    case '<' when result is ClassOrValueTypeSig classOrValueTypeSig:
                        result = new GenericInstSig(classOrValueTypeSig, ReadGenericArguments(gpp, in methodGenParams, flags));
                        continue;
                }

                if ((word = reader.ReadWord(out pos, out isSpan)) is null || (word.Length | (isSpan ? 1 : 0)) == 0)
                    break;

                switch (isSpan ? null : word)
                {
                    case "pinned":
                        if ((flags & ReadTypeSigFlags.AllowPinned) == 0)
                        {
                            message = "'pinned' not allowed here.";
                            position = pos;
                            goto Throw;
                        }
                        result = new PinnedSig(result);
                        continue;

                    case "modreq":
                    case "modopt":
                        NextWord modNext = default;
                        if (reader.Read(out pos) != '(')
                        {
                            message = "'(' expected followed by the modifier type.";
                            position = pos;
                            goto Throw;
                        }
                        var modifier = ReadTypeRef(out _, ref modNext, ReadTypeRefFlags.AllowCorLibKeywords | ReadTypeRefFlags.AllowClassOrValueTypeSig, TypeDefKind.None);
                        if (modNext.HasValue || reader.Read(out pos) != ')')
                        {
                            message = "')' expected. Unclosed modifier type.";
                            position = modNext.HasValue ? modNext.Position : pos;
                            goto Throw;
                        }
                        isUnmanaged |= modifier.FullName == "System.Runtime.InteropServices.UnmanagedType";
                        result = word[3] == 'r' ? new CModReqdSig(modifier, result) : new CModOptSig(modifier, result);
                        continue;
                }

                next = new(word, isSpan, in pos);
                break;
            }

        End:
            if (kind == TypeDefKind.None || result is TypeDefOrRefSig or GenericInstSig)
                return result;
            message = kind.GetError();

        Throw:
            throw Error(message, position);
        }

        /// <summary>
        /// Reads array bounds after '[' up to ']'. "[]" gives a single-dimensional zero-based array;
        /// otherwise each bound is empty, '...', 'n' (size n from 0), 'lo...' or 'lo...hi'. Sizes and
        /// lower bounds are kept for the leading dimensions that give them.
        /// </summary>
        [SkipLocalsInit]
        private TypeSig ReadArraySig(TypeSig elementType)
        {
            ref IlTokenReader reader = ref tokenReader;
            List<uint> sizes = [];
            List<int> lowerBounds = [];
            ParsingErrorCode errorCode = ParsingErrorCode.NoError;
            Position position;
            uint rank = 0;
            int c, lower, upper;
            bool hasLower, hasSize;

            if (reader.CompareRead(']') == IlTokenReader.CharsEqualResult)
                return new SZArraySig(elementType);

            do
            {
                rank++;
                hasLower = hasSize = false;
                lower = upper = 0;
                if ((c = reader.Peek(out position)) is not (',' or ']'))
                {
                    if (c != '.')
                    {
                        if ((errorCode = reader.TryReadInteger(out lower, out position)) != ParsingErrorCode.NoError)
                            goto ThrowNumber;
                        hasLower = true;
                    }

                    if (reader.CompareRead('.', out position) == IlTokenReader.CharsEqualResult)
                    {
                        if (reader.CompareReadNoSkipWhite('.') != IlTokenReader.CharsEqualResult || reader.CompareReadNoSkipWhite('.') != IlTokenReader.CharsEqualResult)
                            throw Error("'...' expected in array bound.", position);
                        if ((c = reader.Peek()) is not (',' or ']'))
                        {
                            if ((errorCode = reader.TryReadInteger(out upper, out position)) != ParsingErrorCode.NoError)
                                goto ThrowNumber;
                            hasSize = true;
                            upper = upper - lower + 1;
                        }
                    }
                    else if (hasLower)
                    {
                        // A bound written as a single number is a size; the dimension starts at 0.
                        hasSize = true;
                        upper = lower;
                        lower = 0;
                    }
                }

                // A size or lower bound counts only while every dimension before it has one.
                if (hasLower && lowerBounds.Count == rank - 1)
                    lowerBounds.Add(lower);
                if (hasSize && sizes.Count == rank - 1)
                    sizes.Add((uint)upper);
            } while ((c = reader.Read(out position)) == ',');

            if (c == ']')
                return new ArraySig(elementType, rank, sizes, lowerBounds);
            throw Error("']' expected. Unclosed array bounds.", position);

        ThrowNumber:
            throw Error(Number.GetErrorMessageInt(errorCode, "Array bound", -4), position);
        }

        /// <summary>
        /// Reads a generic parameter after '!': a second '!' for a method's, then its number or,
        /// unless VarNumOnly, its name, looked up among the owner's generic parameters or, while a
        /// method declaration is read (ReadingMethodDef), in methodGenParams.
        /// </summary>
        [SkipLocalsInit]
        private TypeSig ReadGenericVar(ITypeOrMethodDef? gpp, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags)
        {
            ref IlTokenReader reader = ref tokenReader;
            bool isMethod = reader.CompareReadNoSkipWhite('!') == IlTokenReader.CharsEqualResult;
            MethodDef? method = gpp as MethodDef;
            TypeDef? type = method is not null ? method.DeclaringType : gpp as TypeDef;
            string? name = reader.ReadWordNoSkipWhite(out Position position, out bool isSpan);
            string message;

            if (name is not null && (name.Length | (isSpan ? 1 : 0)) == 0)
            {
                ParsingErrorCode errorCode = reader.TryReadIntegerNoSkipWhite(out uint number, out position);
                if (errorCode == ParsingErrorCode.NoError)
                    return isMethod ? new GenericMVar(number, method) : new GenericVar(number, type);
                message = Number.GetErrorMessageInt(errorCode, "Generic parameter number", 4);
            }
            else if (name is null || (flags & ReadTypeSigFlags.VarNumOnly) != 0)
                message = "Generic parameter number expected.";
            else
            {
                // A method's return type comes before its generic parameters: while it is read
                // (mvarNames set) the name is kept and numbered once they are read.
                if (isMethod && mvarNames is not null)
                {
                    mvarNames.Add((name, position));
                    return new GenericMVar(MVarNamePlaceholder + (uint)(mvarNames.Count - 1));
                }
                IList<GenericParam>? genParams = !isMethod ? type?.GenericParameters
                    : (flags & ReadTypeSigFlags.ReadingMethodDef) != 0 ? (IList<GenericParam>)methodGenParams : method?.GenericParameters;
                if (genParams is not null)
                {
                    foreach (var gp in genParams)
                    {
                        if (gp is not null && NameComparerX.Equals(gp.Name, name))
                            return isMethod ? new GenericMVar(gp.Number, method) : new GenericVar(gp.Number, type);
                    }
                }
                message = "Generic parameter not found. Name: '" + name + "'";
            }

            throw Error(message, position);
        }

        /// <summary>
        /// Reads the version of a '.ver' directive: major:minor:build:revision.
        /// </summary>
        private Version ReadVersion()
        {
            ref IlTokenReader reader = ref tokenReader;
            ushort major = 0, minor = 0, build = 0, revision = 0;
            ParsingErrorCode errorCode;
            if ((errorCode = reader.TryReadInteger(out major, out Position position)) != ParsingErrorCode.NoError
             || reader.Read(out position) != ':' || (errorCode = reader.TryReadInteger(out minor, out position)) != ParsingErrorCode.NoError
             || reader.Read(out position) != ':' || (errorCode = reader.TryReadInteger(out build, out position)) != ParsingErrorCode.NoError
             || reader.Read(out position) != ':' || (errorCode = reader.TryReadInteger(out revision, out position)) != ParsingErrorCode.NoError)
                throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Version number", 2) : "Version expected. Expected format: .ver major:minor:build:revision", position);
            return new Version(major, minor, build, revision);
        }

        private const uint MVarNamePlaceholder = 0x80000000u;
        private List<(string Name, Position Position)>? mvarNames;

        /// <summary>
        /// Numbers the method generic parameters that sig names before they were declared, from the
        /// method's generic parameters; a name none of them has is an error at its position.
        /// </summary>
        private TypeSig ResolveGenericMVarNames(TypeSig sig, in ListBuilder<GenericParam> genParams)
        {
            switch (sig)
            {
                case GenericMVar mvar when mvar.Number >= MVarNamePlaceholder:
                    var (name, position) = mvarNames![(int)(mvar.Number - MVarNamePlaceholder)];
                    for (int i = 0; i != genParams.count; i++)
                        if (NameComparerX.Equals(genParams[i].Name, name))
                            return new GenericMVar(genParams[i].Number);
                    throw Error("Generic parameter not found. Name: '" + name + "'", position);
                case GenericInstSig inst:
                    for (int i = 0; i != inst.GenericArguments.Count; i++)
                        inst.GenericArguments[i] = ResolveGenericMVarNames(inst.GenericArguments[i], in genParams);
                    return inst;
                case SZArraySig array: return new SZArraySig(ResolveGenericMVarNames(array.Next, in genParams));
                case ArraySig array: return new ArraySig(ResolveGenericMVarNames(array.Next, in genParams), array.Rank, array.Sizes, array.LowerBounds);
                case PtrSig ptr: return new PtrSig(ResolveGenericMVarNames(ptr.Next, in genParams));
                case ByRefSig byRef: return new ByRefSig(ResolveGenericMVarNames(byRef.Next, in genParams));
                case CModReqdSig mod: return new CModReqdSig(mod.Modifier, ResolveGenericMVarNames(mod.Next, in genParams));
                case CModOptSig mod: return new CModOptSig(mod.Modifier, ResolveGenericMVarNames(mod.Next, in genParams));
                default: return sig;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<TypeSig> ReadGenericArguments(ITypeOrMethodDef? gpp)
            => ReadGenericArguments(gpp, default, ReadTypeSigFlags.None);

        /// <summary>
        /// Reads generic arguments: '&lt;' type signatures separated by ',' '&gt;'. Each must be valid
        /// as a generic argument.
        /// </summary>
        private List<TypeSig> ReadGenericArguments(ITypeOrMethodDef? gpp, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags)
        {
            NextWord next = default;
            int currentChar;
            ref IlTokenReader reader = ref tokenReader;
            Position position;
            string message;
            if (reader.Read(out position) != '<')
            {
                message = "Generic arguments expected.";
            }
            else
            {
                TypeSig currType;
                var result = new List<TypeSig>();
                do
                {
                    currType = ReadTypeSig(gpp, ref next, out position, out _, out _, in methodGenParams, flags & (ReadTypeSigFlags.ReadingMethodDef | ReadTypeSigFlags.VarNumOnly) | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
                    if (next.HasValue) goto UnexpectedToken;
                    if (!currType.IsValidGenericTypeArgument(source, resolver, asmResolver))
                    {
                        message = "Invalid generic argument.";
                        goto Throw;
                    }

                    result.Add(currType);
                }
                while ((currentChar = reader.Read(out position)) == ',');
                // end of '<', read '>'
                if (currentChar == '>') return result;
                if (currentChar == IlTokenReader.NoCharReadResult)
                {
                    message = "Unclosed generic arguments scope.";
                    goto Throw;
                }
            UnexpectedToken:;
                message = "Unexpected token in generic argument list.";
            }
        Throw:;
            throw Error(message, position);
        }

        /// <summary>
        /// Reads a function pointer signature after 'method': calling convention, return type, '*'
        /// and the parameter types in parentheses.
        /// </summary>
        private MethodSig ReadFnPtrSig(ITypeOrMethodDef? gpp, in ListBuilder<GenericParam> methodGenParams, ReadTypeSigFlags flags)
        {
            NextWord next = default;
            CallingConvention callingConvention = ReadCallingConvention(ref next);
            TypeSig retType = ReadTypeSig(gpp, ref next, out Position position, out _, out _, in methodGenParams, flags & (ReadTypeSigFlags.ReadingMethodDef | ReadTypeSigFlags.VarNumOnly) | ReadTypeSigFlags.AllowFnPtr, TypeDefKind.None);
            // The type reader takes the '*' as a pointer suffix of the return type; the '(' after it
            // shows that it ends the return type instead.
            if (next.HasValue)
                position = next.Position;
            else if (retType is PtrSig && tokenReader.Peek(out position) == '(')
                return new MethodSig(callingConvention, 0, retType.Next, ReadMethodParamSig(gpp, out next));
            throw Error("'*' expected followed by the parameters of the function pointer.", position);
        }

        /// <summary>
        /// Reads the calling convention words of a method signature: 'instance', 'explicit',
        /// 'default', 'vararg', and 'unmanaged' with 'cdecl', 'stdcall', 'thiscall' or 'fastcall'. The
        /// first other word is left in next.
        /// </summary>
        [SkipLocalsInit]
        private CallingConvention ReadCallingConvention(ref NextWord next)
        {
            ref IlTokenReader reader = ref tokenReader;
            CallingConvention callingConvention = CallingConvention.Default;
            string? word;

            while ((word = next.Read(ref reader, out Position position, out bool isSpan)) is not null)
            {
                switch (isSpan ? null : word)
                {
                    case "instance": callingConvention |= CallingConvention.HasThis; continue;
                    case "explicit": callingConvention |= CallingConvention.ExplicitThis; continue;
                    case "default": continue;
                    case "vararg": callingConvention = callingConvention & ~CallingConvention.Mask | CallingConvention.VarArg; continue;
                    case "unmanaged":
                        switch (reader.ReadWord(out position))
                        {
                            case "cdecl": callingConvention = callingConvention & ~CallingConvention.Mask | CallingConvention.C; continue;
                            case "stdcall": callingConvention = callingConvention & ~CallingConvention.Mask | CallingConvention.StdCall; continue;
                            case "thiscall": callingConvention = callingConvention & ~CallingConvention.Mask | CallingConvention.ThisCall; continue;
                            case "fastcall": callingConvention = callingConvention & ~CallingConvention.Mask | CallingConvention.FastCall; continue;
                        }
                        throw Error("'cdecl', 'stdcall', 'thiscall' or 'fastcall' expected after 'unmanaged'.", position);
                }

                if ((word.Length | (isSpan ? 1 : 0)) != 0)
                    next = new(word, isSpan, in position);
                break;
            }

            return callingConvention;
        }

        /// <summary>
        /// True when type is a placeholder still waiting in the pending table for its declaration.
        /// </summary>
        private readonly bool IsPending(TypeDef type)
            => merger.pendingTypeDefs.TryGetValue(new PendingTypeDef(type), out var item) && item.Value == type;

        /// <summary>
        /// Makes the signature of a type reference: a core library primitive gives its
        /// CorLibTypeSig, else 'class' or 'valuetype' as written, or, with neither written, what the
        /// resolved type is. With kind, the type must be of that kind; a type that cannot be resolved
        /// yet, or is still pending, is taken on trust. A mismatch throws, or gives null when
        /// throwOnError is false. findPending lets type references find pending types.
        /// </summary>
        [SkipLocalsInit]
        private TypeSig? ToTypeSig(ITypeDefOrRef type, ClassOrValueTypeCode code, Position position, bool throwOnError, bool findPending, TypeDefKind kind)
        {
            TypeSig? corLibSig = type is TypeRef typeRef ? X.GetCorLibTypeSig(corLibTypes, typeRef) : type is TypeDef typeDef0 ? X.GetCorLibTypeSig(corLibTypes, typeDef0) : null;
            TypeDef? typeDef = null;
            bool pending = false;

            if (kind != TypeDefKind.None || code == ClassOrValueTypeCode.Unknown && corLibSig is null)
            {
                typeDef = Resolve(type, out pending, false, findPending);
                pending |= typeDef is not null && IsPending(typeDef);
            }

            if (kind != TypeDefKind.None
             && (code != ClassOrValueTypeCode.Unknown && (kind & TypeDefKind.ClassStructMask) is TypeDefKind.Class or TypeDefKind.Struct
             && ((kind & TypeDefKind.Struct) == 0) != (code == ClassOrValueTypeCode.Class)
             || typeDef is not null && !pending && !IsOfKind(typeDef, kind)))
            {
                if (throwOnError)
                    throw Error(kind.GetError(), position);
                return null;
            }

            if (corLibSig is not null)
                return corLibSig;
            if (code == ClassOrValueTypeCode.Unknown)
                code = typeDef is not null && IsValueType(typeDef.BaseType, typeDef, ref this) ? ClassOrValueTypeCode.ValueType : ClassOrValueTypeCode.Class;
            return code == ClassOrValueTypeCode.ValueType ? new ValueTypeSig(type) : new ClassSig(type);
        }

        /// <summary>
        /// Checks a declared type against a kind: interface or not, value type or not, and for enum,
        /// exception, delegate and attribute kinds the base type.
        /// </summary>
        private bool IsOfKind(TypeDef type, TypeDefKind kind)
        {
            if ((kind & TypeDefKind.Interface) != 0 && !type.IsInterface || (kind & TypeDefKind.NonInterface) != 0 && type.IsInterface)
                return false;

            if ((kind & TypeDefKind.ClassStructMask) is TypeDefKind.Class or TypeDefKind.Struct
             && ((kind & TypeDefKind.Struct) != 0) != IsValueType(type.BaseType, type, ref this))
                return false;

            string? baseName = kind switch
            {
                TypeDefKind.Enum => "Enum",
                TypeDefKind.Exception => "Exception",
                TypeDefKind.Delegate => "Delegate",
                TypeDefKind.Attribute => "Attribute",
                _ => null
            };
            return baseName is null || type.IsSubclassOf(corLibTypes.GetTypeRef("System", baseName), ref this);
        }

        /// <summary>
        /// Reads a type reference: 'class' or 'valuetype' when AllowClassOrValueTypeSig allows it
        /// (code tells which was read), a resolution scope in brackets, then a dotted type name with
        /// '/' before nested names; without a scope and with AllowCorLibKeywords, a primitive keyword
        /// names its core library type. ReadTypeSig hands a '[' it has read over as the word "[".
        /// Types of the target module come back as their TypeDef, made pending when not yet
        /// declared. kind, when given, is checked against the type.
        /// </summary>
        [SkipLocalsInit]
        private ITypeDefOrRef ReadTypeRef(out ClassOrValueTypeCode code, ref NextWord next, ReadTypeRefFlags flags, TypeDefKind kind)
        {
            ref IlTokenReader reader = ref tokenReader;
            IResolutionScope? scope = null;
            code = ClassOrValueTypeCode.Unknown;
            string? word = next.Read(ref reader, out Position position, out bool isSpan);

            if (word is not null && !isSpan && (flags & ReadTypeRefFlags.AllowClassOrValueTypeSig) != 0
             && (code = SEQ.GetClassOrValueTypeCode(word)) != ClassOrValueTypeCode.Unknown)
                word = reader.ReadWord(out position, out isSpan);

            if (word is not null && !isSpan && (word == "[" || word.Length == 0 && reader.CompareRead('[', out position) == IlTokenReader.CharsEqualResult))
                scope = ReadResolutionScope();
            else if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                next = new(word, isSpan, in position);

            ITypeDefOrRef result = ResolveIfCurrentScope(ReadTypeName(ref next, ref scope, scope is null && (flags & ReadTypeRefFlags.AllowCorLibKeywords) != 0), position);
            if (kind != TypeDefKind.None)
                ToTypeSig(result, code, position, true, false, kind);
            return result;
        }

        /// <summary>
        /// Reads a resolution scope after '[' up to ']': '.module name' gives a module reference, any
        /// other name the assembly reference of that name or alias. The target's own assembly name
        /// gives the target module, 'mscorlib' and 'bcl' give the core library when the target
        /// references no assembly of that name, and any other unknown name a new reference.
        /// </summary>
        [SkipLocalsInit]
        private IResolutionScope ReadResolutionScope()
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            bool isModule = reader.CompareRead('.', out Position position) == IlTokenReader.CharsEqualResult;
            NameOwnerCode code = isModule ? NameOwnerCode.Module : NameOwnerCode.TypeResolutionScope;

            if (isModule && reader.ReadWordNoSkipWhite() != "module")
                throw Error("'.module' or assembly name expected in resolution scope.", position);

            string? name = ReadDottedName(ref next, ref position, out bool isSpan, code);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(code.GetError(), position);
            if (reader.Read(out position) != ']')
                throw Error("']' expected. Unclosed resolution scope.", position);

            if (isModule)
                return UpdateRowId(new ModuleRefUser(source, name))!;

            var asm = source.Assembly;
            if (asm is not null && AssemblyComparerX.NameEquals(asm.Name, name))
                return source;

            return GetCachedAssemblyRef(source, new AssemblyRefUser(name), AssemblyNameComparerFlags.Name, asmRefCache)
                ?? (!isSpan && KeywordX.TryParse(name, out Keyword keyword) && keyword is Keyword.MSCORLIB or Keyword.BCL
                    ? corLibAsmRef
                    : asmRefCache.GetOrAdd(NameComparerX.ToComparableValue(name), UpdateRowId(new AssemblyRefUser(name))!));
        }

        private TypeDef GetOrCreateType(ITypeDefOrRef type, Position typeSigPosition, out bool createdNew, out PendingTypeDef? pendingTypeResult)
        {
            if (type is TypeSpec typeSpec)
                type = typeSpec.ScopeType;
            if (type is TypeRef typeRef)
                return GetOrCreateType(typeRef, typeSigPosition, out createdNew, out pendingTypeResult);

            createdNew = false;
            pendingTypeResult = null;
            return (TypeDef)type;
        }

        /// <summary>
        /// Finds the method of declaringType with the given name and parameter types, also comparing
        /// what options selects. Otherwise a new method is made: one being declared
        /// (isCreatingMethod) joins declaringType, taking over the pending placeholder an earlier
        /// reference made; one only referenced waits as a placeholder in the pending table until its
        /// declaration is read. createdNew tells that declaringType held no such method.
        /// </summary>
        [SkipLocalsInit]
        private MethodDef GetOrCreateMethod(TypeDef declaringType, string name, MethodSig methodSig, MethodAttributes attributes, IList<TypeSig> paramTypes, bool isCreatingMethod, out bool createdNew, Position methodPos, MethodSigCompareOptions options)
        {
            var comparer = GetSigComparer();
            foreach (var method in declaringType.Methods)
            {
                MethodSig? sig;
                if (method is not null && NameComparerX.Equals(method.Name, name) && (sig = method.MethodSig) is not null
                 && ((options & MethodSigCompareOptions.CallingConvention) == 0 || sig.CallingConvention == methodSig.CallingConvention)
                 && ((options & MethodSigCompareOptions.GenParamCount) == 0 || sig.GenParamCount == methodSig.GenParamCount)
                 && comparer.Equals(sig.Params, paramTypes))
                {
                    createdNew = false;
                    return method;
                }
            }

            createdNew = true;
            MethodDef created = new MethodDefUser(UTF8StringPool.Intern(name), methodSig, attributes) { DeclaringType2 = declaringType };
            PendingMethodDef entry = new(created, tokenReader.FileName, in methodPos);
            var pending = merger.pendingMethodDefs;
            if (isCreatingMethod)
            {
                if (pending.GetAndRemove(entry, out var item))
                {
                    created = item.Value!;
                    created.MethodSig = methodSig;
                    created.Attributes = attributes;
                }
                // The list sets the declaring type again and refuses a method that already has one.
                created.DeclaringType2 = null;
                declaringType.Methods.Add(created);
            }
            else if (pending.GetOrAdd(entry, out var item))
                created = item.Value!;

            return UpdateRowId(created)!;
        }

        /// <summary>
        /// Reads a method reference: calling convention, return type, the owner type followed by '::'
        /// (a global method of the target module has none), the method name, '&lt;' generic arguments
        /// '&gt;' for an instantiation, and the parameter types. A method of a type of the target
        /// module comes back as its MethodDef, made pending when not yet declared; an instantiation
        /// as a MethodSpec.
        /// </summary>
        [SkipLocalsInit]
        private IMethod ReadMethodRef(ITypeOrMethodDef? gpp, ref NextWord next, out Position position)
        {
            ref IlTokenReader reader = ref tokenReader;
            CallingConvention callingConvention = ReadCallingConvention(ref next);
            TypeSig retType = ReadTypeSig(gpp, ref next, out position, out _, out _, default, ReadTypeSigFlags.AllowFnPtr | ReadTypeSigFlags.AllowArrayBracesToBeAsmRef, TypeDefKind.None);
            ITypeDefOrRef owner;
            List<TypeSig>? genArgs = null;
            string? name, word = next.Read(ref reader, out Position pos, out bool isSpan);

            // A name followed by '(' or '<' is a global method; anything else starts the owner type.
            if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0 && word != "[" && reader.Peek() is '(' or '<')
            {
                owner = source.GlobalType;
                name = word;
            }
            else
            {
                if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                    next = new(word, isSpan, in pos);
                owner = X.ToTypeDefOrRef2(ReadTypeSig(gpp, ref next, out pos, out _, out _, default, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None));
                if (next.HasValue || reader.Read(out pos) != ':' || reader.CompareReadNoSkipWhite(':') != IlTokenReader.CharsEqualResult)
                    throw Error("'::' expected followed by the method name.", next.HasValue ? next.Position : pos);
                if ((name = ReadDottedName(ref next, ref pos, out isSpan, NameOwnerCode.Method)) is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error(NameOwnerCode.Method.GetError(), pos);
            }

            if (reader.Peek() == '<')
                genArgs = ReadGenericArguments(gpp);

            var methodSig = new MethodSig(genArgs is null ? callingConvention : callingConvention | CallingConvention.Generic,
                (uint)(genArgs?.Count ?? 0), retType, ReadMethodParamSig(gpp, out next));

            // Types of the target module are TypeDefs here, and their methods are found or made
            // pending; other owners, generic instances among them, keep a MemberRef.
            IMethodDefOrRef method = owner is TypeDef ownerDef
                ? GetOrCreateMethod(ownerDef, name, methodSig, MethodAttributes.PrivateScope, methodSig.Params, false, out _, position, MethodSigCompareOptions.All)
                : UpdateRowId(new MemberRefUser(source, UTF8StringPool.Intern(name), methodSig, owner))!;

            return genArgs is null ? method : UpdateRowId(new MethodSpecUser(method, new GenericInstMethodSig(genArgs)))!;
        }

        /// <summary>
        /// Reads the constructor reference of a custom attribute.
        /// </summary>
        private IMethod ReadCtorRef(ITypeOrMethodDef? gpp, ref Position position, ref NextWord next)
        {
            var ctor = ReadMethodRef(gpp, ref next, out position);
            if (ctor.Name != ".ctor")
                throw Error("Constructor reference expected for custom attribute.", position);
            return ctor;
        }

        /// <summary>
        /// Reads a .custom directive: the constructor reference, then nothing, '= ( blob )' or
        /// '= { arguments }', and adds the attribute to caList.
        /// </summary>
        [SecuritySafeCritical]
        private unsafe void ReadCustom(ITypeOrMethodDef? gpp, CustomAttributeCollection caList)
        {
            NextWord next = default;
            bool isPending = false;
            ListBuilder<CAArgument> ctorArgs = default;
            ListBuilder<CANamedArgument> namedArgs = default;
            CustomAttribute ca;
            ref IlTokenReader reader = ref tokenReader;
            reader.SkipBlanks();
            Position position;
            ICustomAttributeType caType;
            int currChar;
            string message;
            Position start = position = reader.Position;
            var ctor = ReadCtorRef(gpp, ref position, ref next);
            // The constructor may be a MemberRef, MethodDef or MethodSpec, tried in that order.
            if ((caType = ctor as MemberRef) is null && (caType = ctor as MethodDef) is null)
            {
                caType = (ICustomAttributeType)(ctor as MethodSpec);
            }
            UpdateRowId(caType);
            if (reader.CompareRead('=') == IlTokenReader.CharsEqualResult)
            {
                if ((currChar = reader.CompareRead('{', out position)) == IlTokenReader.CharsEqualResult)
                {
                    try
                    {
                        try
                        {
                            // Named arguments are read only when the constructor argument read did
                            // not consume the whole body.
                            if (!ReadCACtorArgs(ref ctorArgs, gpp, ref next, out isPending))
                            {
                                ReadCANamedArgs(ref namedArgs, gpp, ref next, ref isPending);
                            }
                            ca = new CustomAttribute(caType);
                            ctorArgs.AddTo(ca.ConstructorArguments);
                            namedArgs.AddTo(ca.NamedArguments);
                            goto LAdd;
                        }
                        finally
                        {
                            namedArgs.Dispose();
                        }
                    }
                    finally
                    {
                        ctorArgs.Dispose();
                    }
                }
                if (currChar != '(')
                {
                    message = currChar == IlTokenReader.NoCharReadResult
                        ? "Custom attribute arguments expected."
                        : "Unexpected token. Custom attribute arguments expected.";
                    goto LError;
                }
                byte[] blob;
                // An empty blob or a bare prolog gives an attribute without a blob, the same as no
                // "=" at all.
                if (!IsCustomAttributeBlobEmpty(blob = reader.ReadBlob()))
                {
                    ca = new CustomAttribute(caType, blob);
                    goto LAdd;
                }
            }
            ca = new CustomAttribute(caType);
        LAdd:;
            if (!next.HasValue)
            {
                AddCustomAttribute(ca, source, caList, source, gpp, ref this);
                return;
            }
            message = "Unexpected token.";
            position = next.Position;
        LError:;
            Throw(message, position);
        }

        /// <summary>
        /// An empty blob, or a prolog followed by no named arguments.
        /// </summary>
        [SecuritySafeCritical]
        private static unsafe bool IsCustomAttributeBlobEmpty(byte[] blob)
        {
            long length = blob.Length;
            if (length == 0) return true;
            // Only a blob of exactly 4 bytes can be a bare prolog plus zero count; any other
            // non-zero length holds arguments.
            if (length != 4) return false;
            fixed (byte* p = &blob[0])
            {
                // A four-byte blob whose little-endian uint is 1 is the prolog 0x0001 followed by
                // a zero named-argument count, so it carries no data and is treated like an empty
                // blob.
                return *(uint*)p == 1u;
            }
        }

        /// <summary>
        /// Reads the constructor arguments of a '{ }' custom attribute body. Returns true when the
        /// closing '}' ended them, false when 'property' or 'field' starts the named arguments; that
        /// word is left in next.
        /// </summary>
        [SkipLocalsInit]
        private bool ReadCACtorArgs(ref ListBuilder<CAArgument> ctorArgs, ITypeOrMethodDef? gpp, ref NextWord next, out bool isPending)
        {
            ref IlTokenReader reader = ref tokenReader;
            isPending = false;
            while (next.HasValue || reader.CompareRead('}') != IlTokenReader.CharsEqualResult)
            {
                string? word = next.Read(ref reader, out Position position, out bool isSpan);
                if (word is null)
                    throw Error("'}' expected. Unclosed custom attribute arguments.", position);
                next = new(word, isSpan, in position);
                if (!isSpan && word is "property" or "field")
                    return false;
                ctorArgs.Add((CAArgument)ReadConstant(gpp, ref next, out _, out bool pending, ReadConstantFlags.ReadCAArgument).Value);
                isPending |= pending;
            }
            return true;
        }

        /// <summary>
        /// Reads the named arguments of a '{ }' custom attribute body up to '}': 'property' or
        /// 'field', the type ('enum' type and 'type' included), the name, '=' and the argument.
        /// </summary>
        [SkipLocalsInit]
        private void ReadCANamedArgs(ref ListBuilder<CANamedArgument> namedArgs, ITypeOrMethodDef? gpp, ref NextWord next, ref bool isPending)
        {
            ref IlTokenReader reader = ref tokenReader;
            string? word;
            Position position;
            bool isSpan;
            while ((word = next.Read(ref reader, out position, out isSpan)) is not null && !isSpan && word is "property" or "field")
            {
                bool isField = word == "field";
                TypeSig argType;
                string? typeWord = reader.ReadWord(out position, out isSpan);
                switch (isSpan ? null : typeWord)
                {
                    case "enum":
                        argType = new ValueTypeSig(ReadTypeRef(out _, ref next, ReadTypeRefFlags.AllowClassOrValueTypeSig, TypeDefKind.None));
                        break;
                    case "type":
                        argType = GetCAArgTypeSig(ConstOrCAArgType.Type)!;
                        break;
                    default:
                        if (typeWord is not null && (typeWord.Length | (isSpan ? 1 : 0)) != 0)
                            next = new(typeWord, isSpan, in position);
                        argType = ReadTypeSig(gpp, ref next);
                        break;
                }

                string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.NamedArg);
                if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error(NameOwnerCode.NamedArg.GetError(), position);
                if (reader.Read(out position) != '=')
                    throw Error("'=' expected followed by the named argument value.", position);

                var argument = (CAArgument)ReadConstant(gpp, ref next, out _, out bool pending, ReadConstantFlags.ReadCAArgument).Value;
                isPending |= pending;
                namedArgs.Add(new CANamedArgument(isField, argType, UTF8StringPool.Intern(name), argument));
            }

            if (word is null || (word.Length | (isSpan ? 1 : 0)) != 0 || reader.Read(out position) != '}')
                throw Error("'property', 'field' or '}' expected in custom attribute arguments.", position);
        }

        /// <summary>
        /// The signature of a custom attribute argument of the given element type; null for types
        /// that need one written out (enums).
        /// </summary>
        private readonly TypeSig? GetCAArgTypeSig(ConstOrCAArgType type)
        {
            var corLibTypes = this.corLibTypes;
            return type switch
            {
                ConstOrCAArgType.Bool => corLibTypes.Boolean,
                ConstOrCAArgType.Char => corLibTypes.Char,
                ConstOrCAArgType.I1 => corLibTypes.SByte,
                ConstOrCAArgType.U1 => corLibTypes.Byte,
                ConstOrCAArgType.I2 => corLibTypes.Int16,
                ConstOrCAArgType.U2 => corLibTypes.UInt16,
                ConstOrCAArgType.I4 => corLibTypes.Int32,
                ConstOrCAArgType.U4 => corLibTypes.UInt32,
                ConstOrCAArgType.I8 => corLibTypes.Int64,
                ConstOrCAArgType.U8 => corLibTypes.UInt64,
                ConstOrCAArgType.R4 => corLibTypes.Single,
                ConstOrCAArgType.R8 => corLibTypes.Double,
                ConstOrCAArgType.String => corLibTypes.String,
                ConstOrCAArgType.Object => corLibTypes.Object,
                ConstOrCAArgType.Type => new ClassSig(corLibTypes.GetTypeRef("System", "Type")),
                _ => null
            };
        }

        /// <summary>
        /// Maps the word that starts a constant to its type: the primitive keywords ('unsigned' reads
        /// the next word), 'bytearray', 'nullref', and for custom attribute arguments 'string',
        /// 'object', 'type' and 'enum'. Anything else gives Const.
        /// </summary>
        private ConstOrCAArgType ReadConstType(string word, bool isCA)
        {
            if (!KeywordX.TryParse(word, out Keyword keyword))
            {
                return word switch
                {
                    "nullref" when !isCA => ConstOrCAArgType.NullRef,
                    "type" when isCA => ConstOrCAArgType.Type,
                    "enum" when isCA => ConstOrCAArgType.Enum,
                    _ => ConstOrCAArgType.Const
                };
            }

            switch (keyword)
            {
                case Keyword.BOOL: return ConstOrCAArgType.Bool;
                case Keyword.CHAR: return ConstOrCAArgType.Char;
                case Keyword.FLOAT32: return ConstOrCAArgType.R4;
                case Keyword.FLOAT64: return ConstOrCAArgType.R8;
                case Keyword.BYTEARRAY when !isCA: return ConstOrCAArgType.U1Array;
                case Keyword.STRING when isCA: return ConstOrCAArgType.String;
                case Keyword.OBJECT when isCA: return ConstOrCAArgType.Object;
                case >= Keyword.INT8 and <= Keyword.INT64: return (ConstOrCAArgType)((int)ConstOrCAArgType.I1 + 2 * (keyword - Keyword.INT8));
                case >= Keyword.UINT8 and <= Keyword.UINT64: return (ConstOrCAArgType)((int)ConstOrCAArgType.U1 + 2 * (keyword - Keyword.UINT8));
                case Keyword.UNSIGNED:
                    return KeywordX.TryParse(tokenReader.ReadWord(), out keyword) && keyword is >= Keyword.INT8 and <= Keyword.INT64
                        ? (ConstOrCAArgType)((int)ConstOrCAArgType.U1 + 2 * (keyword - Keyword.INT8))
                        : ConstOrCAArgType.Const;
            }
            return ConstOrCAArgType.Const;
        }

        /// <summary>
        /// Reads a constant: 'nullref', a quoted string (strings joined with '+'), 'bytearray ( .. )',
        /// or a typed value: 'bool(true)', 'char(n)', 'int8(n)' to 'int64(n)', the unsigned forms
        /// ('uint8(n)', 'unsigned int8(n)'...), 'float32(x)', 'float64(x)'. With ReadCAArgument it
        /// reads a custom attribute argument instead, which also takes 'string('..')', 'type(..)',
        /// 'object(..)', 'enum type(n)', 'nullref' inside the parentheses of strings and types, and
        /// arrays written 'int32[n](a b ..)'; the constant's value is then the CAArgument. type
        /// tells what was read, isPending that a type named in it still waits for its declaration.
        /// </summary>
        [SkipLocalsInit]
        private Constant ReadConstant(ITypeOrMethodDef? gpp, ref NextWord next, out ConstOrCAArgType type, out bool isPending, ReadConstantFlags flags)
        {
            ref IlTokenReader reader = ref tokenReader;
            bool isCA = (flags & ReadConstantFlags.ReadCAArgument) != 0;
            TypeSig? typeSig = null;
            object? value;
            string? word = next.Read(ref reader, out Position position, out bool isSpan), text;
            isPending = false;

            if (word is null)
                throw Error(isCA ? "Custom attribute argument expected." : "Constant expected.", position);

            if (!isCA && !isSpan && word.Length == 0 && (text = reader.ReadStringSpan(out position)) is not null)
            {
                while (reader.CompareRead('+') == IlTokenReader.CharsEqualResult)
                    text += reader.ReadStringSpan(out position) ?? throw Error("String expected after '+'.", position);
                type = ConstOrCAArgType.String;
                return new ConstantUser(text, ElementType.String);
            }

            if ((type = isSpan ? ConstOrCAArgType.Const : ReadConstType(word, isCA)) == ConstOrCAArgType.Const)
                throw Error((isCA ? "Custom attribute argument expected. Unexpected token: '" : "Constant expected. Unexpected token: '") + word + "'.", position);

            if (type == ConstOrCAArgType.NullRef)
                return new ConstantUser(null, ElementType.Class);

            if (type == ConstOrCAArgType.U1Array)
            {
                byte[] bytes = reader.ReadBlob();
                return new ConstantUser(Encoding.Unicode.GetString(bytes), ElementType.String);
            }

            if (type == ConstOrCAArgType.Enum)
            {
                var enumType = ReadTypeRef(out _, ref next, ReadTypeRefFlags.AllowClassOrValueTypeSig, TypeDefKind.None);
                isPending = enumType is TypeDef enumTypeDef && IsPending(enumTypeDef);
                typeSig = new ValueTypeSig(enumType);
            }
            else if (isCA)
                typeSig = GetCAArgTypeSig(type);

            // An array of arguments: 'type[n]' with the count optional, then its elements in one
            // pair of parentheses.
            bool isArray = isCA && reader.CompareRead('[') == IlTokenReader.CharsEqualResult;
            if (isArray && (reader.Peek() != ']' && reader.TryReadInteger(out uint _, out position) != ParsingErrorCode.NoError || reader.Read(out position) != ']'))
                throw Error("']' expected. Unclosed array count.", position);

            if (reader.Read(out position) != '(')
                throw Error("'(' expected followed by the value.", position);

            if (isArray)
            {
                List<CAArgument> elements = [];
                while (reader.Peek() != ')')
                {
                    elements.Add(new CAArgument(typeSig!, ReadConstantValue(gpp, type, ref isPending)));
                    if (reader.Peek(out position) == IlTokenReader.NoCharReadResult)
                        throw Error("')' expected. Unclosed array value.", position);
                }
                value = elements;
                typeSig = new SZArraySig(typeSig);
                type = (ConstOrCAArgType)((int)type + (int)ConstOrCAArgType.ArrayAddend);
            }
            else
                value = ReadConstantValue(gpp, type, ref isPending);

            if (reader.Read(out position) != ')')
                throw Error("')' expected. Unclosed value.", position);

            if (!isCA)
                return new ConstantUser(value);
            return new ConstantUser(new CAArgument(typeSig!, value));
        }

        /// <summary>
        /// Reads one value of a constant or custom attribute argument of the given type; numbers are
        /// read in the base they are written in, and a Boolean as 'true', 'false', 0 or 1.
        /// </summary>
        [SkipLocalsInit]
        private object? ReadConstantValue(ITypeOrMethodDef? gpp, ConstOrCAArgType type, ref bool isPending)
        {
            ref IlTokenReader reader = ref tokenReader;
            ParsingErrorCode errorCode;
            NextWord next = default;
            Position position;
            object? value;
            string? word;
            bool isSpan;

            switch (type)
            {
                case ConstOrCAArgType.Bool:
                    switch (reader.ReadWord(out position))
                    {
                        case "true": return true;
                        case "false": return false;
                    }
                    if ((errorCode = reader.TryReadInteger(out byte b, out position)) == ParsingErrorCode.NoError && b <= 1)
                        return b != 0;
                    throw Error(Number.GetErrorMessageBool(errorCode == ParsingErrorCode.NoError ? ParsingErrorCode.Overflow : errorCode), position);

                case ConstOrCAArgType.Char: errorCode = reader.TryReadInteger(out ushort ch, out position); value = (char)ch; break;
                case ConstOrCAArgType.I1: errorCode = reader.TryReadInteger(out sbyte i1, out position); value = i1; break;
                case ConstOrCAArgType.U1: errorCode = reader.TryReadInteger(out byte u1, out position); value = u1; break;
                case ConstOrCAArgType.I2: errorCode = reader.TryReadInteger(out short i2, out position); value = i2; break;
                case ConstOrCAArgType.U2: errorCode = reader.TryReadInteger(out ushort u2, out position); value = u2; break;
                case ConstOrCAArgType.I4: errorCode = reader.TryReadInteger(out int i4, out position); value = i4; break;
                case ConstOrCAArgType.U4: errorCode = reader.TryReadInteger(out uint u4, out position); value = u4; break;
                case ConstOrCAArgType.I8: errorCode = reader.TryReadInteger(out long i8, out position); value = i8; break;
                case ConstOrCAArgType.U8: errorCode = reader.TryReadInteger(out ulong u8, out position); value = u8; break;

                case ConstOrCAArgType.R4:
                    if ((errorCode = reader.TryReadFloat(out float r4, out position)) == ParsingErrorCode.NoError)
                        return r4;
                    throw Error(Number.GetErrorMessageFloat(errorCode, true), position);

                case ConstOrCAArgType.R8:
                    if ((errorCode = reader.TryReadFloat(out double r8, out position)) == ParsingErrorCode.NoError)
                        return r8;
                    throw Error(Number.GetErrorMessageFloat(errorCode, false), position);

                case ConstOrCAArgType.String:
                    word = reader.ReadWord(out position, out isSpan);
                    if (isSpan)
                        return new UTF8String(word);
                    if (word == "nullref")
                        return null;
                    if (word is not null && word.Length == 0 && (word = reader.ReadStringSpan(out position)) is not null)
                        return new UTF8String(word);
                    throw Error("String expected.", position);

                case ConstOrCAArgType.Type:
                    if ((word = reader.ReadWord(out position, out isSpan)) == "nullref" && !isSpan)
                        return null;
                    if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                        next = new(word, isSpan, in position);
                    var typeSig = ReadTypeSigOrReflection(gpp, ref next);
                    isPending |= typeSig is TypeDefOrRefSig { TypeDefOrRef: TypeDef typeDef } && IsPending(typeDef);
                    if (next.HasValue)
                        throw Error("')' expected after type.", next.Position);
                    return typeSig;

                case ConstOrCAArgType.Object:
                    value = ReadConstant(gpp, ref next, out _, out bool pending, ReadConstantFlags.ReadCAArgument).Value;
                    isPending |= pending;
                    return value;

                default:
                    // An enum value is an integer, or a typed value that gives the underlying type.
                    if (Sym.IsValidStartingWordChar(reader.Peek()))
                        return ((CAArgument)ReadConstant(gpp, ref next, out _, out _, ReadConstantFlags.ReadCAArgument).Value).Value;
                    errorCode = reader.TryReadInteger(out int e, out position);
                    value = e;
                    break;
            }

            if (errorCode == ParsingErrorCode.NoError)
                return value;
            throw Error(Number.GetErrorMessageInt(errorCode, type switch
            {
                ConstOrCAArgType.Char => 3,
                ConstOrCAArgType.I1 => -1,
                ConstOrCAArgType.U1 => 1,
                ConstOrCAArgType.I2 => -2,
                ConstOrCAArgType.U2 => 2,
                ConstOrCAArgType.U4 => 4,
                ConstOrCAArgType.I8 => -8,
                ConstOrCAArgType.U8 => 8,
                _ => -4
            }), position);
        }

        /// <summary>
        /// Adds each attribute of src to dst unless dst already holds an equal one.
        /// </summary>
        private static void MergeCustomAttributes(IList<CustomAttribute> src, ModuleDef srcModule, GenericParamContext srcGpContext, IList<CustomAttribute> dst, ModuleDef dstModule, GenericParamContext dstGpContext, ref IlReader reader)
        {
            if (src is null || dst is null)
                return;

            foreach (var ca in src)
            {
                if (ca is not null)
                    AddCustomAttribute(ca, srcModule, dst, dstModule, null, ref reader);
            }
        }

        /// <summary>
        /// Adds ca to dst unless dst already holds an attribute with the same constructor and equal
        /// arguments, so a declaration merged twice leaves no duplicate.
        /// </summary>
        [SkipLocalsInit]
        private static unsafe void AddCustomAttribute(CustomAttribute ca, ModuleDef caModule, IList<CustomAttribute> dst, ModuleDef dstModule, ITypeOrMethodDef? gpp, ref IlReader reader)
        {
            var comparer = reader.GetSigComparer();
            void* p = System.Runtime.CompilerServices.Unsafe.AsPointer(ref reader);
            foreach (var other in dst)
            {
                if (other is null || !comparer.Equals(other.Constructor, ca.Constructor))
                    continue;

                if (other.IsRawBlob || ca.IsRawBlob)
                {
                    if (other.IsRawBlob && ca.IsRawBlob && other.RawData.BlobEquals(ca.RawData))
                        return;
                    continue;
                }

                var args = ca.ConstructorArguments;
                var otherArgs = other.ConstructorArguments;
                if (args.Count != otherArgs.Count || ca.NamedArguments.Count != other.NamedArguments.Count)
                    continue;
                for (int i = 0; i != args.Count; i++)
                {
                    if (!ObmeLia.Comparison.Equality.Generic.EqualityX.CAArgumentEquals(p, args[i], otherArgs[i], caModule, dstModule))
                        goto NotEqual;
                }
                if (NamedArgumentsEqual(p, ca.NamedArguments, other.NamedArguments, caModule, dstModule))
                    return;
            NotEqual: { }
            }

            dst.Add(ca);
        }

        /// <summary>
        /// Named arguments are equal when each of a has an equal one in b; the caller has checked the
        /// counts.
        /// </summary>
        private static unsafe bool NamedArgumentsEqual(void* reader, IList<CANamedArgument> a, IList<CANamedArgument> b, ModuleDef aModule, ModuleDef bModule)
        {
            foreach (var namedArg in a)
            {
                foreach (var other in b)
                {
                    if (ObmeLia.Comparison.Equality.Generic.EqualityX.CANamedArgumentEquals(reader, namedArg, other, aModule, bModule))
                        goto Found;
                }
                return false;
            Found: { }
            }
            return true;
        }

        /// <summary>
        /// Adds each security attribute of src to dst unless dst already holds one of the same type
        /// with equal named arguments.
        /// </summary>
        private static unsafe void MergeSecurityAttributes(IList<SecurityAttribute> src, ModuleDef srcModule, IList<SecurityAttribute> dst, ref IlReader reader)
        {
            var comparer = reader.GetSigComparer();
            void* p = System.Runtime.CompilerServices.Unsafe.AsPointer(ref reader);
            foreach (var attr in src)
            {
                if (attr is null)
                    continue;

                foreach (var other in dst)
                {
                    if (other is not null && comparer.Equals(other.AttributeType, attr.AttributeType)
                     && other.NamedArguments.Count == attr.NamedArguments.Count
                     && NamedArgumentsEqual(p, attr.NamedArguments, other.NamedArguments, srcModule, reader.source))
                        goto Next;
                }
                dst.Add(attr);
            Next: { }
            }
        }

        /// <summary>
        /// Reads a native type for 'marshal': '(' native type ')', or, as the element of a fixed array
        /// (isElement), the native type alone, which may then be empty. Besides the single-word
        /// types: 'custom("guid", "native type", "marshaler", "cookie")', 'fixed sysstring [n]',
        /// 'fixed array [n] element', 'safearray variant type[, "user-defined type"]', 'iunknown',
        /// 'idispatch' and 'interface' with '(iidparam = n)', and arrays 'type[]', 'type[n]',
        /// 'type[n + param]' and 'type[+ param]'.
        /// </summary>
        [SkipLocalsInit]
        private MarshalType ReadMarshalType(ref NextWord next, bool isElement)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord elementNext = default;
            MarshalType result;
            NativeType nativeType;
            Position position;
            string? word;
            bool isSpan;
            int c, size;

            if (!isElement && (next.HasValue || reader.Read(out position) != '('))
                throw Error("'(' expected followed by native type.", next.HasValue ? next.Position : reader.Position);

            word = next.Read(ref reader, out position, out isSpan);
            switch (isSpan ? null : word)
            {
                case "custom":
                    if (reader.Read(out position) != '(')
                        throw Error("'(' expected. Custom marshaler expected.", position);
                    string?[] parts = new string?[4];
                    int count = 0;
                    do
                    {
                        if (count == 4 || (parts[count++] = reader.ReadStringSpan(out position)) is null)
                            throw Error("Quoted string expected in custom marshaler.", position);
                    } while ((c = reader.Read(out position)) == ',');
                    if (c != ')' || count is not (2 or 4))
                        throw Error("')' expected. Custom marshaler format: custom(\"guid\", \"native type\", \"marshaler\", \"cookie\") | custom(\"marshaler\", \"cookie\")", position);
                    if (count == 2)
                        (parts[2], parts[3], parts[0], parts[1]) = (parts[0], parts[1], null, null);
                    result = new CustomMarshalType(parts[0], parts[1], parts[2]!.Length == 0 ? null : TypeNameParser.ParseReflection(source, parts[2], asmRefFinder), parts[3]);
                    break;

                case "fixed":
                    switch (reader.ReadWord(out position))
                    {
                        case "sysstring":
                            result = new FixedSysStringMarshalType(ReadMarshalSize());
                            break;
                        case "array":
                            size = ReadMarshalSize();
                            result = new FixedArrayMarshalType(size, ReadMarshalType(ref elementNext, true).NativeType);
                            break;
                        default:
                            throw Error("'sysstring' or 'array' expected after 'fixed'.", position);
                    }
                    break;

                case "safearray":
                    VariantType variantType = ReadVariantType();
                    ITypeDefOrRef? userDefinedType = null;
                    if (reader.CompareRead(',') == IlTokenReader.CharsEqualResult)
                        userDefinedType = TypeNameParser.ParseReflection(source, reader.ReadStringSpan(out position) ?? throw Error("Quoted type name expected in safearray.", position), asmRefFinder);
                    result = new SafeArrayMarshalType(variantType, userDefinedType);
                    break;

                case "iunknown":
                case "idispatch":
                case "interface":
                    nativeType = word[1] == 'u' ? NativeType.IUnknown : word[1] == 'd' ? NativeType.IDispatch : NativeType.IntF;
                    size = -1;
                    if (reader.CompareRead('(') == IlTokenReader.CharsEqualResult)
                    {
                        if (reader.ReadWord(out position) != "iidparam" || reader.Read(out position) != '=' || reader.TryReadInteger(out size, out position) != ParsingErrorCode.NoError || reader.Read(out position) != ')')
                            throw Error("Format expected: (iidparam = index)", position);
                    }
                    result = new InterfaceMarshalType(nativeType, size);
                    break;

                default:
                    if (word is null)
                        throw Error("Native type expected.", position);
                    nativeType = (word.Length | (isSpan ? 1 : 0)) == 0 ? NativeType.Max : GetNativeType(word, isSpan, position);
                    result = new MarshalType(nativeType);
                    break;
            }

            while (reader.CompareRead('[') == IlTokenReader.CharsEqualResult)
            {
                // '[]', '[n]', '[n + param]' or '[+ param]': a size, the index of the parameter that
                // holds the size, or both.
                int numElems = -1, paramNum = -1, flags = -1;
                if (reader.Peek() != ']')
                {
                    if (reader.Peek() != '+' && reader.TryReadInteger(out numElems, out position) != ParsingErrorCode.NoError)
                        throw Error("Array size expected in native type.", position);
                    flags = 0;
                    paramNum = 0;
                    if (reader.CompareRead('+') == IlTokenReader.CharsEqualResult)
                    {
                        if (reader.TryReadInteger(out paramNum, out position) != ParsingErrorCode.NoError)
                            throw Error("Size parameter index expected in native type.", position);
                        flags = 1;
                        if (numElems < 0)
                            numElems = 0;
                    }
                }
                if (reader.Read(out position) != ']')
                    throw Error("']' expected. Unclosed native array.", position);
                result = new ArrayMarshalType(result.NativeType, paramNum, numElems, flags);
            }

            if (!isElement && reader.Read(out position) != ')')
                throw Error("')' expected. Unclosed native type.", position);
            return result;
        }

        /// <summary>
        /// Reads '[' n ']' of a fixed native type.
        /// </summary>
        private int ReadMarshalSize()
        {
            ref IlTokenReader reader = ref tokenReader;
            ParsingErrorCode errorCode = ParsingErrorCode.NoError;
            if (reader.Read(out Position position) != '[' || (errorCode = reader.TryReadInteger(out int size, out position)) != ParsingErrorCode.NoError || reader.Read(out position) != ']')
                throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Size", -4) : "Size expected in brackets.", position);
            return size;
        }

        /// <summary>
        /// Maps a single native type word; 'unsigned', 'nested', 'ansi', 'as' and 'variant' read the
        /// word that completes them.
        /// </summary>
        private NativeType GetNativeType(string word, bool isSpan, Position position)
        {
            ref IlTokenReader reader = ref tokenReader;
            NativeType nativeType = isSpan ? NativeType.NotInitialized : word switch
            {
                "void" => NativeType.Void,
                "bool" => NativeType.Boolean,
                "int8" => NativeType.I1,
                "int16" => NativeType.I2,
                "int32" => NativeType.I4,
                "int64" => NativeType.I8,
                "uint8" => NativeType.U1,
                "uint16" => NativeType.U2,
                "uint32" => NativeType.U4,
                "uint64" => NativeType.U8,
                "float32" => NativeType.R4,
                "float64" => NativeType.R8,
                "int" => NativeType.Int,
                "uint" => NativeType.UInt,
                "syschar" => NativeType.SysChar,
                "currency" => NativeType.Currency,
                "decimal" => NativeType.Decimal,
                "date" => NativeType.Date,
                "bstr" => NativeType.BStr,
                "lpstr" => NativeType.LPStr,
                "lpwstr" => NativeType.LPWStr,
                "lptstr" => NativeType.LPTStr,
                "lputf8str" => NativeType.LPUTF8Str,
                "objectref" => NativeType.ObjectRef,
                "struct" => NativeType.Struct,
                "byvalstr" => NativeType.ByValStr,
                "tbstr" => NativeType.TBStr,
                "method" => NativeType.Func,
                "lpstruct" => NativeType.LPStruct,
                "error" => NativeType.Error,
                "iinspectable" => NativeType.IInspectable,
                "hstring" => NativeType.HString,
                "variant" => Sym.IsValidStartingWordChar(reader.Peek()) ? reader.ReadWord() == "bool" ? NativeType.VariantBool : NativeType.NotInitialized : NativeType.Variant,
                "unsigned" => reader.ReadWord() switch
                {
                    "int8" => NativeType.U1,
                    "int16" => NativeType.U2,
                    "int32" => NativeType.U4,
                    "int64" => NativeType.U8,
                    "int" => NativeType.UInt,
                    _ => NativeType.NotInitialized
                },
                "nested" => reader.ReadWord() == "struct" ? NativeType.NestedStruct : NativeType.NotInitialized,
                "ansi" => reader.ReadWord() == "bstr" ? NativeType.ANSIBStr : NativeType.NotInitialized,
                "as" => reader.ReadWord() == "any" ? NativeType.ASAny : NativeType.NotInitialized,
                _ => NativeType.NotInitialized
            };
            return nativeType != NativeType.NotInitialized ? nativeType : throw Error("Native type expected. Unexpected token: '" + word + "'.", position);
        }

        /// <summary>
        /// Reads the variant type of a safearray: a word (or none), then any of '[]' (array),
        /// 'vector' and '&amp;' (by reference).
        /// </summary>
        private VariantType ReadVariantType()
        {
            ref IlTokenReader reader = ref tokenReader;
            string? word = reader.ReadWord(out Position position, out bool isSpan);
            VariantType variantType = isSpan ? VariantType.NotInitialized : word switch
            {
                null or "" => reader.CompareRead('*') == IlTokenReader.CharsEqualResult ? VariantType.Ptr : VariantType.Empty,
                "null" => VariantType.Null,
                "variant" => VariantType.Variant,
                "currency" => VariantType.CY,
                "void" => VariantType.Void,
                "bool" => VariantType.Bool,
                "int8" => VariantType.I1,
                "int16" => VariantType.I2,
                "int32" => VariantType.I4,
                "int64" => VariantType.I8,
                "float32" => VariantType.R4,
                "float64" => VariantType.R8,
                "uint8" => VariantType.UI1,
                "uint16" => VariantType.UI2,
                "uint32" => VariantType.UI4,
                "uint64" => VariantType.UI8,
                "unsigned" => reader.ReadWord() switch
                {
                    "int8" => VariantType.UI1,
                    "int16" => VariantType.UI2,
                    "int32" => VariantType.UI4,
                    "int64" => VariantType.UI8,
                    "int" => VariantType.UInt,
                    _ => VariantType.NotInitialized
                },
                "int" => VariantType.Int,
                "uint" => VariantType.UInt,
                "decimal" => VariantType.Decimal,
                "date" => VariantType.Date,
                "bstr" => VariantType.BStr,
                "lpstr" => VariantType.LPStr,
                "lpwstr" => VariantType.LPWStr,
                "iunknown" => VariantType.Unknown,
                "idispatch" => VariantType.Dispatch,
                "safearray" => VariantType.SafeArray,
                "error" => VariantType.Error,
                "hresult" => VariantType.HResult,
                "carray" => VariantType.CArray,
                "userdefined" => VariantType.UserDefined,
                "record" => VariantType.Record,
                "filetime" => VariantType.FileTime,
                "blob" => VariantType.Blob,
                "stream" => VariantType.Stream,
                "storage" => VariantType.Storage,
                "streamed_object" => VariantType.StreamedObject,
                "stored_object" => VariantType.StoredObject,
                "blob_object" => VariantType.BlobObject,
                "cf" => VariantType.CF,
                "clsid" => VariantType.CLSID,
                _ => VariantType.NotInitialized
            };
            if (variantType == VariantType.NotInitialized)
                throw Error("Variant type expected. Unexpected token: '" + word + "'.", position);

            while (true)
            {
                if (reader.CompareRead('&') == IlTokenReader.CharsEqualResult)
                    variantType |= VariantType.ByRef;
                else if (reader.Peek() == '[')
                {
                    reader.MoveNextNoSkipWhite();
                    if (reader.Read(out position) != ']')
                        throw Error("']' expected after '[' in variant type.", position);
                    variantType |= VariantType.Array;
                }
                else if (Sym.IsValidStartingWordChar(reader.Peek()) && reader.ReadWord(out position) is var vector)
                {
                    if (vector != "vector")
                        throw Error("Unexpected token in variant type: '" + vector + "'.", position);
                    variantType |= VariantType.Vector;
                }
                else
                    return variantType;
            }
        }

        /// <summary>
        /// Reads an assembly reference after '.assembly extern': an optional 'retargetable', the name,
        /// an optional 'as' alias, then a '{ }' body of .ver a:b:c:d, .publickeytoken = ( .. ),
        /// .publickey = ( .. ), .culture "name" (or .locale), .hash = ( .. ) and .custom. With
        /// addToModule an equal reference of the target module is taken when there is one, else the
        /// new one gets a row (createdNew); it is then cached under its name and alias, which
        /// '[name]' scopes look up.
        /// </summary>
        [SkipLocalsInit]
        private AssemblyRef ReadAssembly(out bool createdNew, bool addToModule)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            Position position = reader.Position;
            AssemblyNameComparerFlags flags = AssemblyNameComparerFlags.Name;
            AssemblyAttributes attributes = 0;
            string? alias = null, word;
            bool isSpan;
            int c;

            string? name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.TypeResolutionScope);
            if (name == "retargetable" && !isSpan)
            {
                attributes = AssemblyAttributes.Retargetable;
                name = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.TypeResolutionScope);
            }
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error("Assembly name expected.", position);

            AssemblyRefUser asmRef = new(UTF8StringPool.Intern(name)) { Attributes = attributes };
            if ((word = reader.ReadWord(out position, out isSpan)) == "as" && !isSpan)
            {
                if ((alias = ReadDottedName(ref next, ref position, out isSpan, NameOwnerCode.TypeResolutionScope)) is null || (alias.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error("Assembly alias expected after 'as'.", position);
            }
            else if (word is null || (word.Length | (isSpan ? 1 : 0)) != 0)
                throw Error("'{' expected. Assembly reference body expected.", position);

            if (reader.Read(out position) != '{')
                throw Error("'{' expected. Assembly reference body expected.", position);

            while ((c = reader.Read(out position)) == '.')
            {
                switch (reader.ReadWordNoSkipWhite(out position, out isSpan))
                {
                    case "ver":
                        asmRef.Version = ReadVersion();
                        flags |= AssemblyNameComparerFlags.Version;
                        break;

                    case "publickeytoken":
                        if (reader.Read(out position) != '=')
                            goto ExpectedEquals;
                        asmRef.PublicKeyOrToken = new PublicKeyToken(reader.ReadBlob());
                        flags |= AssemblyNameComparerFlags.PublicKeyToken;
                        break;

                    case "publickey":
                        if (reader.Read(out position) != '=')
                            goto ExpectedEquals;
                        asmRef.PublicKeyOrToken = new PublicKey(reader.ReadBlob());
                        asmRef.Attributes |= AssemblyAttributes.PublicKey;
                        flags |= AssemblyNameComparerFlags.PublicKeyToken;
                        break;

                    case "culture":
                    case "locale":
                        asmRef.Culture = reader.ReadStringSpan(out position) ?? throw Error("Quoted culture name expected.", position);
                        flags |= AssemblyNameComparerFlags.Culture;
                        break;

                    case "hash":
                        if (reader.Read(out position) != '=')
                            goto ExpectedEquals;
                        asmRef.Hash = reader.ReadBlob();
                        break;

                    case "custom":
                        ReadCustom(null, asmRef.CustomAttributes);
                        break;

                    default:
                        throw Error("Unknown directive in assembly reference body.", position);
                }
            }

            if (c != '}')
                throw Error("'}' expected. Unclosed assembly reference body.", position);

            createdNew = false;
            if (!addToModule)
                return asmRef;

            var asmRefCache = this.asmRefCache;
            string key = NameComparerX.ToComparableValue(name);
            AssemblyRef? result = GetCachedAssemblyRef(source, asmRef, flags, flags == AssemblyNameComparerFlags.Name ? asmRefCache : null);
            if (result is null && asmRefCache.TryGetValue(key, out var cached) && AssemblyComparerX.Equals(cached, asmRef, flags, false))
                result = cached;
            if (createdNew = result is null)
                result = UpdateRowId(asmRef)!;

            // The latest declaration decides what '[name]' refers to from now on.
            asmRefCache[key] = result;
            if (alias is not null)
                asmRefCache[NameComparerX.ToComparableValue(alias)] = result;
            return result;

        ExpectedEquals:
            throw Error("'=' expected followed by a byte array.", position);
        }

        /// <summary>
        /// Maps the word of a data item to its type: 'bytearray', 'char' (of 'char*'), 'int8' to
        /// 'int64', 'float32' and 'float64'. Anything else gives Const.
        /// </summary>
        private static ConstOrCAArgType TryParseDataItemType(string word)
        {
            KeywordX.TryParse(word, out Keyword keyword);
            return keyword switch
            {
                Keyword.BYTEARRAY => ConstOrCAArgType.U1Array,
                Keyword.CHAR => ConstOrCAArgType.Char,
                Keyword.INT8 => ConstOrCAArgType.I1,
                Keyword.INT16 => ConstOrCAArgType.I2,
                Keyword.INT32 => ConstOrCAArgType.I4,
                Keyword.INT64 => ConstOrCAArgType.I8,
                Keyword.FLOAT32 => ConstOrCAArgType.R4,
                Keyword.FLOAT64 => ConstOrCAArgType.R8,
                _ => ConstOrCAArgType.Const
            };
        }

        /// <summary>
        /// Reads one data item into data; with itemType Const its word is read first, and '&amp;(label)'
        /// is then also taken. Items: 'bytearray ( .. )', 'char*("text")', and 'int8' to 'int64',
        /// 'float32', 'float64' with an optional '(value)' (zero when left out) and an optional
        /// '[count]' that repeats it.
        /// </summary>
        [SkipLocalsInit]
        private void ReadDataItem(RvaData data, ConstOrCAArgType itemType)
        {
            ref IlTokenReader reader = ref tokenReader;
            ParsingErrorCode errorCode = ParsingErrorCode.NoError;
            Position position = reader.Position;
            string? message, word;
            byte[] bytes;
            uint count = 1;

            if (itemType == ConstOrCAArgType.Const)
            {
                if (reader.CompareRead('&', out position) == IlTokenReader.CharsEqualResult)
                {
                    if (reader.Read(out position) != '(' || (word = reader.ReadWord(out position)) is null || word.Length == 0 || reader.Read(out position) != ')')
                        throw Error("Data label reference expected. Expected format: &(label)", position);
                    if ((message = data.Add(new RvaDataRefItem(word, reader.FileName, position))) is not null)
                        throw Error(message, position);
                    return;
                }
                if ((word = reader.ReadWord(out position)) is null || (itemType = TryParseDataItemType(word)) == ConstOrCAArgType.Const)
                    throw Error("Data item expected.", position);
            }

            switch (itemType)
            {
                case ConstOrCAArgType.U1Array:
                    message = data.Add(reader.ReadBlob());
                    break;

                case ConstOrCAArgType.Char:
                    if (reader.Read(out position) != '*' || reader.Read(out position) != '(' || (word = reader.ReadStringSpan(out position)) is null || reader.Read(out position) != ')')
                        throw Error("Data item format expected: char*(\"text\")", position);
                    message = data.Add(Encoding.Unicode.GetBytes(word));
                    break;

                default:
                    long value = 0;
                    double real = 0;
                    if (reader.CompareRead('(', out position) == IlTokenReader.CharsEqualResult)
                    {
                        errorCode = itemType switch
                        {
                            ConstOrCAArgType.R4 or ConstOrCAArgType.R8 => reader.TryReadFloat(out real, out position),
                            _ => reader.TryReadInteger(out value, out position)
                        };
                        if (errorCode != ParsingErrorCode.NoError || reader.Read(out position) != ')')
                            throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Data value", -8) : "')' expected. Unclosed data value.", position);
                    }
                    if (reader.CompareRead('[', out position) == IlTokenReader.CharsEqualResult
                     && ((errorCode = reader.TryReadInteger(out count, out position)) != ParsingErrorCode.NoError || reader.Read(out position) != ']'))
                        throw Error(errorCode != ParsingErrorCode.NoError ? Number.GetErrorMessageInt(errorCode, "Data item count", 4) : "']' expected. Unclosed data item count.", position);

                    bytes = itemType switch
                    {
                        ConstOrCAArgType.I1 => [(byte)value],
                        ConstOrCAArgType.I2 => BitConverter.GetBytes((short)value),
                        ConstOrCAArgType.I4 => BitConverter.GetBytes((int)value),
                        ConstOrCAArgType.I8 => BitConverter.GetBytes(value),
                        ConstOrCAArgType.R4 => BitConverter.GetBytes((float)real),
                        _ => BitConverter.GetBytes(real)
                    };
                    message = null;
                    for (uint i = 0; i != count && message is null; i++)
                        message = data.Add(bytes);
                    break;
            }

            if (message is not null)
                throw Error(message, position);
        }
    }
}

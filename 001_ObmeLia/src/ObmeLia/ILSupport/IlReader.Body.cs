using dnlib.DotNet;
using dnlib.DotNet.Emit;
using dnlib.DotNet.Pdb;
using ObmeLia.ILSupport.Extensions;
using System.Runtime.CompilerServices;
using System.Text;

namespace ObmeLia.ILSupport
{
    public partial struct IlReader
    {
        /// <summary>
        /// Reads a method body after its '{' up to the matching '}': directives, labels, instructions
        /// and exception blocks, and makes it the method's body. A body of directives only leaves the
        /// method's body as it is; a method that already had one gets the new one only with
        /// overwrite.
        /// </summary>
        [SkipLocalsInit]
        private void ReadMethodBody(MethodDef method, bool createdNew, in Position methodPos)
        {
            var b = new CilBuilder(source, debugType);
            try
            {
                SequencePoint? sequencePoint = null;
                Position end = ReadCodeBlock(method, ref b, ref sequencePoint);

                if (b.GetInstructionCount() == 0)
                    return;

                if (!createdNew && method.HasBody && !overwrite)
                    throw Error("Method already has a body. Method: '" + method.FullName + "'", methodPos);

                string? message;
                try
                {
                    message = b.Write(method, tokenReader.FileName, methodPos, end);
                }
                catch (IlFormatException e) when (e.FileName is null)
                {
                    // An undefined label is found only here, where no position is known.
                    message = e.Message;
                }

                if (message is not null)
                    throw Error(message, methodPos);
            }
            finally { b.Dispose(); }
        }

        /// <summary>
        /// Reads the statements of a method body or of a scope block up to and including its '}',
        /// whose position it returns.
        /// </summary>
        [SkipLocalsInit]
        private Position ReadCodeBlock(MethodDef method, ref CilBuilder b, ref SequencePoint? sequencePoint)
        {
            ref IlTokenReader reader = ref tokenReader;
            NextWord next = default;
            Position position;

            while (true)
            {
                if (!next.HasValue)
                {
                    switch (reader.Peek(out position))
                    {
                        case '}':
                            reader.MoveNextNoSkipWhite();
                            return position;
                        case '{':
                            reader.MoveNextNoSkipWhite();
                            ReadCodeBlock(method, ref b, ref sequencePoint);
                            continue;
                        case '.':
                            reader.MoveNextNoSkipWhite();
                            ReadBodyDirective(method, ref b, ref next, ref sequencePoint, position);
                            continue;
                        case IlTokenReader.NoCharReadResult:
                            throw Error("'}' expected. Unclosed method body.", position);
                    }
                }

                string? word = ReadOpCodeOrLabel(ref next, out position, out bool isSpan);
                if (word is null || (word.Length | (isSpan ? 1 : 0)) == 0)
                    throw Error("Unexpected token. Instruction, label or directive expected.", position);

                if (reader.CompareRead(':') == IlTokenReader.CharsEqualResult)
                {
                    if (!b.DefineLabel(word))
                        throw Error("Duplicate label. Label: '" + word + "'", position);
                    continue;
                }

                if (isSpan || !OpCodeX.TryParse(word, out OpCode opCode))
                    throw Error("Unknown instruction: '" + word + "'.", position);

                ReadInstruction(method, opCode, ref b, ref next, ref sequencePoint);
            }
        }

        /// <summary>
        /// Reads the directive after a '.' in a method body. Declaration directives are left to
        /// TryReadMethodDirective.
        /// </summary>
        [SkipLocalsInit]
        private void ReadBodyDirective(MethodDef method, ref CilBuilder b, ref NextWord next, ref SequencePoint? sequencePoint, in Position position)
        {
            ref IlTokenReader reader = ref tokenReader;
            string? directive = reader.ReadWordNoSkipWhite(out bool isSpan);
            Position pos;

            switch (isSpan ? null : directive)
            {
                case "maxstack":
                    ParsingErrorCode errorCode = reader.TryReadInteger(out ushort maxStack, out pos);
                    if (errorCode != ParsingErrorCode.NoError)
                        throw Error(Number.GetErrorMessageInt(errorCode, "Max stack", 2), pos);
                    b.MaxStack = maxStack;
                    return;

                case "locals":
                    var locals = ReadLocals(method, ref next, out bool init);
                    b.InitLocals |= init;
                    // A second .locals adds its locals to those of the first.
                    foreach (var local in locals)
                    {
                        if (b.Locals.ContainsKey(local.Key))
                            throw Error("Duplicate local index.", position);
                        b.Locals.Add(local.Key, local.Value);
                    }
                    return;

                case "entrypoint":
                    source.EntryPoint = method;
                    return;

                case "try":
                    ReadTryBlock(method, ref b, ref next, ref sequencePoint);
                    return;

                case "line":
                    var sp = ReadLine();
                    if (b.DebugType != DebugType.None)
                        sequencePoint = sp;
                    return;
            }

            if (directive is null || !TryReadMethodDirective(directive, method))
                throw Error("Unknown directive in method body: '." + directive + "'.", position);
        }

        /// <summary>
        /// Reads a .try block, by labels or as a scope block, and its handler clauses: 'catch' type,
        /// 'finally', 'fault' or 'filter' (by label or scope block), each followed by its handler, a
        /// scope block or 'handler' label range.
        /// </summary>
        [SkipLocalsInit]
        private void ReadTryBlock(MethodDef method, ref CilBuilder b, ref NextWord next, ref SequencePoint? sequencePoint)
        {
            ref IlTokenReader reader = ref tokenReader;
            Position position;

            if (!ReadLabelRange(ref reader, true, out IndexOrLabelBlock tryBlock))
            {
                if (reader.Read(out position) != '{')
                    throw Error("Scope block or label range expected in .try directive. Expected format: \".try {ScopeBlock}\" | \".try {Label} to {Label}\"", position);
                tryBlock = ReadScopeBlock(method, ref b, ref sequencePoint);
            }

            bool any = false;
            while (true)
            {
                string? word = next.Read(ref reader, out position, out bool isSpan);
                ExceptionHandlerType handlerType;
                ITypeDefOrRef? catchType = null;
                IndexOrLabel filter = default;

                switch (isSpan ? null : word)
                {
                    case "catch":
                        handlerType = ExceptionHandlerType.Catch;
                        catchType = X.ToTypeDefOrRef(ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult), source);
                        break;
                    case "finally":
                        handlerType = ExceptionHandlerType.Finally;
                        break;
                    case "fault":
                        handlerType = ExceptionHandlerType.Fault;
                        break;
                    case "filter":
                        handlerType = ExceptionHandlerType.Filter;
                        if (reader.CompareRead('{') == IlTokenReader.CharsEqualResult)
                        {
                            // The filter block runs up to the handler block that follows it.
                            filter = new IndexOrLabel(b.GetInstructionCount());
                            ReadCodeBlock(method, ref b, ref sequencePoint);
                        }
                        else filter = new IndexOrLabel(new Label(ReadLabelName(ref next), -1));
                        break;
                    default:
                        if (!any)
                            throw Error("Handler clause expected: 'catch', 'filter', 'finally' or 'fault'.", position);
                        // The word starts the next statement.
                        if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                            next = new(word, isSpan, in position);
                        return;
                }

                b.AddExceptionHandler(tryBlock, filter, ReadHandlerBlock(method, ref b, ref next, ref sequencePoint), handlerType, catchType!);
                any = true;
            }
        }

        /// <summary>
        /// Reads a handler block: a scope block or "handler Label to Label".
        /// </summary>
        [SkipLocalsInit]
        private IndexOrLabelBlock ReadHandlerBlock(MethodDef method, ref CilBuilder b, ref NextWord next, ref SequencePoint? sequencePoint)
        {
            ref IlTokenReader reader = ref tokenReader;
            string? word = next.Read(ref reader, out Position position, out bool isSpan);

            if (word is not null && !isSpan)
            {
                if (word.Length == 0 && reader.CompareRead('{', out position) == IlTokenReader.CharsEqualResult)
                    return ReadScopeBlock(method, ref b, ref sequencePoint);
                if (word == "handler" && ReadLabelRange(ref reader, false, out IndexOrLabelBlock block))
                    return block;
            }

            throw Error("Scope block or label range for handler clause expected. Expected format: \"{ScopeBlock}\" | \"handler {Label} to {Label}\"", position);
        }

        /// <summary>
        /// Reads a scope block after its '{' and gives the range of the instructions it added.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IndexOrLabelBlock ReadScopeBlock(MethodDef method, ref CilBuilder b, ref SequencePoint? sequencePoint)
        {
            int start = b.GetInstructionCount();
            ReadCodeBlock(method, ref b, ref sequencePoint);
            return new IndexOrLabelBlock(start, b.GetInstructionCount());
        }

        /// <summary>
        /// Reads an instruction name or label: words joined by '.', whose segments may start with a
        /// digit ("ldc.i4.0") or be empty ("tail.").
        /// </summary>
        [SkipLocalsInit]
        private string? ReadOpCodeOrLabel(ref NextWord next, out Position position, out bool isSpan)
        {
            ref IlTokenReader reader = ref tokenReader;
            string? word = next.Read(ref reader, out position, out isSpan), segment;

            if (word is null || isSpan || word.Length == 0)
                return word;

            while (reader.CompareReadNoSkipWhite('.') == IlTokenReader.CharsEqualResult)
            {
                if ((segment = reader.ReadWordNoSkipWhite()) is not null && segment.Length == 0)
                    segment = reader.ReadIntegerNoSkipWhite(out _, 10);
                word = word + "." + segment;
            }
            return word;
        }

        [SkipLocalsInit]
        private string ReadLabelName(ref NextWord next)
        {
            string? name = ReadOpCodeOrLabel(ref next, out Position position, out bool isSpan);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error("Label expected.", position);
            return name;
        }

        /// <summary>
        /// Reads the operand the instruction's operand type asks for and adds the instruction.
        /// </summary>
        [SkipLocalsInit]
        private void ReadInstruction(MethodDef method, OpCode opCode, ref CilBuilder b, ref NextWord next, ref SequencePoint? sequencePoint)
        {
            ref IlTokenReader reader = ref tokenReader;
            ParsingErrorCode errorCode = ParsingErrorCode.NoError;
            Position position;
            string? word;
            bool isSpan;
            object? operand;
            sbyte size;
            int c;

            switch (opCode.OperandType)
            {
                case OperandType.InlineNone:
                    operand = null;
                    break;

                case OperandType.ShortInlineI:
                    if (opCode.Code == Code.Ldc_I4_S)
                    {
                        errorCode = reader.TryReadInteger(out sbyte i1, out position);
                        (operand, size) = (i1, -1);
                    }
                    else
                    {
                        errorCode = reader.TryReadInteger(out byte u1, out position);
                        (operand, size) = (u1, 1);
                    }
                    goto CheckInteger;

                case OperandType.InlineI:
                    errorCode = reader.TryReadInteger(out int i4, out position);
                    (operand, size) = (i4, -4);
                    goto CheckInteger;

                case OperandType.InlineI8:
                    errorCode = reader.TryReadInteger(out long i8, out position);
                    (operand, size) = (i8, -8);
                    goto CheckInteger;

                case OperandType.ShortInlineR:
                    if ((errorCode = reader.TryReadFloat(out float r4, out position)) != ParsingErrorCode.NoError)
                        throw Error(Number.GetErrorMessageFloat(errorCode, true), position);
                    operand = r4;
                    break;

                case OperandType.InlineR:
                    if ((errorCode = reader.TryReadFloat(out double r8, out position)) != ParsingErrorCode.NoError)
                        throw Error(Number.GetErrorMessageFloat(errorCode, false), position);
                    operand = r8;
                    break;

                case OperandType.InlineString:
                    if ((operand = reader.ReadStringSpan(out position)) is null)
                    {
                        // bytearray ( bytes ) gives the string of those UTF-16 code units.
                        if ((word = reader.ReadWord(out position, out isSpan)) is null || isSpan || word != "bytearray")
                            throw Error("String expected. Expected format: \"text\" | bytearray ( bytes )", position);
                        operand = Encoding.Unicode.GetString(reader.ReadBlob());
                    }
                    break;

                case OperandType.InlineField:
                    operand = ReadFieldRef(method, ref next);
                    break;

                case OperandType.InlineMethod:
                    operand = ReadMethodRef(method, ref next, out _);
                    break;

                case OperandType.InlineType:
                    operand = X.ToTypeDefOrRef(ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult), source);
                    break;

                case OperandType.InlineTok:
                    // 'method' and 'field' name a member; anything else is a type.
                    word = reader.ReadWord(out position, out isSpan);
                    if (!isSpan && word == "method")
                        operand = ReadMethodRef(method, ref next, out _);
                    else if (!isSpan && word == "field")
                        operand = ReadFieldRef(method, ref next);
                    else
                    {
                        if (word is not null && (word.Length | (isSpan ? 1 : 0)) != 0)
                            next = new(word, isSpan, in position);
                        operand = X.ToTypeDefOrRef(ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowTypeDefOrRefResult), source);
                    }
                    break;

                case OperandType.InlineSig:
                    var callingConvention = ReadCallingConvention(ref next);
                    var retType = ReadTypeSig(method, ref next, ReadTypeSigFlags.AllowFnPtr);
                    if (next.HasValue)
                        throw Error("Method parameters expected.", next.Position);
                    operand = new MethodSig(callingConvention, 0, retType, ReadMethodParamSig(method, out next));
                    break;

                case OperandType.InlineVar:
                case OperandType.ShortInlineVar:
                    operand = ReadVariable(method, opCode, ref b);
                    break;

                case OperandType.InlineBrTarget:
                case OperandType.ShortInlineBrTarget:
                    // A number is a byte offset from the end of the branch, a word a label.
                    if (reader.Peek() is '-' or (>= '0' and <= '9'))
                    {
                        if (opCode.OperandType == OperandType.ShortInlineBrTarget)
                        {
                            errorCode = reader.TryReadInteger(out sbyte offset1, out position);
                            (operand, size) = (offset1, -1);
                        }
                        else
                        {
                            errorCode = reader.TryReadInteger(out int offset4, out position);
                            (operand, size) = (offset4, -4);
                        }
                        goto CheckInteger;
                    }
                    operand = new Label(ReadLabelName(ref next), -1);
                    break;

                case OperandType.InlineSwitch:
                    if (reader.Read(out position) != '(')
                        throw Error("'(' expected followed by the switch labels.", position);

                    ListBuilder<Label> labels = default;
                    if (reader.CompareRead(')') != IlTokenReader.CharsEqualResult)
                    {
                        do labels.Add(new Label(ReadLabelName(ref next), -1));
                        while ((c = reader.Read(out position)) == ',');

                        if (c != ')')
                        {
                            labels.Dispose();
                            throw Error("')' expected. Unclosed switch label list.", position);
                        }
                    }

                    b.AddSwitch(opCode, ref labels, sequencePoint!);
                    sequencePoint = null;
                    return;

                default:
                    throw Error("Unsupported operand type: " + opCode.OperandType + ".", reader.Position);
            }

        Add:
            b.Add(new Instruction(opCode, operand) { SequencePoint = sequencePoint });
            sequencePoint = null;
            return;

        CheckInteger:
            if (errorCode == ParsingErrorCode.NoError)
                goto Add;
            throw Error(Number.GetErrorMessageInt(errorCode, "Operand", size), position);
        }

        /// <summary>
        /// Reads the argument or local an instruction names, by number or by name.
        /// </summary>
        [SkipLocalsInit]
        private object ReadVariable(MethodDef method, OpCode opCode, ref CilBuilder b)
        {
            ref IlTokenReader reader = ref tokenReader;
            bool isArg = opCode.Code is Code.Ldarg or Code.Ldarg_S or Code.Ldarga or Code.Ldarga_S or Code.Starg or Code.Starg_S;
            Position position;
            string? name = null;
            ushort index = 0;

            if (reader.Peek() is >= '0' and <= '9')
            {
                ParsingErrorCode errorCode = reader.TryReadInteger(out index, out position);
                if (errorCode != ParsingErrorCode.NoError)
                    throw Error(Number.GetErrorMessageInt(errorCode, isArg ? "Argument index" : "Local index", 2), position);
            }
            else if ((name = reader.ReadWord(out position, out bool isSpan)) is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(isArg ? "Argument name or index expected." : "Local name or index expected.", position);

            if (isArg)
            {
                var parameters = method.Parameters;
                if (name is null)
                {
                    if (index < parameters.Count)
                        return parameters[index];
                }
                else
                {
                    foreach (var parameter in parameters)
                        if (parameter.Name == name)
                            return parameter;
                }
                throw Error("Argument not found: '" + (name ?? index.ToString()) + "'.", position);
            }

            if (name is null)
            {
                if (b.Locals.TryGetValue(index, out Local? local))
                    return local;
            }
            else
            {
                foreach (var local in b.Locals.Values)
                    if (local.Name == name)
                        return local;
            }
            throw Error("Local not found: '" + (name ?? index.ToString()) + "'.", position);
        }

        /// <summary>
        /// Reads a field reference: field type, owner type, '::' and the field name. A field of a
        /// type of the target module comes back as its FieldDef, made pending when not yet declared.
        /// </summary>
        [SkipLocalsInit]
        private IField ReadFieldRef(MethodDef method, ref NextWord next)
        {
            ref IlTokenReader reader = ref tokenReader;
            TypeSig fieldType = ReadTypeSig(method, ref next, out Position position, out _, out _, default, ReadTypeSigFlags.AllowFnPtr | ReadTypeSigFlags.AllowArrayBracesToBeAsmRef, TypeDefKind.None);
            ITypeDefOrRef owner = X.ToTypeDefOrRef(ReadTypeSig(method, ref next, out Position pos, out _, out _, default, ReadTypeSigFlags.AllowTypeDefOrRefResult, TypeDefKind.None), source);

            if (next.HasValue || reader.Read(out pos) != ':' || reader.CompareReadNoSkipWhite(':') != IlTokenReader.CharsEqualResult)
                throw Error("'::' expected followed by the field name.", next.HasValue ? next.Position : pos);

            string? name = ReadDottedName(ref next, ref pos, out bool isSpan, NameOwnerCode.Field);
            if (name is null || (name.Length | (isSpan ? 1 : 0)) == 0)
                throw Error(NameOwnerCode.Field.GetError(), pos);

            var fieldSig = new FieldSig(fieldType);
            if (owner is not TypeDef ownerDef)
                return UpdateRowId(new MemberRefUser(source, UTF8StringPool.Intern(name), fieldSig, owner))!;

            FieldDef? field = ownerDef.FindField(name, fieldSig, (SigComparerOptions)0x901E2, source);
            if (field is null && merger.pendingFieldDefs.GetOrAdd(new PendingFieldDef(field = new FieldDefUser(UTF8StringPool.Intern(name), fieldSig) { DeclaringType2 = ownerDef }, reader.FileName, in position), out var item))
                field = item.Value!;
            return UpdateRowId(field)!;
        }
    }
}

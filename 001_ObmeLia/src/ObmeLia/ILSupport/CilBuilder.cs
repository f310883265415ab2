/*
 * Builds a CIL method body step by step. Add and AddSwitch append instructions and advance a
 * running byte offset in Size. DefineLabel ties a label name to the index of the next instruction,
 * and AddExceptionHandler records handler ranges. All three share one label set keyed by name, so
 * a label used before it is defined still receives its index. Write runs last: it turns labels and
 * raw branch offsets into target instructions, then builds or refills the method's CilBody, adds a
 * sequence point, checks the max stack and relinks PDB scope locals.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Threading;
using ObmeLia.ILSupport.Extensions;
using ObmeLia.Memory;
using dnlib.Threading;
using dnlib.DotNet.Emit;
using dnlib.DotNet.Writer;
using dnlib.DotNet.Pdb;
using dnlib.DotNet;
using System;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// This is a mutable struct. A copy shares the labels set and Locals, but has its own Size and
    /// its own instruction and handler builders, so helpers receive it by ref.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    unsafe struct CilBuilder : IDisposable
    {
        /// <summary>
        /// Running byte length of every appended instruction, opcode plus operand. It is kept as a
        /// ulong so it can grow past uint, while instruction offsets are capped at uint.MaxValue.
        /// </summary>
        public ulong Size;
        /// <summary>
        /// A value of 8 means no max stack was stated, and DoBody then skips its comparison.
        /// </summary>
        private ushort userMaxStack;
        public bool InitLocals;
        public DebugType DebugType;
        /// <summary>
        /// Handler ranges are kept unresolved here until Write converts them in order.
        /// </summary>
        private ListBuilder<ExceptionHandlerBuilder> ehbs;
        private ListBuilder<Instruction> instrs;
        /// <summary>
        /// Holds one stored Label per name. Every later reference to that name is swapped for the
        /// stored instance, so DefineLabel's TargetIndex is seen by all users.
        /// </summary>
        private HashSet<Label> labels;
        /// <summary>
        /// The values become the body's variables in ascending key order.
        /// </summary>
        public SortedList<uint, Local> Locals;
        private ModuleDef module;
        private void* reader;

        /// <summary>
        /// Starts an empty body for a method of module: no instructions, labels, handlers or
        /// locals, and a stated max stack of 8 (unchecked) until MaxStack sets another.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CilBuilder(ModuleDef module, DebugType debugType)
        {
            // Zeroes every field, including Size and the two list builders, before the rest are
            // set.
            this = default;
            this.module = module;
            DebugType = debugType;
            userMaxStack = 8;
            labels = new(Comparison.Equality.Generic.LabelEqualityComparer.Default);
            Locals = new();
        }

        /// <summary>
        /// The depth stated by .maxstack.
        /// </summary>
        public ushort MaxStack
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            readonly get => userMaxStack;
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => userMaxStack = value;
        }

        /// <summary>
        /// The instruction index of the defined label of label's name, or -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal readonly int GetTargetIndex(Label label)
            => labels.TryGetValue(label, out var alias) ? alias.TargetIndex : label.TargetIndex;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
        }

        /// <summary>
        /// Rewrites each operand in place. A Label becomes its target Instruction, and a label list
        /// becomes an Instruction array, with its builder disposed. An int or sbyte branch operand
        /// is read as a byte offset from the end of the branch and resolved by summing instruction
        /// sizes. Any other operand is left as it is.
        /// </summary>
        [SkipLocalsInit]
        private void CompileLabels(IList<Instruction> instrList)
        {
            var count = instrList.Count;
            var index = 0;

            // Scratch builder reused for every switch and disposed once, at the end.
            ListBuilder<Instruction> reference = default;

            try
            {
                while (index != count)
                {
                    var instr = instrList[index++];
                    // A ref to the operand, so assigning to it replaces the instruction's operand.
                    ref object operand = ref instr.Operand;

                    switch (operand)
                    {
                        case Label single:
                            operand = Label.GetTarget(single, instrList, ref this);
                            continue;
                        case ListBuilder<Label> multi:
                            try
                            {
                                var arr = multi.arr;
                                int labelCount;

                                // A list of 0 or 1 labels is kept in elem rather than arr, so
                                // these sizes are handled apart.
                                switch (labelCount = multi.count)
                                {
                                    case 0:
                                        operand = Array.Empty<Instruction>();
                                        continue;
                                    case 1:
                                        operand = new Instruction[] { Label.GetTarget(multi.elem, instrList, ref this) };
                                        continue;
                                }
                                
                                // Clearing first stops targets from an earlier switch from
                                // carrying into this one.
                                reference.Clear();
                                reference.EnsureCapacity(labelCount);
                                var labelIndex = 0;

                                do
                                {
                                    reference.Add(Label.GetTarget(arr.GetRef(labelIndex), instrList, ref this));
                                }
                                while (++labelIndex != labelCount);

                            }
                            finally
                            {
                                multi.Dispose();
                            }

                            // ToArray gives this switch its own array, so the scratch builder can
                            // be cleared and reused.
                            operand = reference.ToArray();
                            continue;
                    }

                    switch (instr.OpCode.OperandType)
                    {
                        case OperandType.InlineBrTarget:
                        case OperandType.ShortInlineBrTarget:

                            int value;
                            switch (operand)
                            {
                                case int val:
                                    value = val;
                                    break;
                                case sbyte val:
                                    value = val;
                                    break;
                                default:
                                    // An operand that is already an Instruction, or any other
                                    // non-numeric value, is left unchanged.
                                    continue;
                            }

                            // position already points past the branch, since index was
                            // incremented.
                            int offset = 0;
                            int position = index;

                            // A backward walk starts with the branch itself, so offset first
                            // reaches the branch's own start. For example, with value -5, a 2-byte
                            // br.s gives -2, and a 3-byte instruction before it gives -5, which is
                            // at or before -5, so that instruction is chosen.
                            if (value < 0)
                            {
                                while (position != 0)
                                {
                                    var current = instrList[--position];
                                    offset -= current.OpCode.Size;
                                    switch (current.OpCode.OperandType)
                                    {
                                        case OperandType.InlineBrTarget:
                                        case OperandType.InlineField:
                                        case OperandType.InlineI:
                                        case OperandType.InlineMethod:
                                        case OperandType.InlineSig:
                                        case OperandType.InlineString:
                                        case OperandType.InlineTok:
                                        case OperandType.InlineType:
                                        case OperandType.ShortInlineR:
                                            offset -= 4;
                                            break;
                                        case OperandType.InlineI8:
                                        case OperandType.InlineR:
                                            offset -= 8;
                                            break;
                                        case OperandType.InlineSwitch:
                                            // Switches earlier in the list have already been
                                            // rewritten to Instruction arrays, which is why the
                                            // generic collection cast works here.
                                            offset -= (((ICollection<Instruction>)current.Operand).Count + 1) * 4;
                                            break;
                                        case OperandType.InlineVar:
                                            offset -= 2;
                                            break;
                                        case OperandType.ShortInlineBrTarget:
                                        case OperandType.ShortInlineI:
                                        case OperandType.ShortInlineVar:
                                            offset -= 1;
                                            break;
                                    }

                                    // If the walk reaches the start without a match, the operand
                                    // stays numeric.
                                    if (offset <= value)
                                    {
                                        operand = current;
                                        break;
                                    }
                                }
                                continue;
                            }

                            // A forward walk compares each instruction's start before adding its
                            // size, so a value of 0 resolves to the instruction right after the
                            // branch.
                            while (position != count)
                            {
                                var current = instrList[position++];
                                // As above, the first instruction starting at or past the value is
                                // chosen, and an unreached value leaves the operand unchanged.
                                if (offset >= value)
                                {
                                    operand = current;
                                    break;
                                }
                                // For example, with value 3 and following sizes 2 and 5, the
                                // offsets are 0, then 2, then 7, so the third instruction after
                                // the branch is chosen.
                                offset += current.OpCode.Size;
                                switch (current.OpCode.OperandType)
                                {
                                    case OperandType.InlineBrTarget:
                                    case OperandType.InlineField:
                                    case OperandType.InlineI:
                                    case OperandType.InlineMethod:
                                    case OperandType.InlineSig:
                                    case OperandType.InlineString:
                                    case OperandType.InlineTok:
                                    case OperandType.InlineType:
                                    case OperandType.ShortInlineR:
                                        offset += 4;
                                        break;
                                    case OperandType.InlineI8:
                                    case OperandType.InlineR:
                                        offset += 8;
                                        break;
                                    case OperandType.InlineSwitch:
                                        // A later switch still holds its label list, so the
                                        // count is read through the non-generic collection.
                                        offset += (((System.Collections.ICollection)current.Operand).Count + 1) * 4;
                                        break;
                                    case OperandType.InlineVar:
                                        offset += 2;
                                        break;
                                    case OperandType.ShortInlineBrTarget:
                                    case OperandType.ShortInlineI:
                                    case OperandType.ShortInlineVar:
                                        offset += 1;
                                        break;
                                }
                            }

                            break;
                    }

                }
            }
            finally
            {
                // Runs even if a label lookup throws.
                reference.Dispose();
            }

        }

        /// <summary>
        /// Resolves labels, then either builds a new CilBody for a method that has none or refills
        /// the existing one while holding a lock on it. Returns null on success, or the error text
        /// from DoBody.
        /// </summary>
        [SkipLocalsInit]
        public string? Write(MethodDef method, string fileName, Position start, Position end)
        {
            var instrList = instrs.ToIList();

            CompileLabels(instrList);

            ref var exceptionHandlerBuilders = ref ehbs;

            // The PDB method is taken before FreeMethodBody2 runs, so DoBody can attach it to the
            // rebuilt body.
            var pdbMethod = (method.MethodBody as CilBody)?.PdbMethod;
            var pdbState = module.PdbState;

            method.FreeMethodBody2();

            SequencePoint? sequencePoint = null;

            if (pdbState is not null)
            {
                // The cap is int.MaxValue - 1 so that adding 1 still fits in an int. Line offset 0
                // becomes StartLine 1, and an offset above the cap leaves that field unset.
                const ulong maxZeroBasedOffset = int.MaxValue - 1ul;

                sequencePoint = new SequencePoint { Document = X.CreatePdbDocument(fileName, pdbState) };

                ulong value;
                if ((value = start.LineOffset) <= maxZeroBasedOffset)
                {
                    sequencePoint.StartLine = (int)value + 1;
                    // A column is set only when its line was set.
                    if ((value = start.ColumnOffset) <= maxZeroBasedOffset)
                    {
                        sequencePoint.StartColumn = (int)value + 1;
                    }
                }

                if ((value = end.LineOffset) <= maxZeroBasedOffset)
                {
                    sequencePoint.EndLine = (int)value + 1;
                    if ((value = end.ColumnOffset) <= maxZeroBasedOffset)
                    {
                        sequencePoint.EndColumn = (int)value + 1;
                    }
                }
            }

            int count = exceptionHandlerBuilders.count;

            // When the method has no CilBody, a new body is built from the builder's lists.
            if (method.MethodBody is not CilBody body)
            {
                List<ExceptionHandler> exceptionHandlers = new(count);
                WriteExceptionHandlersTo(count, exceptionHandlers, in exceptionHandlerBuilders, instrList);

                Locals.TrimExcess();

                body = new(InitLocals, instrList, exceptionHandlers, Locals.Values);
                // Index 0 is read here, so a module with PDB state needs at least one instruction
                // at this point.
                if (sequencePoint is not null) instrList[default].SequencePoint = sequencePoint;

                // The body is only attached to the method if checks pass. Under Full the forms
                // DoBody left as written are not shortened here either.
                var error = DoBody(body, pdbMethod);
                // In this path a failed check leaves the method without the new body.
                if (error is null)
                {
                    method.SetMethodBody2(body, DebugType != DebugType.Full);
                }

                return error;
            }

            // Serializes with other code that locks the same body while its lists are cleared and
            // refilled.
            Monitor.Enter(body);
            try
            {
                body.InitLocals = InitLocals;

                var localsList = body.Variables;

                // The body's locals are replaced in Locals key order.
                localsList.Clear();
                foreach (var local in Locals.Values)
                    localsList.Add(local);

                var exceptionHandlers = body.ExceptionHandlers;
                exceptionHandlers.Clear();
                WriteExceptionHandlersTo(count, exceptionHandlers, in exceptionHandlerBuilders, instrList);

                var instructions = body.Instructions;
                instructions.Clear();

                foreach (var instr in instrList)
                    instructions.Add(instr);

                if (sequencePoint is not null) instructions[default].SequencePoint = sequencePoint;

                // In this path the body is already refilled when DoBody runs, so an error still
                // leaves the new contents in place.
                return DoBody(body, pdbMethod);
            }
            finally
            {
                Monitor.Exit(body);
            }
        }

        /// <summary>
        /// When count &gt;&gt;&gt; 1 is non-zero there are two or more handlers, stored in arr. A
        /// count of 1 is stored in elem. Handler order is kept.
        /// </summary>
        private void WriteExceptionHandlersTo(int count, IList<ExceptionHandler> exceptionHandlers, in ListBuilder<ExceptionHandlerBuilder> ehbs, IList<Instruction> instrList)
        {
            int i = default;
            if (count >>> 1 != default)
            {
                do
                {
                    exceptionHandlers.Add(ehbs.arr.GetRef(i).ToExceptionHandler(instrList, ref this));
                }
                while (++i != count);
                return;
            }

            if (count != default)
            {
                ExceptionHandlerBuilder ehb = ehbs.elem;
                exceptionHandlers.Add(ehb.ToExceptionHandler(instrList, ref this));
            }
        }

        /// <summary>
        /// Shortens forms unless DebugType is Full, then computes the max stack and compares it
        /// with the stated value. Stores the max stack in the body, then points the PDB scope at
        /// the new instructions and locals.
        /// </summary>
        [SkipLocalsInit]
        private string? DoBody(CilBody body, PdbMethod pdbMethod)
        {
            if (DebugType != DebugType.Full)
            {
                // Uses dnlib's passes that rewrite instructions to short macro and branch forms
                // where operands fit.
                body.OptimizeMacros();
                body.OptimizeBranches();
            }

            var instructions = body.Instructions;

            ushort userMaxStack;

            // The check runs only when the calculation succeeds and a value other than 8 was
            // stated. For example, a stated 3 against a computed 4 returns "Incorrect max stack.
            // MaxStack: 3 Correct: 4".
            if (MaxStackCalculator.GetMaxStack(instructions, body.ExceptionHandlers, out uint correctMaxStack) && (userMaxStack = this.userMaxStack) != 8 && correctMaxStack != userMaxStack)
            {
                return "Incorrect max stack. MaxStack: " + userMaxStack + " Correct: " + correctMaxStack;
            }

            // A depth that fits in 16 bits is stored and kept as computed. Otherwise 8 is used;
            // for example, 70000 >> 16 is 1.
            if ((correctMaxStack >> 16) == default)
            {
                body.MaxStack = (ushort)correctMaxStack;
                body.KeepOldMaxStack = true;
            }
            else
            {
                body.MaxStack = 8;
            }

            // The captured PDB method is reattached even when it is null.
            body.PdbMethod = pdbMethod;
            if (pdbMethod is not null && pdbMethod.Scope is PdbScope scope)
            {
                Monitor.Enter(scope);
                try
                {
                    var instructionCount = instructions.Count;
                    // The scope covers the first through the last instruction, or nothing when the
                    // body is empty.
                    if (instructionCount != 0)
                    {
                        scope.Start = instructions[0];
                        scope.End = instructions[instructionCount - 1];
                    }
                    else
                    {
                        scope.Start = null;
                        scope.End = null;
                    }

                    var localsList = body.Variables;

                    // Keyed by local index, so two locals sharing an Index would make Add throw.
                    var localsListMap = new Dictionary<int, Local>(localsList.Count);
                    foreach (var local in localsList)
                        localsListMap.Add(local.Index, local);

                    // A PDB local whose index matches is relinked and renamed from the body local.
                    // A PDB local with no match is left as it was.
                    foreach (var pdbLocal in scope.Variables)
                    {
                        if (pdbLocal is null)
                            continue;

                        var index = pdbLocal.Index;
                        if (localsListMap.TryGetValue(index, out var local))
                        {
                            localsListMap.Remove(index);
                            pdbLocal.Local = local;
                            pdbLocal.Name = local.Name;
                        }
                    }

                    // Body locals with no PDB entry get a new PdbLocal with default attributes.
                    foreach (var local in localsListMap.Values)
                        scope.Variables.Add(new PdbLocal(local, local.Name, default));

                    // Nested scopes are dropped, leaving a single flat scope.
                    scope.Scopes.Clear();
                }
                finally
                {
                    Monitor.Exit(scope);
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetInstructionCount() =>
            instrs.Count;

        /// <summary>
        /// Swaps each block's labels for the instances already in the label set, or registers them,
        /// so a later DefineLabel also fills these ranges. Resolution waits until Write.
        /// </summary>
        [SkipLocalsInit]
        public void AddExceptionHandler(IndexOrLabelBlock @try, IndexOrLabel filter, IndexOrLabelBlock handler, ExceptionHandlerType handlerType, ITypeDefOrRef catchType)
        {
            // Get the labels' alias

            var labels = this.labels;
            Label? value;
            if (@try.Init)
            {
                ref Label pLabelStart = ref @try.StartLabel;
                if ((value = pLabelStart) is not null)
                {
                    if (labels.TryGetValue(value, out Label alias))
                    {
                        pLabelStart = alias;
                    }
                    else labels.Add(value);

                    // An end label is examined only when its block's start label is non-null.
                    ref Label pLabelEnd = ref @try.EndLabel;
                    if ((value = pLabelEnd) is not null)
                    {
                        if (labels.TryGetValue(value, out alias))
                        {
                            pLabelEnd = alias;
                        }
                        else labels.Add(value);
                    }
                }
            }

            if (filter.Init)
            {
                ref Label pLabelFilter = ref filter.Label;
                if ((value = pLabelFilter) is not null)
                {
                    if (labels.TryGetValue(value, out var alias))
                    {
                        pLabelFilter = alias;
                    }
                    else labels.Add(value);
                }
            }

            if (handler.Init)
            {
                ref Label pLabelStart = ref handler.StartLabel;
                if ((value = pLabelStart) is not null)
                {
                    if (labels.TryGetValue(value, out var alias))
                    {
                        pLabelStart = alias;
                    }
                    else labels.Add(value);

                    ref Label pLabelEnd = ref handler.EndLabel;
                    if ((value = pLabelEnd) is not null)
                    {
                        if (labels.TryGetValue(value, out alias))
                        {
                            pLabelEnd = alias;
                        }
                        else labels.Add(value);
                    }
                }
            }

            // The blocks are stored with their labels already swapped for shared instances.
            ehbs.Add(new() { HandlerType = handlerType, CatchType = catchType, Try = @try, Filter = filter, Handler = handler });
        }

        /// <summary>
        /// Binds name to the index of the next instruction to be added. After 3 Adds the index is
        /// 3. Returns false if the name already has an index. A name already used by a switch or
        /// handler keeps its existing instance.
        /// </summary>
        [SkipLocalsInit]
        public bool DefineLabel(string name)
        {
            // This label serves only as a lookup key, or as the new entry when the name is unseen.
            var lbl = new Label(name, -1);
            if (labels.TryGetValue(lbl, out var value))
            {
                if (value.TargetIndex != -1)
                {
                    return false;
                }
                lbl = value;
            }
            else
            {
                labels.Add(lbl);
            }
            
            lbl.TargetIndex = instrs.Count;
            return true;
        }

        /// <summary>
        /// Accepts only the switch opcode. Every target label is aliased, and the labels builder is
        /// stored as the operand, to become an array in CompileLabels. Its size is (count + 1) * 4
        /// plus the opcode size; 3 labels with a 1-byte opcode take 17 bytes.
        /// </summary>
        [SkipLocalsInit]
        public void AddSwitch(OpCode opCode, ref ListBuilder<Label> labels, SequencePoint sequencePoint)
        {
            if (OpCodes.Switch != opCode)
                throw new ArgumentException("Must be switch instruction.", nameof(opCode));

            int switchSize;
            int count = labels.count;
            // 0 or 1 labels are held in elem, and more in arr, which is walked from the end.
            switch (count >>> 1)
            {
                case 0:
                    switchSize = (count + 1) * 4 + opCode.Size;
                    if (count != 0)
                        AddSwitch_DoLabel(ref labels.elem, this.labels);
                    break;
                default:
                    switchSize = (count + 1) * 4 + opCode.Size;
                    var labelsSet = this.labels;

                    do
                    {
                        AddSwitch_DoLabel(ref labels.arr.GetRef(--count), labelsSet);
                    }
                    while (count != 0);
                    break;
            }

            var offset = Size;

            Size = (uint)switchSize + offset;
            // The offset saturates at uint.MaxValue while Size keeps growing.
            instrs.Add(new(opCode, labels) { Offset = offset <= uint.MaxValue ? (uint)offset : uint.MaxValue, SequencePoint = sequencePoint });
        }

        /// <summary>
        /// A name seen before is replaced by its stored instance. A new one is marked undefined
        /// with -1 and registered, to be bound later by DefineLabel.
        /// </summary>
        [SkipLocalsInit]
        private static void AddSwitch_DoLabel(ref Label L, HashSet<Label> s)
        {
            var val = L;
            if (s.TryGetValue(val, out var alias))
            {
                L = alias;
                return;
            }
            else
            {
                val.TargetIndex = -1;
                s.Add(val);
            }
        }

        /// <summary>
        /// Appends an instruction and gives it the current Size as its offset. The operand byte
        /// count is chosen from the operand type. For example, a 1-byte ldc.i4 added at Size 10
        /// gets offset 10 and moves Size to 15. Labels inside the operand are not registered here.
        /// </summary>
        [SkipLocalsInit]
        public void Add(Instruction instr)
        {
            ulong addSize;

            switch (instr.OpCode.OperandType)
            {
                case OperandType.InlineBrTarget:
                case OperandType.InlineField:
                case OperandType.InlineI:
                case OperandType.InlineMethod:
                case OperandType.InlineSig:
                case OperandType.InlineString:
                case OperandType.InlineTok:
                case OperandType.InlineType:
                case OperandType.ShortInlineR:
                    addSize = 4;
                    break;

                case OperandType.InlineI8:
                case OperandType.InlineR:
                    addSize = 8;
                    break;

                case OperandType.InlineSwitch:
                    // Addition binds tighter than the shift, so 2 targets give (2 + 1) << 2 = 12
                    // bytes.
                    addSize = (uint)((IList<Instruction>)instr.Operand).Count + 1ul << 2;
                    break;

                case OperandType.InlineVar:
                    addSize = 2;
                    break;

                case OperandType.ShortInlineBrTarget:
                case OperandType.ShortInlineI:
                case OperandType.ShortInlineVar:
                    addSize = 1;
                    break;

                default:
                    // Operand types with no bytes, such as InlineNone, add nothing beyond the
                    // opcode.
                    addSize = default;
                    break;
            }

            var offset = Size;

            instr.Offset = offset <= uint.MaxValue ? (uint)offset : uint.MaxValue;
            Size = (uint)instr.OpCode.Size + addSize + offset;

            instrs.Add(instr);
        }

        /// <summary>
        /// One handler as recorded. Its labels or indexes are resolved against the final
        /// instruction list only when Write calls ToExceptionHandler.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        private struct ExceptionHandlerBuilder
        {
            public ExceptionHandlerType HandlerType;
            public IndexOrLabelBlock Try;
            public IndexOrLabelBlock Handler;
            public IndexOrLabel Filter;
            public ITypeDefOrRef CatchType;

            /// <summary>
            /// Each block yields its start target and returns its end through an out value, which
            /// then fills TryEnd and HandlerEnd.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [SkipLocalsInit]
            public ExceptionHandler ToExceptionHandler(IList<Instruction> instructions, ref CilBuilder builder) =>
                new(HandlerType)
                {
                    CatchType = CatchType,
                    TryStart = Try.GetTargets(instructions, out var tryEnd, ref builder),
                    FilterStart = Filter.GetTarget(instructions, ref builder),
                    HandlerStart = Handler.GetTargets(instructions, out var handlerEnd, ref builder),
                    TryEnd = tryEnd,
                    HandlerEnd = handlerEnd
                };
        }
    }
}

using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.MD;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// This walks one metadata table by row id, starting at 1 and stopping at the first row that
    /// does not resolve.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct MDTableEnumerator : IMDTableEnumerator, IMDTableEnumerator<IMDTokenProvider>
    {
        uint rid;
        IMDTokenProvider current;
        readonly uint table;
        readonly ModuleDef module;
        readonly GenericParamContext gpContext;

        public MDTableEnumerator(ModuleDef module, Table table)
        {
            this.gpContext = default;
            this.rid = 0U;
            this.current = null;
            this.module = module;
            // The table number goes in the top byte of a token. For example, the TypeDef table
            // with row 1 gives 0x02000001.
            this.table = (uint)table << 24;
        }

        public MDTableEnumerator(ModuleDef module, Table table, GenericParamContext gpContext)
        {
            this.rid = 0U;
            this.current = null;
            this.gpContext = gpContext;
            this.module = module;
            this.table = (uint)table << 24;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            // Setting rid to uint.MaxValue with a null current makes every later MoveNext return
            // false until Reset is called.
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            // After the first step, a null current means the previous row did not resolve. From
            // then on MoveNext keeps returning false and rid no longer advances.
            if (rid != 0U && current is null)
                return false;

            // Rows are 1-based, so rid is incremented before the token is built. A row that fails
            // to resolve ends the enumeration, even if later rows exist.
            uint token = table | ++rid;

            this.rid = rid;

            return (this.current = module.ResolveToken(token, gpContext)) is not null;
        }

        public IMDTokenProvider Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                // Current throws before the first MoveNext, after the end and after Dispose. Only
                // the low byte of rid is passed.
                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>
    /// This is the typed version. A row that resolves to something other than T becomes null
    /// through the as cast and ends the enumeration.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct MDTableEnumerator<T> : IMDTableEnumerator<T> where T : class, IMDTokenProvider
    {
        uint rid;
        T current;
        readonly uint table;
        readonly ModuleDef module;
        readonly GenericParamContext gpContext;

        public MDTableEnumerator(ModuleDef module, Table table)
        {
            this.gpContext = default;
            this.rid = 0U;
            this.current = default;
            this.module = module;
            this.table = (uint)table << 24;
        }

        public MDTableEnumerator(ModuleDef module, Table table, GenericParamContext gpContext)
        {
            this.rid = 0U;
            this.current = default;
            this.gpContext = gpContext;
            this.module = module;
            this.table = (uint)table << 24;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            uint token = table | ++rid;

            this.rid = rid;

            return (this.current = module.ResolveToken(token, gpContext) as T) is not null;
        }

        public T Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>Resolves a metadata token to its row, or null when it does not resolve.</summary>
    delegate IMDTokenProvider Resolution(uint token);

    /// <summary>Resolves a metadata token to its row within a generic context, or null when it does not resolve.</summary>
    delegate IMDTokenProvider GenericResolution(uint token, GenericParamContext gpContext);

    /// <summary>
    /// Rows are resolved through a delegate. The generic delegate is used when one is set, and the
    /// plain resolution delegate otherwise.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    struct MDTableEnumeratorMD<T> : IMDTableEnumerator<T> where T : class, IMDTokenProvider
    {
        uint rid;
        T current;
        readonly uint table;
        readonly GenericParamContext gpContext;
        readonly Resolution resolution;
        readonly GenericResolution genericResolution;

        private static NotSupportedException ErrorMDTableEnumeratorWrongTable(Table table) => new NotSupportedException("Resolution does not support MDTable: '" + table.ToString() + "'.");

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            uint token = table | ++rid;

            this.rid = rid;
            
            var genericResolution = this.genericResolution;

            // The direct (T) cast throws if the delegate returns a non-T object. A null result
            // still ends the enumeration normally.
            return (this.current = (T)(genericResolution is not null ? genericResolution(token, gpContext) : resolution(token))) is not null;
        }

        public T Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>
    /// This walks the Module table through token resolution, with the table fixed to Module.
    /// </summary>
    struct ModuleMDTableEnumerator : IMDTableEnumerator<ModuleDef>
    {
        uint rid;
        ModuleDef current;
        readonly ModuleDef module;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ModuleMDTableEnumerator(ModuleDef module)
        {
            this.rid = 0U;
            this.current = null;
            this.module = module;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            // Here the token is built from Table.Module, not from a stored table field.
            uint token = (uint)Table.Module << 24 | ++rid;

            this.rid = rid;

            return (this.current = module.ResolveToken(token) as ModuleDef) is not null;
        }

        public ModuleDef Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>
    /// This walks modules by rid through ResolveModule, with no token built.
    /// </summary>
    struct ModuleMDTableEnumeratorMD : IMDTableEnumerator<ModuleDef>
    {
        uint rid;
        ModuleDef current;
        readonly ModuleDefMD module;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ModuleMDTableEnumeratorMD(ModuleDefMD module)
        {
            this.rid = 0U;
            this.current = null;
            this.module = module;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            // The row id is stored before resolving. A failed lookup leaves rid on the failed row,
            // so MoveNext returns false from then on.
            this.rid = ++rid;

            return (this.current = module.ResolveModule(rid)) is not null;
        }

        public ModuleDef Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>
    /// This walks the TypeDef table through token resolution. A row that is not a TypeDef ends the
    /// enumeration.
    /// </summary>
    struct TypeDefMDTableEnumerator : IMDTableEnumerator<TypeDef>
    {
        uint rid;
        TypeDef current;
        readonly ModuleDef module;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TypeDefMDTableEnumerator(ModuleDef module)
        {
            this.rid = 0U;
            this.current = null;
            this.module = module;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            uint token = (uint)Table.TypeDef << 24 | ++rid;

            this.rid = rid;

            return (this.current = module.ResolveToken(token) as TypeDef) is not null;
        }

        public TypeDef Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }

    /// <summary>
    /// This walks the TypeDef table by rid through ResolveTypeDef, stopping at the first row that
    /// does not resolve.
    /// </summary>
    struct TypeDefMDTableEnumeratorMD : IMDTableEnumerator<TypeDef>
    {
        uint rid;
        TypeDef current;
        readonly ModuleDefMD module;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TypeDefMDTableEnumeratorMD(ModuleDefMD module)
        {
            this.rid = 0U;
            this.current = null;
            this.module = module;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose()
        {
            rid = uint.MaxValue;
            current = default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()
        {
            rid = 0U;
            current = default;
        }

        public bool MoveNext()
        {
            uint rid = this.rid;
            ref var current = ref this.current;

            if (rid != 0U && current is null)
                return false;

            this.rid = ++rid;

            return (this.current = module.ResolveTypeDef(rid)) is not null;
        }

        public TypeDef Current
        {
            get
            {
                uint rid = this.rid;
                if (rid > 0U)
                {
                    var current = this.current;
                    if (current is not null)
                    {
                        return current;
                    }
                }

                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current => Current;
    }
}

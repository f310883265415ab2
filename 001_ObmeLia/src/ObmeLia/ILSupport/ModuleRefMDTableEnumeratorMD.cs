/*
 * Walks a module's ModuleRef rows by resolving row ids 1, 2, 3 and so on through ResolveModuleRef
 * until one resolves to null. A rid of 0 means enumeration has not started, and current holds the
 * row from the last MoveNext.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.MD;

namespace ObmeLia.ILSupport {
    internal struct ModuleRefMDTableEnumeratorMD : IMDTableEnumerator<ModuleRef>, IEnumerator<ModuleRef>, IDisposable, IEnumerator {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ModuleRefMDTableEnumeratorMD(ModuleDefMD module) {
            this.rid = 0;
            this.current = default(ModuleRef);
            this.module = module;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose() {
            // Leaves a nonzero rid with a null current, so MoveNext then returns false and Current
            // throws.
            this.rid = uint.MaxValue;
            this.current = default(ModuleRef);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset() {
            this.rid = 0;
            this.current = default(ModuleRef);
        }

        public bool MoveNext() {
            uint rid = this.rid;
            // Once a resolve has returned null, later calls stop here without resolving again. For
            // example, if ids 1 and 2 resolve and 3 does not, the next call returns false.
            if (rid != 0 && this.current == null) {
                return false;
            }
            this.rid = (rid = rid + 1);
            ModuleRef current = this.module.ResolveModuleRef(rid);
            this.current = current;
            return current != null;
        }

        public ModuleRef Current {
            get {
                uint rid = this.rid;
                // Throws before the first MoveNext (rid 0) and after the end (current null).
                if (rid != 0) {
                    var current = this.current;
                    if (current != null) {
                        return current;
                    }
                }
                throw Error.InvalidOperationException_Enumeration((byte)rid);
            }
        }

        object IEnumerator.Current {
            get {
                return this.Current;
            }
        }

        private uint rid;

        private ModuleRef current;

        private readonly ModuleDefMD module;
    }
}

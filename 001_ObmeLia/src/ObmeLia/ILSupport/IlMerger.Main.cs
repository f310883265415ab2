using dnlib.DotNet;
using dnlib.DotNet.Writer;
using ObmeLia.Collections.Generic;
using System.Collections.Generic;
using FieldAttributes = dnlib.DotNet.FieldAttributes;

namespace ObmeLia.ILSupport
{
    public partial class IlMerger
    {
        /// <summary>
        /// The fields declared 'at' a data label, one per field; they get the data once every file is
        /// read.
        /// </summary>
        internal readonly ConcurrentSet<RvaDataRef> rvaDataRefs = new(new RvaDataRefEqualityComparer());

        /// <summary>
        /// The writer options that the header directives (.subsystem, .corflags, .imagebase,
        /// .file alignment, .stackreserve) set; null when no writer is known.
        /// </summary>
        internal ModuleWriterOptionsBase? writerOptions;

        /// <summary>
        /// Merges the IL files of the command line into module: makes the merge references lookup
        /// sources, reads each file, then resolves and compiles the data blocks and gives the fields
        /// declared 'at' a label their data. Every data label, type, field and method that was named
        /// but never declared is logged as an error with the file and position of its first use.
        /// </summary>
        /// <param name="module">The module the IL is merged into.</param>
        /// <param name="cmdLine">The command line with the IL files and the merge settings.</param>
        /// <param name="mergeRefs">The modules loaded from the assembly reference files.</param>
        /// <param name="options">The writer options the module is written with.</param>
        public static void Main(ModuleDef module, CommandLine cmdLine, ListBuilder<ModuleDef>? mergeRefs, ModuleWriterOptionsBase options)
        {
            var merger = new IlMerger(module)
            {
                overwrite = cmdLine.Overwrite,
                debugType = cmdLine.DebugType,
                logger = cmdLine.Logger,
                writerOptions = options,
            };

            if (mergeRefs is { } refs)
            {
                foreach (var mergeRef in refs)
                    merger.asmResolver.AddToCache(mergeRef);
            }

            foreach (var fileName in cmdLine.Files!)
            {
                var reader = new IlReader(merger, fileName);
                try { reader.ReadDeclarations(null); }
                finally { reader.tokenReader.Dispose(); }
            }

            merger.CompileRvaData();

            var logger = merger.logger;
            foreach (var pending in merger.pendingTypeDefs)
                logger.Error(global::Error.IlFormatException(pending));
            foreach (var pending in merger.pendingFieldDefs)
                logger.Error(global::Error.IlFormatException(in pending));
            foreach (var pending in merger.pendingMethodDefs)
                logger.Error(global::Error.IlFormatException(in pending));
        }

        /// <summary>
        /// Records that a field is declared at a data label; a later declaration of the same field
        /// replaces an earlier one.
        /// </summary>
        internal void AddRvaDataRef(RvaDataRef rvaDataRef)
        {
            rvaDataRefs.Remove(rvaDataRef);
            rvaDataRefs.Add(rvaDataRef);
        }

        /// <summary>
        /// Points each '&amp;(label)' data item at the block of its label, marks blocks that refer to
        /// themselves, compiles the blocks without error and sets the initial value of each field
        /// declared 'at' a label. A label that names no block is logged.
        /// </summary>
        private void CompileRvaData()
        {
            var datas = rvaDatas.Builder;
            foreach (var data in datas)
            {
                for (var node = data.Elements.First; node is not null; node = node.Next)
                {
                    if (node.Value is RvaDataRefItem item && !rvaDataDic.TryGetValue(item.Name, out item.Data))
                    {
                        data.IsError = item.IsError = true;
                        logger.Error(global::Error.IlFormatException(item));
                    }
                }
            }

            foreach (var data in datas)
            {
                if (data.Contains(data))
                {
                    data.IsError = true;
                    logger.Error(new IlFormatException("Data refers to itself. Data: '" + data.Name + "'", data.Position, data.FileName));
                }
                RvaData.CompileIfNoError(data);
            }

            foreach (var rvaDataRef in rvaDataRefs)
            {
                if (!rvaDataDic.TryGetValue(rvaDataRef.Label, out var data))
                    logger.Error(global::Error.IlFormatException(in rvaDataRef));
                else if (!data.IsErrorOrContainsError())
                {
                    var field = (FieldDef)rvaDataRef.Cite;
                    field.InitialValue = data.Data;
                    field.Attributes |= FieldAttributes.HasFieldRVA;
                }
            }
        }
    }
}

/*
 * Loads one module, rescopes its type references against a FrameworkLibrary built from the
 * options, and writes the result to the output file.
 */
using System;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Runtime.Versioning;
using System.IO;

using dnlib.DotNet;
using dnlib.DotNet.Writer;

using ObmeLia.Extensions;

namespace ObmeLia.ILSupport
{
    public static class FrameworkRedirect2
    {
        public static void Invoke(string input, string output, [MaybeNull] FrameworkLibraryOptions? options)
        {
            if (input is null) Throw.ArgumentNullException(ThrowArg.input);
            if (output is null) Throw.ArgumentNullException(ThrowArg.output);
            input = FileX.GetFullPath(input!);

            Logger logger = Logger.Default;
            options ??= new FrameworkLibraryOptions();
            try
            {
                // The input's directory joins the post-search paths of the given options object.
                // The library built below therefore also loads every file there, the input
                // included.
                _ = options.AddPostSearchPath(FileX.GetDirectoryName(input));

                var module = ModuleLoader2.Load(input, options.ModuleCreationOptions);
                try
                {
                    var library = new FrameworkLibrary(options);

                    library.Redirect(module, throwOnError: true);
                    Export(output, module, logger);
                }
                finally { module!.Dispose(); }
            }
            catch (ApplicationException e)
            {
                // An ApplicationException is only logged. Returning here also skips the HasError
                // check below.
                logger.Error(e);
                return;
            }
            // Errors reported to the logger while writing surface as a ModuleWriterException after
            // the module is disposed.
            if (logger.HasError) throw new ModuleWriterException();
        }

        [SkipLocalsInit]
        private static void Export(string output, ModuleDef source, Logger logger)
        {
            var writer = ModuleLoader2.GetModuleWriter(source, out var wopts);
            // Writer messages go to the same logger that Invoke checks afterwards.
            wopts.Logger                  = 
            wopts.MetadataLogger          = logger;

            wopts.ShareMethodBodies  =
            wopts.AddCheckSum        = true;

            using FileStream fs = new FileStream(output, FileMode.Create, FileAccess.ReadWrite, FileShare.None, 4096, FileX.GetDefaultFileOptions());
            // FileMode.Create truncates an existing output, and the stream is flushed even when
            // writing fails.
            try { writer.Write(fs); }
            finally { fs.Flush(); }
        }
    }
}

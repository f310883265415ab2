/*
 * Hosts two entry points for rewriting .NET modules with dnlib. Main parses the command line,
 * loads the input module, applies the options, runs IlMerger on it, optionally retargets it to a
 * requested framework and writes it out, disposing the merge references in a finally block. Main2
 * retargets every loadable file in a directory to one target framework moniker, choosing corlib,
 * framework name and search directories per moniker and writing results into a subfolder named
 * after the moniker. TryGetDirectoryNearVersion finds installed version directories for monikers
 * without a fixed path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.Writer;
using ObmeLia.Extensions;
using ObmeLia.Memory;
using ObmeLia.Runtime.InteropServices;

namespace ObmeLia.ILSupport
{
    public static class Program
    {
        [SkipLocalsInit]
        public static void Main(string[] args)
        {
            var logger = Logger.Default;
            try
            {
                var cmdLine = new CommandLine(ModuleLoader2.GetModuleCreationOptions(), args, logger);

                // Copy cmdline.Logger
                {
                    // Logger.Default is used when set; only a null default falls back to the
                    // command line's logger. Errors already logged while parsing stop the run
                    // before anything is loaded.
                    logger ??= cmdLine.Logger;
                    if (logger.HasError)
                        throw new ModuleWriterException();
                }

                // Init hands out mergeRefs; from here on the finally below disposes them whatever
                // happens.
                cmdLine.Init(out var mergeRefs);
                try
                {
                    // The using declaration disposes the module at the end of the try block,
                    // before the merge references are disposed.
                    using var m = ModuleLoader2.Load(cmdLine.Input, cmdLine.ModuleCreationOptions);
                    {
                        cmdLine.ApplyTo(m);
                        var writer = ModuleLoader2.GetModuleWriter(m, out var writerOptions);
                        // ApplyTo(writerOptions) runs before InitStrongName reads the options,
                        // so the signing setup sees the final writer options.
                        cmdLine.InitStrongName(m, cmdLine.ApplyTo(writerOptions));
                        // IlMerger.Main gets writerOptions after ApplyTo and InitStrongName have
                        // set them up.
                        IlMerger.Main(m, cmdLine, mergeRefs, writerOptions);

                        // Redirection happens only when a target framework was given and the
                        // assembly's attributes name a different one; if no framework can be read
                        // from them, the module keeps its framework.
                        if (cmdLine.TargetFrameworkName.TryGetValueOrDefault(out var v))
                            if (FrameworkName.TryGetFrameworkName(m.Assembly?.CustomAttributes, out var w) && !v.Equals(w))
                            {
                                var f = new FrameworkLibrary(new FrameworkLibraryOptions(cmdLine.ModuleCreationOptions) { FrameworkName = v });
                                // Each merge reference and its assembly are added as type finders
                                // for the redirect.
                                foreach (var u in mergeRefs)
                                {
                                    f.TypeDefFinders.Add(u);
                                    f.TypeDefFinders.Add(u.Assembly);
                                }
                                f.Redirect(m, true);
                            }

                        // Writing comes last, after merging and any redirection have changed m.
                        Export(cmdLine.Output, writer);
                    }
                }
                finally
                {
                    try
                    {
                        // Elements are disposed first; the inner finally still disposes the
                        // collection if one of them throws.
                        foreach (var v in mergeRefs)
                            v.Dispose();
                    }
                    finally
                    {
                        mergeRefs?.Dispose();
                    }
                }
            }
            catch (ApplicationException e)
            {
                // An ApplicationException is logged instead of propagating, and the method returns
                // without the error check below.
                _ = LoggerX.Error(logger, e);
                return;
            }

            // Errors that were logged without throwing still end the run with
            // ModuleWriterException.
            if (logger.HasError)
                throw new ModuleWriterException();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining), SkipLocalsInit]
        private static void Export(string output, ModuleWriterBase writer)
        {
            // FileMode.Create replaces any existing output file, and FileShare.Read lets other
            // readers open it while it is written.
            var stream = new FileStream(output, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096, FileX.GetDefaultFileOptions());
            try
            {
                try
                {
                    writer.Write(stream);
                }
                finally
                {
                    // Flush runs even if Write throws, and the outer finally closes the stream
                    // even if Flush throws.
                    stream.Flush();
                }
            }
            finally
            {
                stream.Close();
            }
        }

        [SkipLocalsInit]
        public static void Main2(string inputDir, string targetFrameworkMoniker)
        {
            // The path is made absolute first; a missing directory ends the call without output.
            if (!FileX.DirectoryExists(inputDir = FileX.GetFullPath(inputDir)))
                return;

            // Assemblies are matched by name only, ignoring version, token and culture.
            var options = new FrameworkLibraryOptions
            {
                AssemblyNameComparerFlags = AssemblyNameComparerFlags.Name,
            };

            // Known monikers get fixed install paths and version numbers; any other moniker is
            // parsed and its directories are searched for.
            switch (targetFrameworkMoniker)
            {
                case "net40":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.mscorlib);
                    options.FrameworkName = new FrameworkName(".NETFramework", new Version(4, 0), definition: ".NET Framework 4.0");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\");
                    break;

                case "net45":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.mscorlib);
                    options.FrameworkName = new FrameworkName(".NETFramework", new Version(4, 5), definition: ".NET Framework 4.5");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\");
                    break;

                // Both 4.8 monikers share one setup that reports version 4.8.
                case "net48" or "net481":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.mscorlib);
                    options.FrameworkName = new FrameworkName(".NETFramework", new Version(4, 8), definition: ".NET Framework 4.8");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework64\v4.0.30319\");
                    _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\");
                    break;

                case "netcoreapp3.1":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                    options.FrameworkName = new FrameworkName(".NETCoreApp", new Version(3, 1), definition: ".NET Core 3.1");
                    _ = options.AddPreSearchPath(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\3.1.9\");
                    break;

                case "net5.0":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                    options.FrameworkName = new FrameworkName(".NETCoreApp", new Version(5, 0), definition: ".NET 5.0");
                    _ = options.AddPreSearchPath(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\5.0.9\");
                    break;

                case "net6.0":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                    options.FrameworkName = new FrameworkName(".NETCoreApp", new Version(6, 0), definition: ".NET 6.0");
                    _ = options.AddPreSearchPath(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\6.0.1\");
                    break;

                case "net8.0":
                    options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                    options.FrameworkName = new FrameworkName(".NETCoreApp", new Version(8, 0), definition: ".NET 8.0");
                    _ = options.AddPreSearchPath(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\8.0.4\");
                    break;

                default:
                {
                    // versions starts as the two-part version text, so a parsed version 7.0 gives
                    // "7.0" for the framework description; it is then reused to hold each
                    // directory found.
                    var framework = FrameworkName.ParseTargetFrameworkMoniker(targetFrameworkMoniker, out var version);
                    var versions = version.ToString(2);
                    switch (framework)
                    {
                        case TargetFramework.Core:
                            options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                            options.FrameworkName = new FrameworkName(".NETCoreApp", version, definition: $".NET Core {versions}");
                            if (!string.IsNullOrEmpty(versions = TryGetDirectoryNearVersion(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\", version)))
                                _ = options.AddPreSearchPath(versions);
                            // Reference packs keep assemblies under ref and the moniker, so for
                            // version directory 7.0.5 and moniker net7.0 the added path ends in
                            // 7.0.5, ref, net7.0.
                            if (!string.IsNullOrEmpty(versions = TryGetDirectoryNearVersion(@"C:\Program Files\dotnet\packs\Microsoft.NETCore.App.Ref\", version)))
                                _ = options.AddPreSearchPath(Path.Combine(versions, "ref\\", targetFrameworkMoniker));
                            break;

                        case TargetFramework.NET:
                            options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                            options.FrameworkName = new FrameworkName(".NETCoreApp", version, definition: $".NET {versions}");
                            if (!string.IsNullOrEmpty(versions = TryGetDirectoryNearVersion(@"C:\Program Files\dotnet\shared\Microsoft.NETCore.App\", version)))
                                _ = options.AddPreSearchPath(versions);
                            if (!string.IsNullOrEmpty(versions = TryGetDirectoryNearVersion(@"C:\Program Files\dotnet\packs\Microsoft.NETCore.App.Ref\", version)))
                                _ = options.AddPreSearchPath(Path.Combine(versions, "ref\\", targetFrameworkMoniker));
                            break;

                        // Only the 32-bit Framework directory is added here, unlike the fixed .NET
                        // Framework cases, which add Framework64 first.
                        case TargetFramework.Framework:
                            options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.mscorlib);
                            options.FrameworkName = new FrameworkName(".NETFramework", version, definition: $".NET Framework {versions}");
                            _ = options.AddPreSearchPath(@"C:\Windows\Microsoft.NET\Framework\v4.0.30319\");
                            break;

                        case TargetFramework.Standard:
                            options.CorLibAssemblyRef = new AssemblyRefUser(UTF8StringCache.System_Runtime);
                            options.FrameworkName = new FrameworkName(".NETStandard", version, definition: $".NET Standard {versions}");
                            if (!string.IsNullOrEmpty(versions = TryGetDirectoryNearVersion(@"C:\Program Files\dotnet\packs\NETStandard.Library.Ref\", version)))
                                _ = options.AddPreSearchPath(Path.Combine(versions, "ref\\", targetFrameworkMoniker));
                            break;
                    }
                }
                break;
            }

            _ = options.AddPostSearchPath(inputDir);
            // Results go to a subfolder named after the moniker; Directory.GetFiles lists only
            // top-level files, so that subfolder's contents are not reprocessed, and files the
            // loader cannot load are skipped.
            var outputDir = Path.Combine(inputDir, targetFrameworkMoniker);
            FileX.CreateDirectory(outputDir);
            foreach (var entry in Directory.GetFiles(inputDir))
                if (FileX.Exists(entry) && ModuleLoader2.CanLoad(entry))
                    FrameworkRedirect2.Invoke(entry, Path.Combine(outputDir, FileX.GetFileName(entry)), options);
        }

        /// <summary>
        /// Returns the full path of the highest version-named subdirectory below maxExclusive,
        /// which defaults to the next minor version; there is no lower bound. With version 6.0 the
        /// limit is 6.1: among 5.0.9, 6.0.1, 6.0.25 and 7.0.0 it picks 6.0.25, and with only 5.0.9
        /// present it picks that. Names that do not parse as a Version are ignored, and an empty
        /// string comes back when the directory is missing or nothing qualifies.
        /// </summary>
        [SkipLocalsInit]
        private static string TryGetDirectoryNearVersion(string directory, Version version, [AllowNull] Version maxExclusive = null)
        {
            directory = FileX.GetFullPath(directory);
            var path = string.Empty;
            if (FileX.DirectoryExists(directory) && Directory.GetDirectories(directory) is { Length: > 0 } paths)
            {
                maxExclusive ??= new(version.Major, version.Minor + 1);
                Version? candidateVersion = null;
                foreach (var dir in paths)
                {
                    if (Version.TryParse(FileX.GetFileName(dir), out var entryVersion))
                        if (entryVersion.CompareTo(maxExclusive) < 0 && (candidateVersion is null || entryVersion.CompareTo(candidateVersion) >= 0))
                        {
                            path = FileX.GetFullPath(dir);
                            candidateVersion = entryVersion;
                        }
                }
            }
            return path;
        }
    }
}

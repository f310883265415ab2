using System;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.Writer;
using dnlib.IO;

namespace ObmeLia.ILSupport;

/// <summary>
/// Loads modules and picks the writer that can write them back.
/// </summary>
public static class ModuleLoader2
{
    /// <summary>
    /// New options whose context holds a dnlib AssemblyResolver and a Resolver over it, the concrete
    /// types CommandLine and FrameworkLibraryOptions configure.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ModuleCreationOptions GetModuleCreationOptions() => new(ModuleDef.CreateModuleContext());

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static ModuleDefMD Load(string fileName, ModuleCreationOptions options) => ModuleDefMD.Load(fileName, options);

    /// <summary>
    /// A module holding native code is written with NativeModuleWriter, which keeps its native
    /// parts; an IL-only module is rebuilt with ModuleWriter.
    /// </summary>
    [SkipLocalsInit]
    public static ModuleWriterBase GetModuleWriter(ModuleDef module, out ModuleWriterOptionsBase options)
    {
        if (module is ModuleDefMD md && !md.IsILOnly)
        {
            var nativeOptions = new NativeModuleWriterOptions(md, optimizeImageSize: true);
            options = nativeOptions;
            return new NativeModuleWriter(md, nativeOptions);
        }
        var writerOptions = new ModuleWriterOptions(module);
        options = writerOptions;
        return new ModuleWriter(module, writerOptions);
    }

    /// <summary>
    /// True for a file dnlib reads as a .NET module.
    /// </summary>
    [SkipLocalsInit]
    public static bool CanLoad(string fileName)
    {
        try
        {
            using var module = ModuleDefMD.Load(fileName);
            return true;
        }
        catch (Exception e) when (e is BadImageFormatException or DataReaderException)
        {
            return false;
        }
    }
}

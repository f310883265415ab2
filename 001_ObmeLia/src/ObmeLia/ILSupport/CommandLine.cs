using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using dnlib.DotNet.MD;
using dnlib.DotNet.Pdb;
using dnlib.DotNet.Writer;
using dnlib.PE;
using dnlib.Threading;
using dnlib.Utils;
using ObmeLia.Extensions;
using ObmeLia.Memory;
using ObmeLia.Runtime.InteropServices;
using ObmeLia.Threading;
using ObmeLia.Collections.Generic;
using ObmeLia.Comparison.Equality.Generic;

namespace ObmeLia.ILSupport;

public partial struct CommandLine
{
    /// <summary>
    /// Shared default instance; every read of Empty returns this value, built with no options,
    /// arguments or logger.
    /// </summary>
    private static readonly CommandLine _Empty = new CommandLine();
    public static CommandLine Empty
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get => _Empty;
    }
    /// <summary>
    /// Settings parsed from the command line. They are readonly, so a value is fixed once the
    /// struct is built.
    /// </summary>
    public readonly ModuleCreationOptions ModuleCreationOptions;
    public readonly Logger Logger;
    public readonly string? Input;
    public readonly string? Output;
    public readonly string? PdbFileName;
    public readonly string? PublicKeyFileName;
    public readonly string? KeyFileName;
    public readonly string? IdentityKeyFileName;
    public readonly string? IdentityPublicKeyFileName;
    public readonly HashSet<string>? Files;
    public readonly HashSet<string>? AsmRefFiles;
    public readonly HashSet<string>? PreSearchPaths;
    public readonly HashSet<string>? PostSearchPaths;
    public readonly DebugType DebugType;
    public readonly bool AOTOptimize;
    public readonly bool Overwrite;
    public readonly bool NoStdLib;
    public readonly bool NoGAC;
    public readonly bool NoFrameworkRedirect;
    public readonly bool DelaySign;
    public readonly bool EnableJITcompileTracking;
    public readonly bool DisableJITcompileOptimizer;
    public readonly bool IsStrongNameSigned;
    public readonly bool NoWinMDRefs;
    public readonly AssemblyRefUser? CorLibRef;
    public readonly bool? IsCorLib;
    public readonly uint? FileAlignment;
    public readonly uint? BaseAddress;
    public readonly AssemblyAttributes? AssemblyAttributes;
    public readonly ModuleKind? Kind;
    public readonly ComImageFlags? ComImageFlags;
    public readonly MetadataFlags? MetadataFlags;
    public readonly FrameworkName? TargetFrameworkName;
    public readonly CLRRuntimeReaderKind Runtime;
    public readonly ObmeLia.Collections.Generic.ConcurrentSet<CommandArg>? Extra;

    /// <summary>
    /// Tracks nesting depth across the ApplyTo overloads, which call each other for modules,
    /// assemblies and contexts.
    /// </summary>
    private RecursionCounter applyToCounter = new();
    /// <summary>
    /// Created on first use, so a struct that never applies anything allocates no set.
    /// </summary>
    private HashSet<ModuleDef>? appliedModules;
    private HashSet<AssemblyDef>? appliedAsmDefs;

    /// <summary>
    /// Returns false when the counter refuses a deeper level; callers then skip their work, so
    /// cycles between modules and assemblies end.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private readonly bool Enter() => applyToCounter.Increment();
    /// <summary>
    /// Must pair with every Enter that returned true, so callers invoke it from a finally block.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private readonly void Exit() => applyToCounter.Decrement();

    /// <summary>
    /// Records a module as already handled. Returns false for null or for a module the set already
    /// holds, so each module is configured at most once.
    /// </summary>
    [SkipLocalsInit]
    private bool Add(ModuleDef? o)
    {
        if (o is null)
            return false;
        // Uses a comparer that checks every field, so two module objects with equal contents count
        // as the same entry.
        return (appliedModules ??= new(ModuleEqualityComparer.CompareAll)).Add(o);
    }
    /// <summary>
    /// Same rule as the module overload, applied to assemblies with their own set and comparer.
    /// </summary>
    [SkipLocalsInit]
    private bool Add(AssemblyDef? o)
    {
        if (o is null)
            return false;
        return (appliedAsmDefs ??= new(AssemblyComparer.AllComparer)).Add(o);
    }

    /// <summary>
    /// Every constructor forwards to the three-argument form, passing null for each omitted
    /// argument.
    /// </summary>
    public CommandLine() : this(options: null, args: null, logger: null) { }
    public CommandLine(string?[]? args = null) : this(options: null, args: args, logger: null) { }
    public CommandLine(string?[]? args = null, Logger? logger = null) : this(options: null, args: args, logger: logger) { }
    public CommandLine(ModuleCreationOptions? options = null) : this(options: options, args: null, logger: null) { }
    public CommandLine(ModuleCreationOptions? options = null, string?[]? args = null) : this(options: options, args: args, logger: null) { }

    /// <summary>
    /// Reads each argument into the field it names and logs each one that cannot be read; those
    /// naming no settable field are also kept in Extra. Null options or logger are replaced by new
    /// ones. The sets are never null, since ApplyTo and the callers enumerate them.
    /// </summary>
    [SkipLocalsInit]
    public CommandLine(ModuleCreationOptions? options, string?[]? args, Logger? logger)
    {
        ModuleCreationOptions = options ?? ModuleLoader2.GetModuleCreationOptions();
        Logger = logger ?? Logger.Default;
        (Files, AsmRefFiles, PreSearchPaths, PostSearchPaths) = (new(), new(), new(), new());
        if (args is null)
            return;
        // The readonly fields are set by name on a boxed copy, which then becomes this value.
        object boxed = this;
        ObmeLia.Collections.Generic.ConcurrentSet<CommandArg>? extra = null;
        foreach (var s in args)
        {
            if (s is null)
                continue;
            var e = CommandArg.TryParse(s, out var arg) ? Set(boxed, arg) : new InvalidCommandException(s);
            if (e is null)
                continue;
            if (e is CommandNotSupportedException)
                _ = (extra ??= new(new HashSet<CommandArg>())).Add(arg);
            _ = LoggerX.Error(Logger, e);
        }
        this = (CommandLine)boxed;
        Extra = extra;
        // The run loads Input first; with none given, and no other error to stop it, that is the error.
        if (Input is null && !Logger.HasError)
            _ = LoggerX.Error(Logger, new InvalidCommandFormatException(nameof(Input), "No input file."));
        // Without Output, the run would do all its work and then have nowhere to write it.
        if (Output is null && !Logger.HasError)
            _ = LoggerX.Error(Logger, new InvalidCommandFormatException(nameof(Output), "No output file."));
    }

    /// <summary>
    /// Sets the public field the argument names, ignoring case, on the boxed value; a nameless
    /// argument is an IL source file for Files. A bool field is a switch, a set gathers every
    /// value, and other values are read into the field's type. Returns the error to log: a name
    /// with no field text can set is not supported, a missing or unreadable value, or a file to
    /// read that does not exist, is a format error.
    /// </summary>
    [SkipLocalsInit]
    private static CommandLineException? Set(object boxed, CommandArg a)
    {
        var field = typeof(CommandLine).GetField(a.Name ?? nameof(Files), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        var type = field is null ? typeof(void) : Nullable.GetUnderlyingType(field.FieldType) ?? field.FieldType;
        var s = a.Arg;
        object? value;
        if (type == typeof(bool))
            value = s.IsNullOrEmpty() ? true : bool.TryParse(s, out var b) ? b : null;
        else if (!(type == typeof(string) || type == typeof(HashSet<string>) || type == typeof(uint) || type.IsEnum || type == typeof(AssemblyRefUser) || type == typeof(FrameworkName)))
            return new CommandNotSupportedException(a.Name);
        else if (s.IsNullOrEmpty())
            value = null;
        // Every string field but Output, and the sets of files, name files the run reads.
        else if ((type == typeof(string) ? field!.Name != nameof(Output) : field!.Name.EndsWith(nameof(Files))) && !FileX.Exists(s!))
            return new InvalidCommandFormatException(a.Name, $"File not found. Name: '{s}'");
        else if (type == typeof(HashSet<string>))
        {
            _ = ((HashSet<string>)field!.GetValue(boxed)!).Add(s!);
            return null;
        }
        else if (type == typeof(uint))
            value = ToUInt32(s!);
        else if (type.IsEnum)
            value = Enum.TryParse(type, s, true, out var e) ? e : null;
        else if (type == typeof(AssemblyRefUser))
            value = new AssemblyRefUser(new AssemblyNameInfo(s));
        else if (type == typeof(FrameworkName))
            value = ToFrameworkName(s!);
        else
            value = s;
        if (value is null)
            return new InvalidCommandFormatException(a.Name);
        field!.SetValue(boxed, value);
        return null;
    }

    /// <summary>
    /// Decimal, or hexadecimal after "0x".
    /// </summary>
    private static object? ToUInt32(string s) =>
        (s.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? uint.TryParse(s.AsSpan(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var u)
            : uint.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out u)) ? u : null;

    /// <summary>
    /// A full name such as ".NETFramework,Version=v4.8", or a moniker such as "net48", "net8.0",
    /// "netcoreapp3.1" or "netstandard2.0".
    /// </summary>
    private static object? ToFrameworkName(string s)
    {
        if (FrameworkName.TryParse(s, out var name))
            return name;
        if (!FrameworkName.TryParseTargetFrameworkMoniker(s, out var framework, out var version))
            return null;
        return new FrameworkName(framework switch { TargetFramework.Framework => ".NETFramework", TargetFramework.Standard => ".NETStandard", _ => ".NETCoreApp" }, version);
    }

    /// <summary>
    /// The options must be set up before references are loaded, because loading reads the resolver
    /// and runtime settings written by the first step.
    /// </summary>
    internal void Init(out ListBuilder<ModuleDef>? loaded)
    {
        InitModuleCreationOptions();
        LoadAllAssemblyReferences(out loaded);
    }

    /// <summary>
    /// Copies the parsed settings into ModuleCreationOptions, so every module loaded with these
    /// options gets the same resolver, corlib reference and PDB behaviour.
    /// </summary>
    [SkipLocalsInit]
    public void InitModuleCreationOptions()
    {
        var options = ModuleCreationOptions;
        ApplyTo(options.Context);
        options.Runtime = Runtime;
        options.CorLibAssemblyRef = CorLibRef;
        // May be null, since PdbFileName is optional; TryToLoadPdbFromDisk below still lets a PDB
        // be found next to the module.
        options.PdbFileOrData = PdbFileName;
        options.PdbOptions = PdbReaderOptions.None;
        options.TryToLoadPdbFromDisk = true;
    }

    /// <summary>
    /// Loads every module AsmRefFiles names and puts its assembly in the resolver's cache, so
    /// references to it resolve to the loaded module. The list is empty, not null, when AsmRefFiles
    /// names none, since the caller enumerates and disposes it.
    /// </summary>
    [SkipLocalsInit]
    internal readonly void LoadAllAssemblyReferences(out ListBuilder<ModuleDef>? loaded)
    {
        ListBuilder<ModuleDef> modules = default;
        foreach (var fileName in AsmRefFiles!)
        {
            var module = ModuleLoader2.Load(fileName, ModuleCreationOptions);
            modules.Add(module);
            _ = (ModuleCreationOptions.Context?.AssemblyResolver as AssemblyResolver)?.AddToCache(module);
        }
        loaded = modules;
    }

    /// <summary>
    /// Configures both resolvers held by a module context. Does nothing for a null context or when
    /// the nesting limit is reached.
    /// </summary>
    [SkipLocalsInit]
    public readonly void ApplyTo(ModuleContext? context)
    {
        if (context is not null && Enter())
        {
            try
            {
                ApplyTo(context.AssemblyResolver);
                ApplyTo(context.Resolver);
            }
            finally {
                // Runs even if a resolver setter throws, so the nesting depth stays balanced.
                Exit();
            }
        }
    }

    /// <summary>
    /// Only the concrete dnlib AssemblyResolver exposes these switches; other IAssemblyResolver
    /// implementations are left as they are.
    /// </summary>
    public readonly void ApplyTo(IAssemblyResolver? r)
    {
        if (r is not null && r is AssemblyResolver r0)
        {
            // Caching type definitions speeds up repeated lookups while assemblies are merged.
            r0.EnableTypeDefCache = true;
            // These are negated because the command-line flags turn features off, while the
            // resolver properties turn them on.
            r0.EnableFrameworkRedirect = !NoFrameworkRedirect;
            r0.UseGAC = !NoGAC;
            // The search paths are appended, so paths already on the resolver keep their place
            // ahead of those from the command line.
            if (r0.PreSearchPaths is {} vPre)
            {
                foreach (var s in PreSearchPaths!)
                    vPre.Add(s);
            }
            if (r0.PostSearchPaths is {} vPost)
            {
                foreach (var s in PostSearchPaths!)
                    vPost.Add(s);
            }
        }
    }

    /// <summary>
    /// Only the concrete dnlib Resolver has ProjectWinMDRefs; any other IResolver is ignored.
    /// </summary>
    public readonly void ApplyTo(IResolver? r)
    {
        if (r is not null && r is Resolver r0)
            r0.ProjectWinMDRefs = !NoWinMDRefs;
    }

    /// <summary>
    /// Configures a module and then its assembly. Each module is handled once, tracked through the
    /// set filled by Add.
    /// </summary>
    [SkipLocalsInit]
    [return:NotNullIfNotNull(nameof(module))]
    public readonly void ApplyTo(ModuleDef? module)
    {
        if (module is not null && Enter())
        {
            var cl = this;
            // Only looks the module up: ApplyTo2 adds it, and an entry added here would make
            // ApplyTo2 skip the setup.
            if (cl.appliedModules?.Contains(module) != true)
            {
                try
                {
                    cl = this;
                    cl.ApplyTo2(module);
                    AssemblyDef? asmDef2;
                    // A module with no assembly gets one built for it only when a JIT flag is
                    // requested, because those flags can be stored only on an assembly.
                    if ((asmDef2 = module.Assembly) is null)
                    {
                        if (!(EnableJITcompileTracking || DisableJITcompileOptimizer))
                            return;
                        // The new assembly takes the module's name; asmDef2.Modules.Add links the
                        // module both ways, setting module.Assembly.
                        asmDef2 = new AssemblyDefUser(module.Name);
                        cl = this;
                        cl.ApplyTo(asmDef2);
                        asmDef2.Modules.Add(module);
                        return;
                    }
                    cl = this;
                    cl.ApplyTo(asmDef2);
                }
                finally {
                    // Balances the Enter above on every path, including the early returns inside
                    // the try block.
                    Exit();
                }
            }
        }
    }

    /// <summary>
    /// Sets up the module itself and its context, without walking up to the assembly.
    /// ApplyTo(AssemblyDef) uses it so that it does not recurse back into the assembly.
    /// </summary>
    private void ApplyTo2(ModuleDef? module)
    {
        if (module is not null && Enter() && Add(module))
        {
            try
            {
                module.EnableTypeDefFindCache = true;
                ApplyTo(module.Context);
            }
            finally {
                Exit();
            }
        }
    }
    /// <summary>
    /// Applies the settings to every module of an assembly, then sets the assembly-level flags.
    /// Each assembly is processed at most once.
    /// </summary>
    [SkipLocalsInit]
    public void ApplyTo(AssemblyDef? asmDef)
    {
        if (asmDef is not null && Enter() && Add(asmDef))
        {
            try
            {
                IList<ModuleDef> modules = asmDef.Modules;
                int count = modules.Count;
                // Walks from the last index down to 0. For example, a count of 3 visits
                // indices 2, 1 and 0.
                while (count-- > 0)
                    ApplyTo2(modules[count]);
                // The flags are only ever turned on. A false setting leaves any value the assembly
                // already has.
                if (EnableJITcompileTracking)
                    asmDef.EnableJITcompileTracking = true;
                if (DisableJITcompileOptimizer)
                    asmDef.DisableJITcompileOptimizer = true;
                // The attributes are ORed in, so bits already set on the assembly are kept.
                if (AssemblyAttributes is {} assemblyAttributes)
                    asmDef.Attributes |= assemblyAttributes;
            }
            finally {
                Exit();
            }
        }
    }

    /// <summary>
    /// Hands the writer settings on to the writer options and returns them. A setting not given
    /// leaves the value the options took from the module.
    /// </summary>
    [SkipLocalsInit]
    public readonly ModuleWriterOptionsBase ApplyTo(ModuleWriterOptionsBase options)
    {
        if (FileAlignment is {} fileAlignment)
            options.PEHeadersOptions.FileAlignment = fileAlignment;
        if (BaseAddress is {} baseAddress)
            options.PEHeadersOptions.ImageBase = baseAddress;
        if (ComImageFlags is {} comImageFlags)
            options.Cor20HeaderOptions.Flags = comImageFlags;
        if (MetadataFlags is {} metadataFlags)
            options.MetadataOptions.Flags = metadataFlags;
        // The writer takes a GUI or console image from the subsystem, so it follows the kind.
        if (Kind is {} kind)
            options.PEHeadersOptions.Subsystem = (options.ModuleKind = kind) == ModuleKind.Windows ? Subsystem.WindowsGui : Subsystem.WindowsCui;
        if (DelaySign)
            options.DelaySign = true;
        // Full debug information is written to a PDB beside the output.
        if (DebugType == DebugType.Full)
            options.WritePdb = true;
        // The writer's errors are logged and counted like the tool's own.
        options.Logger = options.MetadataLogger = Logger;
        return options;
    }

    /// <summary>
    /// Nesting depth shared by every copy of this struct (the readonly members and ApplyTo work on
    /// copies), so a cycle stops at MaxDepth levels. dnlib's own RecursionCounter is internal.
    /// </summary>
    private sealed class RecursionCounter
    {
        private const int MaxDepth = 100;
        private int depth;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Increment()
        {
            if (depth >= MaxDepth)
                return false;
            depth++;
            return true;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Decrement() => depth--;
    }

    /// <summary>
    /// Prepares strong-name signing on the writer options. Nothing changes unless
    /// IsStrongNameSigned is set and a key file is given.
    /// </summary>
    [SkipLocalsInit]
    public readonly void InitStrongName(ModuleDef? module, ModuleWriterOptionsBase options)
    {
        if (module is not null && Enter())
        {
            try
            {
                StrongNamePublicKey publicKey;
                StrongNameKey key;
                if (IsStrongNameSigned)
                {
                    module.IsStrongNameSigned = true;
                    string? fileName;
                    // KeyFileName is required for signing. Without it the module is only marked as
                    // signed and no key is loaded.
                    if ((fileName = KeyFileName) is not null)
                    {
                        key = new(FileX.ReadAllBytes(fileName!));
                        // A separate public key file selects enhanced signing; without it, plain
                        // signing is used.
                        if ((fileName = PublicKeyFileName) is not null)
                        {
                            publicKey = new(FileX.ReadAllBytes(fileName!));
                            // When an identity key file is given, IdentityPublicKeyFileName is
                            // read as well and must also be given.
                            if ((fileName = IdentityKeyFileName) is not null)
                                options.InitializeEnhancedStrongNameSigning(module, key, publicKey, new(FileX.ReadAllBytes(fileName!)), new(FileX.ReadAllBytes(IdentityPublicKeyFileName!)));
                            else options.InitializeEnhancedStrongNameSigning(module, key, publicKey);
                        }
                        else options.InitializeStrongNameSigning(module, key);
                        // dnlib's calls above set StrongNameKey (with the public key's hash
                        // algorithm) and StrongNamePublicKey (the identity key) themselves.
                    }
                }
            }
            finally {
                Exit();
            }
        }
    }
}

using System;
using System.IO;
using dnlib.DotNet;
using dnlib.DotNet.Emit;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

/// <summary>Tests that run the program's start share the console, so they run one at a time.</summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class ProgramCollection
{
    public const string Name = "Program";
}

/// <summary>Makes input modules and IL files in a temporary folder and runs the program on them.</summary>
internal static class TestModules
{
    public static string NewDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ils-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    public static string WriteText(string dir, string name, string text)
    {
        var path = Path.Combine(dir, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>
    /// Writes a dll holding class <c>Sample.Calc</c> with <c>public static int Twice(int)</c> (returns
    /// 2 * x) and <c>public static int Todo(int)</c>, whose placeholder body throws
    /// NotImplementedException. The core library is this process's, so the output loads here.
    /// </summary>
    public static string WriteInput(string dir, string name = "input", Action<ModuleDef>? extra = null)
    {
        var module = new ModuleDefUser(name + ".dll", Guid.NewGuid(), new AssemblyRefUser(typeof(object).Assembly.GetName()));
        module.Kind = ModuleKind.Dll;
        new AssemblyDefUser(name, new Version(1, 0, 0, 0)).Modules.Add(module);
        var type = new TypeDefUser("Sample", "Calc", module.CorLibTypes.Object.TypeDefOrRef)
        {
            Attributes = TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed,
        };
        module.Types.Add(type);

        var twice = NewStatic(module, "Twice");
        twice.Body.Instructions.Add(OpCodes.Ldarg_0.ToInstruction());
        twice.Body.Instructions.Add(OpCodes.Ldc_I4_2.ToInstruction());
        twice.Body.Instructions.Add(OpCodes.Mul.ToInstruction());
        twice.Body.Instructions.Add(OpCodes.Ret.ToInstruction());
        type.Methods.Add(twice);

        var todo = NewStatic(module, "Todo");
        var ctor = new MemberRefUser(module, ".ctor", MethodSig.CreateInstance(module.CorLibTypes.Void),
            new TypeRefUser(module, "System", "NotImplementedException", module.CorLibTypes.AssemblyRef));
        todo.Body.Instructions.Add(OpCodes.Newobj.ToInstruction(ctor));
        todo.Body.Instructions.Add(OpCodes.Throw.ToInstruction());
        type.Methods.Add(todo);

        extra?.Invoke(module);
        var path = Path.Combine(dir, name + ".dll");
        module.Write(path);
        return path;
    }

    private static MethodDefUser NewStatic(ModuleDef module, string name) =>
        new(name, MethodSig.CreateStatic(module.CorLibTypes.Int32, module.CorLibTypes.Int32),
            MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.HideBySig)
        {
            Body = new CilBody(),
            ParamDefs = { new ParamDefUser("x", 1) },
        };

    /// <summary>Runs the program's start with the arguments and returns what it wrote to stderr.</summary>
    public static string Run(params string[] args)
    {
        var error = new StringWriter();
        var saved = Console.Error;
        Console.SetError(error);
        try
        {
            Program.Main(args);
        }
        catch (Exception e)
        {
            error.WriteLine(e.GetType().Name + ": " + e.Message);
        }
        finally
        {
            Console.SetError(saved);
        }
        return error.ToString();
    }

    public static ModuleDefMD Load(string path) => ModuleDefMD.Load(File.ReadAllBytes(path));
}

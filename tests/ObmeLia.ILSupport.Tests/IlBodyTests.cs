using System.IO;
using dnlib.DotNet;
using dnlib.DotNet.Pdb;
using dnlib.DotNet.Writer;
using System.Runtime.Loader;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

[Collection(ProgramCollection.Name)]
public class IlBodyTests
{
    // The body starts on line 5 of the IL file.
    const string Head = ".class public abstract sealed Sample.Calc\n{\n.method public static int32 Todo(int32 x) cil managed\n{\n";

    static string Merge(string body, out string il, out string output, bool overwrite = true)
    {
        var dir = TestModules.NewDir();
        var input = TestModules.WriteInput(dir);
        il = TestModules.WriteText(dir, "a.il", Head + body + "\n}\n}\n");
        output = Path.Combine(dir, "out.dll");
        return overwrite ? TestModules.Run("/Input=" + input, "/Output=" + output, "/Overwrite", il)
            : TestModules.Run("/Input=" + input, "/Output=" + output, il);
    }

    static int CallTodo(string body, int x)
    {
        Assert.Equal("", Merge(body, out _, out var output));
        var context = new AssemblyLoadContext(null, true);
        try
        {
            using var stream = File.OpenRead(output);
            return (int)context.LoadFromStream(stream).GetType("Sample.Calc")!.GetMethod("Todo")!.Invoke(null, [x])!;
        }
        finally { context.Unload(); }
    }

    [Fact]
    public void MergedBodyReplacesPlaceholder()
        => Assert.Equal(16, CallTodo("ldarg.0\nldc.i4.3\nmul\nldc.i4.1\nadd\nret", 5));

    [Theory]
    // Loop with branches: sum of 1..x.
    [InlineData(".locals init ([0] int32 s)\nL0: ldarg.0\nbrfalse.s L1\nldloc.0\nldarg x\nadd\nstloc.0\nldarg.0\nldc.i4.1\nsub\nstarg.s 0\nbr L0\nL1: ldloc.s s\nret", 4, 10)]
    // A method of the input and one of the core library.
    [InlineData("ldarg.0\ncall int32 [System.Runtime]System.Math::Abs(int32)\ncall int32 Sample.Calc::Twice(int32)\nret", -4, 8)]
    // A scope-block try whose catch takes the exception its try throws.
    [InlineData(".locals init ([0] int32 r)\n.try\n{\nnewobj instance void [System.Runtime]System.InvalidOperationException::.ctor()\nthrow\n}\ncatch [System.Runtime]System.InvalidOperationException\n{\npop\nldarg.0\nldc.i4.s 10\nmul\nstloc.0\nleave E\n}\nE: ldloc.0\nret", 3, 30)]
    // By label ranges, catching what the core library throws.
    [InlineData(".locals init ([0] int32 r)\nT0: ldstr \"x\"\ncall int32 [System.Runtime]System.Int32::Parse(string)\nstloc.0\nleave.s E\nT1: pop\nldc.i4.7\nstloc.0\nleave.s E\nT2:\n.try T0 to T1 catch [System.Runtime]System.FormatException handler T1 to T2\nE: ldloc.0\nret", 0, 7)]
    // A raw forward offset counts from the end of the branch, also over a switch.
    [InlineData("ldarg.0\nbrtrue.s 12\nldarg.0\nswitch (A)\nA: ldc.i4.0\nret\nldc.i4.1\nret", 1, 1)]
    [InlineData("ldarg.0\nswitch (A, B)\nldc.i4.s 99\nret\nA: ldc.i4.s 10\nret\nB: ldc.i4.s 20\nret", 1, 20)]
    public void BodiesRunAsWritten(string body, int x, int expected)
        => Assert.Equal(expected, CallTodo(body, x));

    [Fact]
    public void FullDebugTypeWritesLineDirectiveToPdb()
    {
        var dir = TestModules.NewDir();
        var input = TestModules.WriteInput(dir);
        var module = TestModules.Load(input);
        module.SetPdbState(new PdbState(module, PdbFileKind.PortablePDB));
        module.Write(input, new ModuleWriterOptions(module) { WritePdb = true });
        var il = TestModules.WriteText(dir, "a.il", Head + "ldarg.0\n.line 4:5:4:20 'dbg.il'\nldarg.0\nmul\nret\n}\n}\n");
        var output = Path.Combine(dir, "out.dll");

        Assert.Equal("", TestModules.Run("/Input=" + input, "/Output=" + output, "/Overwrite", "/DebugType=Full", il));
        using var written = ModuleDefMD.Load(output);
        var point = written.Find("Sample.Calc", false).FindMethod("Todo").Body.Instructions[1].SequencePoint;
        Assert.Equal(("dbg.il", 4, 5, 4, 20), (point.Document.Url, point.StartLine, point.StartColumn, point.EndLine, point.EndColumn));
    }

[Theory]
    [InlineData("ldarg.0\nfrob\nret", true, "(6,1): Unknown instruction: 'frob'.")]
    [InlineData("br L9\nret", true, "(3,1): Label not defined. Name: 'L9'")]
    // Without /Overwrite the placeholder body stays and the new one is an error.
    [InlineData("ldarg.0\nret", false, "(3,1): Method already has a body.")]
    public void BodyErrorsNameFileAndPosition(string body, bool overwrite, string message)
    {
        var error = Merge(body, out var il, out _, overwrite);
        Assert.Contains(il + message, error);
    }
}

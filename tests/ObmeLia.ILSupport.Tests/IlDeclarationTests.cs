using System.IO;
using System.Linq;
using dnlib.DotNet;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

[Collection(ProgramCollection.Name)]
public class IlDeclarationTests
{
    const string Object = "[System.Runtime]System.Object";

    /// <summary>Merges the IL texts, each as its own file, into the sample input.</summary>
    static string Merge(out string output, out string[] files, params string[] ils)
    {
        var dir = TestModules.NewDir();
        var input = TestModules.WriteInput(dir);
        files = ils.Select((il, i) => TestModules.WriteText(dir, (char)('a' + i) + ".il", il)).ToArray();
        output = Path.Combine(dir, "out.dll");
        return TestModules.Run(["/Input=" + input, "/Output=" + output, "/Overwrite", .. files]);
    }

    [Fact]
    public void DeclarationsAreMergedIntoTheModule()
    {
        Assert.Equal("", Merge(out var output, out _, $$"""
            .class public auto ansi beforefieldinit Sample.Box`1<class T> extends {{Object}}
            {
                .custom instance void [System.Runtime]System.ObsoleteAttribute::.ctor(string) = { string('old') }
                .field public !T Item
                .field public static literal int32 Answer = int32(42)
                .field public static int32 Seed at D_Seed
                .field public static int64 Pair at D_Pair
                .method public hidebysig specialname static int32 get_Count() cil managed
                {
                    ldc.i4.3
                    ret
                }
                .property int32 Count() { .get int32 Sample.Box`1::get_Count() }
            }
            .data D_Seed = int32(7)
            .data D_Pair = { &(D_Seed), &(D_Seed) }
            .class public abstract sealed Sample.Calc
            {
                .permissionset demand = (2E 00)
                .permissionset assert = (2E 00)
                .method public static int32 Thrice(int32 x) cil managed { ldarg.0 ldc.i4.3 mul ret }
                .method public static !!T[] One<T>(!!T x) cil managed { ldc.i4.1 newarr !!T ret }
            }
            """));

        var module = TestModules.Load(output);
        var box = module.Find("Sample.Box`1", false);
        Assert.Equal("T", box.GenericParameters.Single().Name);
        Assert.Equal("System.ObsoleteAttribute", box.CustomAttributes.Single().AttributeType.FullName);
        Assert.IsType<GenericVar>(box.FindField("Item").FieldType);
        Assert.Equal(42, box.FindField("Answer").Constant.Value);
        Assert.Equal(new byte[] { 7, 0, 0, 0 }, box.FindField("Seed").InitialValue);
        // A block named twice in another is no cycle.
        Assert.Equal(new byte[] { 7, 0, 0, 0, 7, 0, 0, 0 }, box.FindField("Pair").InitialValue);
        Assert.Equal("get_Count", box.Properties.Single().GetMethod.Name);
        var calc = Assert.Single(module.Types, t => t.FullName == "Sample.Calc");
        Assert.Equal(["Twice", "Todo", "Thrice", "One"], calc.Methods.Select(m => m.Name.String));
        // A generic parameter named in the return type before its declaration.
        Assert.Equal("T[]", calc.FindMethod("One").MethodSig.RetType.FullName);
        Assert.Equal([SecurityAction.Demand, SecurityAction.Assert], calc.DeclSecurities.Select(d => d.Action));
    }

    [Fact]
    public void ExistingMembersAreFoundBySignature()
    {
        Assert.Equal("", Merge(out var output, out _, """
            .class public abstract sealed Sample.Calc
            {
                .method public static int32 Twice(int32 x) cil managed { ldarg.0 ret }
                .method public static int64 Twice(int64 x) cil managed { ldarg.0 ret }
            }
            """));

        var calc = Assert.Single(TestModules.Load(output).Types, t => t.FullName == "Sample.Calc");
        var twice = calc.Methods.Where(m => m.Name == "Twice").ToArray();
        Assert.Equal(2, twice.Length);
        // The existing Twice(int32) keeps its place and takes the new body; Twice(int64) is added.
        Assert.Equal(2, twice[0].Body.Instructions.Count);
        Assert.Equal("System.Int64", twice[1].MethodSig.Params[0].FullName);
    }

    [Fact]
    public void NamesUsedBeforeTheirDeclarationResolveAcrossFiles()
    {
        Assert.Equal("", Merge(out var output, out _, $$"""
            .class public Sample.User extends Sample.Later
            {
                .field public static int32 Table at D_Table
                .method public static int32 Use() cil managed
                {
                    call int32 Sample.Later::Get()
                    ldsfld int32 Sample.Later::F
                    add
                    ret
                }
            }
            """, $$"""
            .data D_Table = { int8(1), int8(2), int8(3), int8(4) }
            .class public Sample.Later extends {{Object}}
            {
                .field public static int32 F
                .method public static int32 Get() cil managed { ldc.i4.1 ret }
            }
            """));

        var module = TestModules.Load(output);
        var later = Assert.Single(module.Types, t => t.FullName == "Sample.Later");
        var user = module.Find("Sample.User", false);
        Assert.Equal(later, user.BaseType.ResolveTypeDef());
        var code = user.FindMethod("Use").Body.Instructions;
        Assert.Same(later.FindMethod("Get"), code[0].Operand);
        Assert.Same(later.FindField("F"), code[1].Operand);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, user.FindField("Table").InitialValue);
    }

    [Theory]
    // A type, a method and a field named in a body and never declared, a data label never declared.
    [InlineData("Sample.Missing", "call int32 Sample.Missing::Get()", "Unexpected IL format.")]
    [InlineData("int32 Sample.Calc::Nope", "call int32 Sample.Calc::Nope()", "Unexpected IL format.")]
    [InlineData("int32 Sample.Calc::Gone", "ldsfld int32 Sample.Calc::Gone", "Unexpected IL format.")]
    [InlineData("Nowhere", "}\n.field public static int32 X at Nowhere\n.method public static void M() cil managed {", "Unexpected IL format.")]
    [InlineData(".vtfixup", "}\n.vtfixup [1] int32 at D\n.method public static void M() cil managed {", "Unsupported directive: '.vtfixup'.")]
    public void ErrorsNameTheFileAndPosition(string at, string code, string message)
    {
        string il = ".class public abstract sealed Sample.Calc\n{\n.method public static int32 Todo(int32 x) cil managed\n{\n" + code + "\nret\n}\n}\n";
        var error = Merge(out _, out var files, il);
        int offset = il.IndexOf(at), line = il[..offset].Count(c => c == '\n');
        Assert.Contains(files[0] + "(" + (line + 1) + "," + (offset - il.LastIndexOf('\n', offset)) + "): " + message, error);
    }
}

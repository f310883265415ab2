using System;
using System.IO;
using System.Linq;
using dnlib.DotNet;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

[Collection(ProgramCollection.Name)]
public class RetargetTests
{
    /// <summary>A core of another identity defining the types the inputs refer to.</summary>
    static void WriteCore(string dir, params string[] types)
    {
        var module = new ModuleDefUser("Core.dll") { Kind = ModuleKind.Dll };
        new AssemblyDefUser("Core", new Version(9, 0, 0, 0)).Modules.Add(module);
        foreach (var name in types.Prepend("System.Object").Append("System.Runtime.Versioning.TargetFrameworkAttribute"))
            module.Types.Add(new TypeDefUser(name[..name.LastIndexOf('.')], name[(name.LastIndexOf('.') + 1)..]) { Attributes = TypeAttributes.Public });
        module.Write(Path.Combine(dir, "Core.dll"));
    }

    /// <summary>The input declares .NET Core 3.1, without a display name.</summary>
    static string WriteInput(string dir) => TestModules.WriteInput(dir, "input", m =>
    {
        var type = new TypeRefUser(m, "System.Runtime.Versioning", "TargetFrameworkAttribute", m.CorLibTypes.AssemblyRef);
        var ctor = new MemberRefUser(m, ".ctor", MethodSig.CreateInstance(m.CorLibTypes.Void, m.CorLibTypes.String), type);
        m.Assembly.CustomAttributes.Add(new CustomAttribute(ctor, [new CAArgument(m.CorLibTypes.String, ".NETCoreApp,Version=v3.1")]));
    });

    /// <summary>Where each type reference points, and the framework attribute's arguments.</summary>
    static string Describe(string path)
    {
        using var m = TestModules.Load(path);
        var scopes = m.GetTypeRefs().Select(t => t.DefinitionAssembly.Name.String).Distinct();
        var attributes = m.Assembly.CustomAttributes.FindAll("System.Runtime.Versioning.TargetFrameworkAttribute")
            .Select(a => a.ConstructorArguments[0].Value + string.Concat(a.NamedArguments.Select(n => ";" + n.Value)));
        return string.Join(" ", scopes) + " | " + string.Join(" | ", attributes);
    }

    [Fact]
    public void Main2WritesEveryModuleOfTheFolderRetargeted()
    {
        var dir = TestModules.NewDir();
        WriteCore(dir, "System.NotImplementedException");
        WriteInput(dir);
        TestModules.WriteText(dir, "notes.txt", "not a module");
        Program.Main2(dir, "net7.0");
        Assert.Equal(["Core.dll", "input.dll"], Directory.GetFiles(Path.Combine(dir, "net7.0")).Select(Path.GetFileName).Order());
        Assert.Equal("Core | .NETCoreApp,Version=v7.0;.NET 7.0", Describe(Path.Combine(dir, "net7.0", "input.dll")));

        Program.Main2(Path.Combine(dir, "none"), "net7.0");
        Assert.False(Directory.Exists(Path.Combine(dir, "none")));
    }

    [Fact]
    public void InvokeNamesTypeNoLibraryFileDefines()
    {
        var dir = TestModules.NewDir();
        WriteCore(dir);
        var options = new FrameworkLibraryOptions { FrameworkName = new FrameworkName(".NETCoreApp", new Version(8, 0)) };
        var input = WriteInput(dir);
        var e = Assert.Throws<ResolveException>(() => FrameworkRedirect2.Invoke(input, Path.Combine(dir, "out.dll"), options));
        Assert.Contains("System.NotImplementedException", e.Message);
        Assert.False(File.Exists(Path.Combine(dir, "out.dll")));
        // A missing output is refused before the redirect.
        Assert.Throws<ArgumentNullException>(() => FrameworkRedirect2.Invoke(input, null!, options));
    }

    [Theory]
    [InlineData("net48", "Core | .NETFramework,Version=v4.8")]
    [InlineData(".NETCoreApp,Version=v3.1", "System.Private.CoreLib | .NETCoreApp,Version=v3.1")]
    public void MainRetargetsOnlyToAnotherFramework(string framework, string expected)
    {
        var dir = TestModules.NewDir();
        var lib = TestModules.NewDir();
        WriteCore(lib, "System.NotImplementedException");
        var output = Path.Combine(dir, "out.dll");
        Assert.Equal("", TestModules.Run("/Input=" + WriteInput(dir), "/Output=" + output, "/PreSearchPaths=" + lib, "/TargetFrameworkName=" + framework));
        Assert.Equal(expected, Describe(output));
    }
}

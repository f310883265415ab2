using System;
using System.IO;
using System.Security.Cryptography;
using dnlib.DotNet;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

[Collection(ProgramCollection.Name)]
public class SettingsTests
{
    /// <summary>Writes name.snk (a key pair in the CAPI blob dnlib reads) and name.pub (its public key).</summary>
    static StrongNameKey NewKey(string dir, string name)
    {
        using var rsa = new RSACryptoServiceProvider(1024);
        var blob = rsa.ExportCspBlob(true);
        BitConverter.GetBytes(0x2400).CopyTo(blob, 4); // CALG_RSA_SIGN, the algorithm of a .snk
        File.WriteAllBytes(Path.Combine(dir, name + ".snk"), blob);
        var key = new StrongNameKey(blob);
        File.WriteAllBytes(Path.Combine(dir, name + ".pub"), new StrongNamePublicKey(key.PublicKey).CreatePublicKey());
        return key;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void SignsWithKeyFile(bool identity)
    {
        var dir = TestModules.NewDir();
        var (key, id) = (NewKey(dir, "key"), NewKey(dir, "id"));
        var output = Path.Combine(dir, "out.dll");
        string[] args = ["/Input=" + TestModules.WriteInput(dir), "/Output=" + output, "/IsStrongNameSigned", "/KeyFileName=" + Path.Combine(dir, "key.snk")];
        // Enhanced signing: signed with key, while the assembly's identity is id.
        if (identity)
            args = [.. args, "/PublicKeyFileName=" + Path.Combine(dir, "key.pub"), "/IdentityKeyFileName=" + Path.Combine(dir, "id.snk"), "/IdentityPublicKeyFileName=" + Path.Combine(dir, "id.pub")];

        Assert.Equal("", TestModules.Run(args));
        var bytes = File.ReadAllBytes(output);
        using var module = ModuleDefMD.Load(bytes);
        Assert.True(module.IsStrongNameSigned);
        Assert.Equal((identity ? id : key).PublicKey, module.Assembly.PublicKey.Data);
        // RSA signing is deterministic: a valid signature equals the one made again over the file.
        var signature = module.Metadata.ImageCor20Header.StrongNameSignature;
        var offset = (long)module.Metadata.PEImage.ToFileOffset(signature.VirtualAddress);
        Assert.Equal(new StrongNameSigner(new MemoryStream(bytes)).CalculateSignature(key, offset), bytes.AsSpan((int)offset, (int)signature.Size).ToArray());
    }

    [Fact]
    public void WriterSettingsAndJitFlagReachOutput()
    {
        var dir = TestModules.NewDir();
        // A module with no assembly gets one, since only an assembly holds the JIT flags.
        var input = TestModules.WriteInput(dir, extra: m => m.Assembly.Modules.Remove(m));
        var output = Path.Combine(dir, "out.exe");

        Assert.Equal("", TestModules.Run("/Input=" + input, "/Output=" + output, "/Kind=Console", "/FileAlignment=0x1000", "/BaseAddress=0x400000", "/EnableJITcompileTracking"));
        using var module = TestModules.Load(output);
        var header = module.Metadata.PEImage.ImageNTHeaders.OptionalHeader;
        Assert.Equal((ModuleKind.Console, 0x1000u, 0x400000ul), (module.Kind, header.FileAlignment, header.ImageBase));
        Assert.True(module.Assembly.EnableJITcompileTracking);
    }

    // A module applied after an assembly is set up too.
    [Fact]
    public void ApplyToSetsUpEachModule()
    {
        var cmdLine = new CommandLine(ModuleLoader2.GetModuleCreationOptions(), ["/Input=" + typeof(object).Assembly.Location, "/Output=out.dll"], null);
        cmdLine.ApplyTo(new AssemblyDefUser("A") { Modules = { new ModuleDefUser("A.dll") } });
        var module = new ModuleDefUser("B.dll");
        cmdLine.ApplyTo(module);
        Assert.True(module.EnableTypeDefFindCache);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MergeReferenceResolvesTypesNamedInIl(bool asmRefFile)
    {
        var dir = TestModules.NewDir();
        var refs = Directory.CreateDirectory(Path.Combine(dir, "refs")).FullName;
        var lib = TestModules.WriteInput(refs, "Lib", m => m.Types.Add(new TypeDefUser("Lib", "Pt", m.CorLibTypes.GetTypeRef("System", "ValueType"))
        {
            Attributes = TypeAttributes.Public | TypeAttributes.Sealed | TypeAttributes.SequentialLayout,
        }));
        // A generic argument is accepted only when its type resolves: through the merge reference or the search path.
        var il = TestModules.WriteText(dir, "a.il", ".class public abstract sealed Sample.Calc\n{\n.method public static int32 Todo(int32 x) cil managed\n{\n"
            + "call instance void class [System.Runtime]System.Collections.Generic.List`1<valuetype [Lib]Lib.Pt>::Clear()\nldarg.0\nret\n}\n}\n");
        var output = Path.Combine(dir, "out.dll");

        Assert.Equal("", TestModules.Run("/Input=" + TestModules.WriteInput(dir), "/Output=" + output, "/Overwrite", asmRefFile ? "/AsmRefFiles=" + lib : "/PreSearchPaths=" + refs, il));
        using var module = TestModules.Load(output);
        var call = (IMethod)module.Find("Sample.Calc", false).FindMethod("Todo").Body.Instructions[0].Operand;
        Assert.Equal("Lib", ((GenericInstSig)((TypeSpec)call.DeclaringType).TypeSig).GenericArguments[0].DefinitionAssembly.Name);
    }
}

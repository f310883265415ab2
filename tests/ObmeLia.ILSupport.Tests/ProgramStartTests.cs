using System.IO;
using System.Linq;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

[Collection(ProgramCollection.Name)]
public class ProgramStartTests
{
    [Theory]
    [InlineData(null)]
    [InlineData("")]
    [InlineData("// a line comment\n/* a block\n   comment */\n")]
    public void StartWritesInputModule(string? il)
    {
        var dir = TestModules.NewDir();
        var input = TestModules.WriteInput(dir);
        var output = Path.Combine(dir, "out.dll");
        var args = new[] { "/Input=" + input, "/Output=" + output };
        if (il is not null)
            args = [.. args, TestModules.WriteText(dir, "a.il", il)];

        Assert.Equal("", TestModules.Run(args));
        using var module = TestModules.Load(output);
        Assert.Equal(["Todo", "Twice"], module.Find("Sample.Calc", false).Methods.Select(m => m.Name.String).Order());
    }

    [Theory]
    [InlineData("/FileAlignment=abc", "error: Invalid command format. (Command name: 'FileAlignment')")]
    [InlineData("/Input=missing.dll", "error: File not found. Name: 'missing.dll' (Command name: 'Input')")]
    [InlineData(null, "error: No output file. (Command name: 'Output')")]
    public void CommandLineErrorIsLoggedAndStops(string? arg, string message)
    {
        var dir = TestModules.NewDir();
        var output = Path.Combine(dir, "out.dll");
        var input = "/Input=" + TestModules.WriteInput(dir);

        Assert.Contains(message, arg is null ? TestModules.Run(input) : TestModules.Run(input, "/Output=" + output, arg));
        Assert.False(File.Exists(output));
    }
}

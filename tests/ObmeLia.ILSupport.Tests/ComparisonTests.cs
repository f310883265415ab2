using System;
using dnlib.DotNet;
using ObmeLia.Comparison.Equality.Generic;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

public class ComparisonTests
{
    // Null, empty and "neutral" are one culture: such assemblies are equal and hash alike. A
    // culture against none is unequal rather than an error.
    [Theory]
    [InlineData("neutral", "", true)]
    [InlineData("en-US", null, false)]
    public void AssemblyCulturesCompareAndHashAlike(string cultureA, string? cultureB, bool equal)
    {
        var a = new AssemblyRefUser("Lib", new Version(1, 0, 0, 0)) { Culture = cultureA };
        var b = new AssemblyRefUser("Lib", new Version(1, 0, 0, 0)) { Culture = cultureB };
        Assert.Equal(equal, AssemblyComparer.Default.Equals(a, b));
        if (equal)
            Assert.Equal(AssemblyComparer.Default.GetHashCode(a), AssemblyComparer.Default.GetHashCode(b));
    }

    // Two core libraries, as main modules or as assembly references, are one scope whatever their
    // names and versions, so they hash alike; unless the options say the core library is not special.
    [Fact]
    public void CorLibsAreOneScope()
    {
        ModuleDef a = CorLibModule("mscorlib"), b = CorLibModule("System.Private.CoreLib");
        Assert.True(IResolutionScopeEqualityComparer.Default.Equals(a, b));
        Assert.Equal(IResolutionScopeEqualityComparer.Default.GetHashCode(a), IResolutionScopeEqualityComparer.Default.GetHashCode(b));
        var x = new AssemblyRefUser("mscorlib", new Version(2, 0, 0, 0));
        var y = new AssemblyRefUser("System.Private.CoreLib", new Version(4, 0, 0, 0));
        Assert.True(IResolutionScopeEqualityComparer.Default.Equals(x, y));
        Assert.Equal(IResolutionScopeEqualityComparer.Default.GetHashCode(x), IResolutionScopeEqualityComparer.Default.GetHashCode(y));
        Assert.False(ModuleEqualityComparerX.Equals(a, b, SigComparerOptions.MscorlibIsNotSpecial));
        Assert.False(ModuleEqualityComparerX.Equals((IModule)a, b, SigComparerOptions.MscorlibIsNotSpecial));
    }

    static ModuleDef CorLibModule(string name)
    {
        var module = new ModuleDefUser(name + ".dll");
        new AssemblyDefUser(name, new Version(4, 0, 0, 0)).Modules.Add(module);
        return module;
    }
}

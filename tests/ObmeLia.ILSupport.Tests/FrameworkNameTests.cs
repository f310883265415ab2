using System;
using ObmeLia.Runtime.InteropServices;
using Xunit;

namespace ObmeLia.ILSupport.Tests;

public class FrameworkNameTests
{
    [Theory]
    [InlineData(".NETFramework,Version=v4.8", ".NETFramework,Version=v4.8")]
    [InlineData(" .NETFramework , version = V4.0 , Profile = Client ", ".NETFramework,Version=v4.0,Profile=Client")]
    [InlineData("Silverlight,Version=5.0.1", "Silverlight,Version=v5.0.1")]
    [InlineData("NoVersion", null)]
    [InlineData(".NETFramework,Profile=Client", null)]
    [InlineData(".NETFramework,Version=vX", null)]
    [InlineData(".NETFramework,Version=v4.0,Size=1", null)]
    [InlineData(",Version=v4.0", null)]
    public void FullNameReadsBack(string text, string? fullName)
    {
        Assert.Equal(fullName is not null, FrameworkName.TryParse(text, out var name));
        if (fullName is not null)
            Assert.Equal(fullName, name.FullName);
        else
            Assert.ThrowsAny<ArgumentException>(() => FrameworkName.Parse(text));
    }

    [Theory]
    [InlineData("net48", TargetFramework.Framework, "4.8")]
    [InlineData("net472", TargetFramework.Framework, "4.7.2")]
    [InlineData("net5", TargetFramework.Framework, "5.0")]
    [InlineData("net6.0-windows", TargetFramework.NET, "6.0")]
    [InlineData("NetCoreApp3.1", TargetFramework.Core, "3.1")]
    [InlineData("netstandard2.0", TargetFramework.Standard, "2.0")]
    [InlineData("netcoreapp", TargetFramework.Unknown, null)]
    [InlineData("mono4.5", TargetFramework.Unknown, null)]
    public void MonikersMapToFamilyAndVersion(string moniker, TargetFramework framework, string? version)
    {
        Assert.Equal(version is not null, FrameworkName.TryParseTargetFrameworkMoniker(moniker, out var f, out var v));
        Assert.Equal((framework, version), (f, v?.ToString()));
    }
}

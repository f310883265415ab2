using System;

namespace ObmeLia.Collections.Hashing;

/// <summary>
/// Chooses the StringHash.ComputeHash variant. All masks the four bits that pick a variant;
/// Sequential lies outside that mask and selects the plain hash.
/// </summary>
[Flags]
public enum StringHashFlags
{
    None = 0,
    Reverse = 1,
    WithLength = 2,
    IgnoreCase = 4,
    Fat32 = 8,
    All = Reverse | WithLength | IgnoreCase | Fat32,
    Sequential = 16,
}

using System;
using Unsafe = ObmeLia.Memory.Unsafe;

namespace ObmeLia.Globalization
{
    /// <summary>Reads the runtime's globalization mode switches.</summary>
    internal static class GlobalizationModeSettings
    {
        /// <summary>Whether globalization invariant mode is enabled.</summary>
        public static readonly bool Invariant;
        /// <summary>Whether only predefined cultures may be created.</summary>
        public static readonly bool PredefinedCulturesOnly;
        /// <summary>Whether NLS is used instead of ICU.</summary>
        public static readonly bool UseNls;

        /// <summary>
        /// The switches are read once, so changes to them or to the environment after first use are
        /// not seen.
        /// </summary>
        static GlobalizationModeSettings()
        {
            Invariant = GetBooleanConfig("System.Globalization.Invariant", "DOTNET_SYSTEM_GLOBALIZATION_INVARIANT", false);
            // The default here is Invariant's value, so Invariant must be assigned first.
            PredefinedCulturesOnly = GetBooleanConfig("System.Globalization.PredefinedCulturesOnly", "DOTNET_SYSTEM_GLOBALIZATION_PREDEFINED_CULTURES_ONLY", Invariant);
            UseNls = GetBooleanConfig("System.Globalization.UseNls", "DOTNET_SYSTEM_GLOBALIZATION_USENLS", false);
        }

        /// <summary>Reads a switch from the app context, falling back to an environment variable set to "1" or "true".</summary>
        [System.Runtime.CompilerServices.SkipLocalsInit]
        private static bool GetBooleanConfig(string switchName, string envVariable, bool defaultValue = false)
        {
            // An app context switch takes precedence over the environment variable, even when the
            // switch is false.
            if (AppContext.TryGetSwitch(switchName, out bool isEnabled))
            {
                return isEnabled;
            }

            string value = Environment.GetEnvironmentVariable(envVariable);
            if (value is not null)
            {
                if (value == "1")
                {
                    return true;
                }

                // All four characters are checked in one 64-bit read. ORing 0x0020 into each
                // character lowercases ASCII letters, and the constant holds 't', 'r', 'u', 'e'
                // with 't' in the lowest 16 bits.
                if (value.Length == 4)
                {
                    // "true" in any letter case
                    return (Unsafe.ToLE(Unsafe.Get4Chars(value)) | 0x0020_0020_0020_0020ul) == 0x0065_0075_0072_0074ul;
                }
            }

            // Any other value, including "0" or "false", falls back to the default, which can be
            // true for PredefinedCulturesOnly.
            return defaultValue;
        }
    }
}

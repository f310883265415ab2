/*
 * Turns dnlib AssemblyNameComparerFlags into the assembly bits of SigComparerOptions, the reverse
 * of SigComparerOptionsX.ToAssemblyNameComparerFlags; Name and ContentType get no bit of their own
 * and are only checked, not mapped.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using dnlib.DotNet;
using ObmeLia.Collections.Generic;

namespace ObmeLia.ILSupport.Extensions
{
    public static class AssemblyNameComparerFlagsX
    {
        /// <summary>
        /// Name, version, public key token and culture together; ToSigComparerOptions maps this set
        /// to SigComparerOptionsX.AssemblyAll.
        /// </summary>
        public const AssemblyNameComparerFlags FullNameTokenFlags =
            AssemblyNameComparerFlags.Name |
            AssemblyNameComparerFlags.Version |
            AssemblyNameComparerFlags.PublicKeyToken |
            AssemblyNameComparerFlags.Culture;

        [SkipLocalsInit]
        public static SigComparerOptions ToSigComparerOptions(this AssemblyNameComparerFlags value, bool throwOnError = false)
        {
            // Masking keeps only Name and ContentType, so the check passes just for Name set with
            // ContentType clear; with throwOnError false a bad value is converted anyway and
            // ContentType is dropped.
            if ((value & (AssemblyNameComparerFlags.Name | AssemblyNameComparerFlags.ContentType)) != AssemblyNameComparerFlags.Name && throwOnError)
                Throw.ArgumentException((value & AssemblyNameComparerFlags.Name) == 0 ? $"Must contain enum flag, '{AssemblyNameComparerFlags.Name}', for type: '{typeof(AssemblyNameComparerFlags)}'." : $"The enum flag, '{AssemblyNameComparerFlags.ContentType}', for type, '{typeof(AssemblyNameComparerFlags)}', does not have an equivalent representation in type '{typeof(SigComparerOptions)}'.", default(string));
            var flags = (value & AssemblyNameComparerFlags.Version) != 0
                ? SigComparerOptions.CompareAssemblyVersion
                : 0;
            if ((value & AssemblyNameComparerFlags.PublicKeyToken) != 0)
                flags |= SigComparerOptions.CompareAssemblyPublicKeyToken;
            if ((value & AssemblyNameComparerFlags.Culture) != 0)
                return flags | SigComparerOptions.CompareAssemblyLocale;
            return flags;
        }
    }
}

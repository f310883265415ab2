/*
 * Exposes runtime facts as static fields, with internal switches built on them. Three switches
 * return constants: UseOriginal and UseOriginalForFileX return true, and UseOriginalForStrings
 * returns false. UseOriginalForArrays is the only one that depends on
 * ArrayX.ArrayDelegatesMissing, IsClrMono, TargetFramework and Version.
 */
using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Runtime.InteropServices
{
    public static class RuntimeInformationX
    {
        /// <summary>
        /// Read together with Version by the private UseOriginalForArrays overload.
        /// </summary>
        public static readonly TargetFramework TargetFramework;
        public static readonly Version Version;
        public static readonly bool IsClrMono;
        public static readonly bool IsSystemPrivateCoreLib;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool UseOriginal() => true;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool UseOriginalForFileX() => true;

        /// <summary>
        /// Non-short-circuit | evaluates ArrayDelegatesMissing every time; the result is true unless
        /// on .NET Framework 4 or lower with a known version.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool UseOriginalForArrays() =>
            ArrayX.ArrayDelegatesMissing | IsClrMono || UseOriginalForArrays(TargetFramework, Version);

        /// <summary>
        /// True unless the runtime is Framework with a known version whose Major is 4 or lower. For
        /// example, Framework 4.8 gives Major 4, which is not above 4, so the result is false;
        /// Major 5 gives true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static bool UseOriginalForArrays(TargetFramework runtime, Version version) =>
            runtime != TargetFramework.Framework || version is null ||
            unchecked((uint)version.Major) > 4u;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool UseOriginalForStrings() =>
            false;
    }
}

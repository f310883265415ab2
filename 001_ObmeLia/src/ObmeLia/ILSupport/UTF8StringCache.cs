using System.Runtime.CompilerServices;
using dnlib.DotNet;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Shared <see cref="UTF8String"/> values for names the reader and the retargeting compare
    /// against or assign often. The values are shared, so callers must not change their data.
    /// </summary>
    internal static class UTF8StringCache
    {
        public static readonly UTF8String mscorlib = new UTF8String("mscorlib");
        public static readonly UTF8String System_Runtime = new UTF8String("System.Runtime");
        private static readonly UTF8String system = new UTF8String("System");
        private static readonly UTF8String @enum = new UTF8String("Enum");
        private static readonly UTF8String valueType = new UTF8String("ValueType");

        /// <summary>
        /// True when the value is the namespace "System" (ordinal, case-sensitive).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsSystem(this UTF8String value) => UTF8String.Equals(value, system);

        /// <summary>
        /// True when the value is the type name "Enum" or "ValueType" (ordinal, case-sensitive).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsEnumOrValueType(this UTF8String value) => UTF8String.Equals(value, @enum) || UTF8String.Equals(value, valueType);
    }
}

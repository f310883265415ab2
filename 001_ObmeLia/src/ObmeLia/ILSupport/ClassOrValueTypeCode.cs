using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// The keyword written before a type reference in a signature: 'class', 'valuetype', or none.
    /// </summary>
    internal enum ClassOrValueTypeCode : byte
    {
        Unknown = 0,
        Class = 1,
        ValueType = 2
    }
}

namespace ObmeLia
{
    internal static partial class SEQ
    {
        /// <summary>
        /// The length is checked first, so the packed compare only reads characters the word has.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static bool @class(string? word)
        {
            if (word is null || word.Length != 5)
                return false;
            fixed (char* p = word)
                return @class(p);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe static bool valuetype(string? word)
        {
            if (word is null || word.Length != 9)
                return false;
            fixed (char* p = word)
                return valuetype(p);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ILSupport.ClassOrValueTypeCode GetClassOrValueTypeCode(string? word)
            => @class(word) ? ILSupport.ClassOrValueTypeCode.Class
             : valuetype(word) ? ILSupport.ClassOrValueTypeCode.ValueType
             : ILSupport.ClassOrValueTypeCode.Unknown;
    }
}

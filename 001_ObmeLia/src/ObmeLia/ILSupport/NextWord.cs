using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// One word read ahead and handed back: a parser that read a word it cannot use stores it here,
    /// and the next reader takes it before reading on from the token reader.
    /// </summary>
    public struct NextWord
    {
        private string? word;
        private bool isSpan;
        private Position position;

        public static NextWord None
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => default;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public NextWord(string word, bool isSpan, in Position position) => (this.word, this.isSpan, this.position) = (word, isSpan, position);

        public readonly bool HasValue
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => word is not null;
        }

        public readonly Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => position;
        }

        /// <summary>
        /// Takes the stored word and clears it; null when none is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string? Read(out Position position, out bool isSpan)
        {
            string? word = this.word;
            (position, isSpan) = (this.position, this.isSpan);
            this = default;
            return word;
        }

        /// <summary>
        /// Takes the stored word, or reads the next one from reader when none is stored.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string? Read(ref IlTokenReader reader, out Position position, out bool isSpan, bool noSkipWhite = false)
            => HasValue ? Read(out position, out isSpan)
            : noSkipWhite ? reader.ReadWordNoSkipWhite(out position, out isSpan) : reader.ReadWord(out position, out isSpan);
    }
}

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Messages of the format errors IlTokenReader reports.
    /// </summary>
    internal static class ErrorMessages
    {
        public const string UnclosedString = "Unclosed string. Closing quote expected.";
        public const string UnclosedComment = "Unclosed comment. '*/' expected.";
        public const string BlobExpected = "'(' expected followed by a byte array.";
        public const string HexByteExpected = "Two-digit hexadecimal byte expected in byte array.";
        public const string UnclosedBlob = "')' expected. Unclosed byte array.";
        public const string PreprocessorNameExpected = "Name expected in preprocessor directive.";
        public const string UnknownPreprocessorDirective = "Unknown preprocessor directive. Expected: #define, #undef, #ifdef, #ifndef, #else or #endif.";
        public const string UnclosedPreprocessorScope = "#endif expected. Unclosed preprocessor scope.";
    }
}

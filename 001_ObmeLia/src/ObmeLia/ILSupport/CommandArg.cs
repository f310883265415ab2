using System;
using System.Runtime.CompilerServices;
using ObmeLia.Extensions;
using ObmeLia.Memory;

namespace ObmeLia.ILSupport
{
    public readonly partial struct CommandArg : IEquatable<CommandArg>
    {
        public const char ArgDelimitter = '=';

        public const char AltArgDelimitter = ':';

        public const char SpanDelimitter = '\'';

        public const char NamePrefix = '/';

        public const char AltNamePrefix1 = '\\';
        public const char AltNamePrefix2 = '-';

        private const string ArgDelimitterString = "=";

        private const string SpanDelimitterString = "'";
        private const string NamePrefixString = "/";

        public readonly string? Name;
        public readonly string? Arg;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public CommandArg(string? name, string? arg) =>
            (Name, Arg) = (name.IsNullOrEmpty() ? null : name, arg);

        public bool Equals(in CommandArg other) =>
            Name.Equals2(other.Name) && Arg.Equals2(other.Arg);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(CommandArg other) =>
            Equals(in other);

        /// <summary>
        /// The name hash is multiplied before the XOR so that swapping name and arg changes the
        /// hash.
        /// </summary>
        public int GetHashCode() =>
            Name.GetHashCode2() * 1610612741 ^ Arg.GetHashCode2();

        [SkipLocalsInit]
        public override string? ToString()
        {
            var val = Arg;
            bool flag = false;

            if (!val.IsNullOrEmpty())
            {
                foreach (char c in val!)
                {
                    // An arg that contains whitespace is wrapped in single quotes so it reads back
                    // as one token.
                    if (char.IsWhiteSpace(c))
                    {
                        flag = true;
                        break;
                    }
                }
            }

            if (!(Name is null))
            {
                if (!flag)
                    return NamePrefixString + Name + ArgDelimitterString + val;

                else
                    return NamePrefixString + Name + ArgDelimitterString + SpanDelimitterString + val + SpanDelimitterString;
            }

            if (!flag)
                return val ?? string.Empty;

            else
                return SpanDelimitterString + val + SpanDelimitterString;
        }

        /// <summary>
        /// A null prefix set is passed here; how _TryParse handles it is not shown.
        /// </summary>
        public static bool TryParse(string value, out CommandArg result) =>
            _TryParse(value, out result, default);

        public static bool TryParse(string value, out CommandArg result, params char[] namePrefixChars) =>
            _TryParse(value, out result, namePrefixChars);

        public static CommandArg Parse(string value, params char[] namePrefixChars)
        {
            if (value is null)
                Throw.ArgumentNullException_value();

            if (!_TryParse(value, out var result, namePrefixChars))
                Throw.FormatException_InvalidString();

            return result;
        }

        /// <summary>
        /// Prefixes '/', '\\' and '-'.
        /// </summary>
        private static readonly char[] defaultNamePrefixChars = Internal2.InitArray(NamePrefix, AltNamePrefix1, AltNamePrefix2);
    }
}

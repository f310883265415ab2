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
        public override int GetHashCode() =>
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
        /// A null prefix set is passed here, so _TryParse uses the default prefixes.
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
        /// Reads "/Name=value", where any name prefix char may start the name and ':' may stand for
        /// '='; with no delimiter the arg is null, as for a switch. Text with no prefix, or whose
        /// name is no identifier (such as an absolute Unix path), is one nameless arg. A value
        /// wrapped in single quotes loses them. Null or empty prefix chars mean the default ones.
        /// Fails for null or empty text and for a quote that is not closed.
        /// </summary>
        [SkipLocalsInit]
        private static bool _TryParse(string? value, out CommandArg result, char[]? namePrefixChars)
        {
            result = default;
            if (value.IsNullOrEmpty())
                return false;
            if (namePrefixChars is null || namePrefixChars.Length == 0)
                namePrefixChars = defaultNamePrefixChars;

            string? name = null, arg = value;
            if (Array.IndexOf(namePrefixChars, value![0]) >= 0)
            {
                int end = value.IndexOfAny(ArgDelimitters, 1);
                var s = end < 0 ? value.Substring(1) : value.Substring(1, end - 1);
                if (IsName(s))
                    (name, arg) = (s, end < 0 ? null : value.Substring(end + 1));
            }

            if (arg is { Length: > 0 } && arg[0] == SpanDelimitter)
            {
                if (arg.Length < 2 || arg[arg.Length - 1] != SpanDelimitter)
                    return false;
                arg = arg.Substring(1, arg.Length - 2);
            }

            result = new CommandArg(name, arg);
            return true;
        }

        /// <summary>
        /// A letter or '_' first, then letters, digits or '_'.
        /// </summary>
        private static bool IsName(string s)
        {
            if (s.Length == 0 || char.IsDigit(s[0]))
                return false;
            foreach (char c in s)
                if (!char.IsLetterOrDigit(c) && c != '_')
                    return false;
            return true;
        }

        private static readonly char[] ArgDelimitters = Internal2.InitArray(ArgDelimitter, AltArgDelimitter);

        /// <summary>
        /// Prefixes '/', '\\' and '-'.
        /// </summary>
        private static readonly char[] defaultNamePrefixChars = Internal2.InitArray(NamePrefix, AltNamePrefix1, AltNamePrefix2);
    }
}

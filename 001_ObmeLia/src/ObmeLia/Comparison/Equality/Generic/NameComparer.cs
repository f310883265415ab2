/*
 * Compares names given as plain strings, dnlib UTF8String values or IFullName members. Each is
 * first turned into a non-null string and then passed to one of two string strategies: ordinal and
 * case-sensitive (Default) or ordinal ignoring case (IgnoreCase). Because ToComparableValue maps
 * null to the empty string, a null name and an empty name compare as 0, are equal and hash the
 * same. GetDefaultComparerForInstance and GetDefaultComparer choose IgnoreCase for assemblies,
 * modules and file definitions and Default for everything else. NameComparerX offers the same
 * operations as static helpers bound to those two instances.
 */
using ObmeLia.Extensions;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using dnlib.DotNet;

namespace ObmeLia.Comparison.Equality.Generic
{
    /// <summary>
    /// Each public interface method normalizes its arguments through ToComparableValue before
    /// calling an Impl method. A subclass therefore only has to define how two strings compare.
    /// </summary>
    public abstract class NameComparer : IComparer<string>, IEqualityComparer<string>, IComparer<UTF8String?>, IEqualityComparer<UTF8String?>, IComparer<IFullName?>, IEqualityComparer<IFullName?>
    {
        /// <summary>
        /// Receives strings that are already normalized and never null, because every public caller
        /// in this class passes them through ToComparableValue first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract int CompareImpl(string a, string b);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract bool EqualsImpl(string a, string b);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected abstract int GetHashCodeImpl(string a);

        /// <summary>
        /// The case-sensitive strategy, in which "Name" and "name" are different.
        /// </summary>
        private sealed class _Default : NameComparer
        {
            public static readonly _Default Default = new _Default();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private _Default()
            {
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override int CompareImpl(string? a, string? b)
            {
                return StringX.CompareOrdinal(a, b);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override bool EqualsImpl(string? a, string? b)
            {
                return StringX.Equals2(a, b);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override int GetHashCodeImpl(string? a)
            {
                return StringX.GetHashCode2(a);
            }
            /// <summary>
            /// Replaces the type-based base Equals, so every _Default equals every other _Default
            /// and nothing else.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(object? o)
            {
                return o is _Default;
            }
        }

        /// <summary>
        /// The case-insensitive strategy, in which "Name" and "name" compare as 0 and hash alike.
        /// </summary>
        private sealed class _IgnoreCase : NameComparer
        {
            public static readonly _IgnoreCase Default = new _IgnoreCase();

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private _IgnoreCase()
            {
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override int CompareImpl(string? a, string? b)
            {
                return StringX.CompareOrdinalIgnoreCase(a, b);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override bool EqualsImpl(string? a, string? b)
            {
                return StringX.EqualsIgnoreCase(a, b);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            protected override int GetHashCodeImpl(string? a)
            {
                return StringX.GetHashCodeIgnoreCase(a);
            }
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public override bool Equals(object? o)
            {
                // A case-insensitive comparer never equals the case-sensitive one, even though
                // both derive from NameComparer.
                return o is _IgnoreCase;
            }
        }

        /// <summary>
        /// Returns a shared singleton, so no allocation happens per call.
        /// </summary>
        public static NameComparer Default
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _Default.Default;
            }
        }

        public static NameComparer IgnoreCase
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get
            {
                return _IgnoreCase.Default;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected NameComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(string? a)
        {
            // Null becomes "", so Compare(null, "") is 0 and Equals(null, "") is true under either
            // strategy.
            return a ?? string.Empty;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(UTF8String? a)
        {
            // A null UTF8String becomes the empty string, matching the rule for plain strings.
            return UTF8String.ToSystemStringOrEmpty(a);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(IFullName? a)
        {
            // Compares a member by its FullName text, so two different objects with the same full
            // name are equal. A null member or a null FullName gives "".
            return a?.FullName ?? string.Empty;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Compare(string? a, string? b)
        {
            // Both arguments are normalized before the strategy sees them, and this is what
            // guarantees that the Impl methods never receive null.
            return CompareImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(string? a, string? b)
        {
            return EqualsImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(string? a)
        {
            return GetHashCodeImpl(ToComparableValue(a));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Compare(UTF8String? a, UTF8String? b)
        {
            // The UTF8String overloads follow the same normalize-then-compare path, so a
            // UTF8String and a string with the same text give the same result.
            return CompareImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(UTF8String? a, UTF8String? b)
        {
            return EqualsImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(UTF8String? a)
        {
            return GetHashCodeImpl(ToComparableValue(a));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int Compare(IFullName? a, IFullName? b)
        {
            // Members are ordered by their full-name text alone, not by any other property.
            return CompareImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(IFullName? a, IFullName? b)
        {
            return EqualsImpl(ToComparableValue(a), ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetHashCode(IFullName? a)
        {
            return GetHashCodeImpl(ToComparableValue(a));
        }

        /// <summary>
        /// Both nested comparers override this method. For any other subclass, an instance equals
        /// an object whose runtime type is its own type or a type derived from it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object? o)
        {
            if (o is null)
            {
                return false;
            }
            Type type = GetType();
            return type.IsAssignableFrom(o.GetType());
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            // The hash is built from the type name, so two instances of the same type hash alike,
            // which is consistent with the type-based Equals.
            return GetType().Name.GetHashCode();
        }

        /// <summary>
        /// Throws when given null. Otherwise an assembly, module or FileDef instance gets
        /// IgnoreCase and any other object, such as a type or method, gets Default.
        /// </summary>
        public static NameComparer GetDefaultComparerForInstance(object o)
        {
            if (o is null)
            {
                Throw.ArgumentNullException(ThrowArg.o);
            }
            // The check uses the object's runtime interfaces, so any implementation of IAssembly
            // or IModule qualifies.
            if (o is IAssembly || o is IModule || o is FileDef)
            {
                return NameComparer.IgnoreCase;
            }
            return NameComparer.Default;
        }
        /// <summary>
        /// Does the same as GetDefaultComparerForInstance but from a Type, so it can run before any
        /// instance exists. An interface type such as IModule itself also matches.
        /// </summary>
        public static NameComparer GetDefaultComparer(Type type)
        {
            if (type is null)
            {
                Throw.ArgumentNullException(ThrowArg.type);
            }
            // IsAssignableFrom also accepts subtypes and implementing types, not only the exact
            // types listed.
            if (TypeOf<IAssembly>.Value.IsAssignableFrom(type) || TypeOf<IModule>.Value.IsAssignableFrom(type) || TypeOf<FileDef>.Value.IsAssignableFrom(type))
            {
                return NameComparer.IgnoreCase;
            }
            return NameComparer.Default;
        }
    }
    /// <summary>
    /// Each helper forwards to NameComparer.Default or NameComparer.IgnoreCase, so null and empty
    /// names are treated alike here too.
    /// </summary>
    public static class NameComparerX
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(this string? a)
        {
            return NameComparer.ToComparableValue(a);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(this UTF8String? a)
        {
            return NameComparer.ToComparableValue(a);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public static string ToComparableValue(IFullName? a)
        {
            return NameComparer.ToComparableValue(a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(string? a, string? b)
        {
            return NameComparer.Default.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(string? a, string? b)
        {
            return NameComparer.Default.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCode(string? a)
        {
            return NameComparer.Default.GetHashCode(a);
        }

        /// <summary>
        /// The UTF8String is turned into a string first, so the string overload applies and a null
        /// UTF8String compares like "".
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(UTF8String? a, string b)
        {
            return NameComparer.Default.Compare(ToComparableValue(a), b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(UTF8String? a, string b)
        {
            return NameComparer.Default.Equals(ToComparableValue(a), b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(string a, UTF8String? b)
        {
            return NameComparer.Default.Compare(a, ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(string a, UTF8String? b)
        {
            return NameComparer.Default.Equals(a, ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(UTF8String? a, UTF8String? b)
        {
            // Uses the UTF8String interface overload, which gives the same result as converting
            // both sides to strings.
            return NameComparer.Default.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(UTF8String? a, UTF8String? b)
        {
            return NameComparer.Default.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCode(UTF8String? a)
        {
            return NameComparer.Default.GetHashCode(a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(IFullName? a, IFullName? b)
        {
            return NameComparer.Default.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(IFullName? a, IFullName? b)
        {
            return NameComparer.Default.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCode(IFullName? a)
        {
            return NameComparer.Default.GetHashCode(a);
        }

        /// <summary>
        /// The IgnoreCase helpers differ from the helpers above only in the strategy:
        /// CompareIgnoreCase("A", "a") is 0, while Compare("A", "a") is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(string? a, string? b)
        {
            return NameComparer.IgnoreCase.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsIgnoreCase(string? a, string? b)
        {
            return NameComparer.IgnoreCase.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCodeIgnoreCase(string? a)
        {
            return NameComparer.IgnoreCase.GetHashCode(a);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(UTF8String? a, string b)
        {
            // Converts the UTF8String to a string before the case-insensitive comparison, so a
            // null UTF8String matches an empty b.
            return NameComparer.IgnoreCase.Compare(ToComparableValue(a), b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsIgnoreCase(UTF8String? a, string b)
        {
            return NameComparer.IgnoreCase.Equals(ToComparableValue(a), b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(string a, UTF8String? b)
        {
            return NameComparer.IgnoreCase.Compare(a, ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsIgnoreCase(string a, UTF8String? b)
        {
            return NameComparer.IgnoreCase.Equals(a, ToComparableValue(b));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(UTF8String? a, UTF8String? b)
        {
            return NameComparer.IgnoreCase.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsIgnoreCase(UTF8String? a, UTF8String? b)
        {
            return NameComparer.IgnoreCase.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCodeIgnoreCase(UTF8String? a)
        {
            return NameComparer.IgnoreCase.GetHashCode(a);
        }

        /// <summary>
        /// Compares full names without regard to case, which matches what GetDefaultComparer
        /// chooses for assembly, module and file names.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int CompareIgnoreCase(IFullName? a, IFullName? b)
        {
            return NameComparer.IgnoreCase.Compare(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool EqualsIgnoreCase(IFullName? a, IFullName? b)
        {
            return NameComparer.IgnoreCase.Equals(a, b);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int GetHashCodeIgnoreCase(IFullName? a)
        {
            return NameComparer.IgnoreCase.GetHashCode(a);
        }
    }
}

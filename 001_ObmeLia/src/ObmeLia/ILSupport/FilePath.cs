/*
 * Holds a path string and resolves its full form on demand, and FullPath caches that result in
 * fullPath. Equality ignores case: equal raw strings match without resolving anything, and
 * otherwise the resolved full paths are compared. Ordering and hashing use the full path, ignoring
 * case. A default instance has a null path, which sorts before any other path, hashes to 0 and
 * prints as an empty string.
 */
using ObmeLia.Extensions;
using ObmeLia.Threading;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace ObmeLia.IlSupport
{
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public partial struct FilePath : IComparable<FilePath>, IEquatable<FilePath>, IComparable
    {
        private readonly string path;

        /// <summary>
        /// Null until FullPath resolves it, or set at once by the two-argument constructor when
        /// asked.
        /// </summary>
        [InterlockedField]
        private string fullPath;

        public readonly string Path
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => path;
        }

        public string FullPath
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining), SkipLocalsInit]
            get
            {
                // A default FilePath has no path, so there is nothing to resolve.
                if (path is null)
                    return null;
                // CompareExchange stores the resolved path only if the field is still null. When
                // two threads race, the first stored value wins, and both return it because the
                // field is read again afterwards.
                ref var a = ref fullPath;
                if (a is null)
                    Interlocked.CompareExchange(ref a, path.GetFullPath(), null);
                return a;
            }
        }

        public readonly bool HasValue
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => path != null;
        }

        public readonly bool IsFullPathInitialized
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => Internal2.InterlockedRead(in fullPath) != null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FilePath(string path)
        {
            this.path = path;
            fullPath = null;
        }

        /// <summary>
        /// The non-short-circuit &amp; still resolves only when the path is non-null and
        /// getFullPath is true. For example, new FilePath(null, true) leaves fullPath null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public FilePath(string path, bool getFullPath)
            => fullPath = (this.path = path) != null & getFullPath
                ? this.path.GetFullPath()
                : null;

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(in FilePath a, in FilePath b) => a.Equals(in b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Equals(FilePath a, FilePath b) => a.Equals(in b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(in FilePath other)
        {
            // String inequality is ordinal, so identical paths return true here without any
            // full-path work.
            if (path != other.path)
            {
                if (path is null || other.path is null)
                    return false;
                // The cheap raw comparison runs first. "a.txt" and "A.TXT" match without
                // resolving, but "./a.txt" and "a.txt" need both full paths.
                if (!path.EqualsIgnoreCase(other.path) && !FullPath.EqualsIgnoreCase(other.FullPath))
                    return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly bool Equals(FilePath other) => Equals(in other);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(in FilePath a, in FilePath b) => a.CompareTo(in b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int Compare(FilePath a, FilePath b) => a.CompareTo(in b);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly int CompareTo(in FilePath other)
        {
            // Null paths sort first: two nulls are equal, and a null comes before any non-null
            // path.
            if (path is null)
                return other.path is null ? 0 : -1;
            if (other.path is null)
                return 1;
            return FullPath.CompareOrdinalIgnoreCase(other.FullPath);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public readonly int CompareTo(FilePath other) => CompareTo(in other);

        /// <summary>
        /// Null sorts first; an object that is not a FilePath cannot be compared.
        /// </summary>
        public readonly int CompareTo(object? obj)
            => obj is FilePath other ? CompareTo(in other) : obj is null ? 1 : throw global::Error.ArgumentException_InvalidArgumentForComparison();

        /// <summary>
        /// Hashes the full path ignoring case, so the hash matches the full-path comparison used by
        /// Equals and CompareTo.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override readonly int GetHashCode()
            => path is null ? 0 : FullPath.GetHashCodeIgnoreCase();

        /// <summary>
        /// A default FilePath has a null FullPath, which becomes an empty string here.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [return: NotNull]
        public override readonly string ToString() => FullPath ?? string.Empty;
    }
}

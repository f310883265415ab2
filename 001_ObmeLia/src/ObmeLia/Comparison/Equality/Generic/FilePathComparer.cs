/*
 * Three singleton comparers that order, equate and hash file-system locations. The FilePath
 * comparer hands every call to the FilePath value's own CompareTo, Equals and GetHashCode. The
 * FileInfo and DirectoryInfo comparers handle null themselves, then reduce each object to
 * GetComparableFullPath(false) and compare those strings while ignoring letter case. Each
 * constructor is private, so code outside the class can only use the static Default instance.
 */
using ObmeLia.Extensions;
using ObmeLia.IlSupport;
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObmeLia.Comparison.Equality.Generic
{
    public class FilePathComparer : ComparerEqualityComparerBase<FilePath, FilePathComparer>
    {
        public static readonly FilePathComparer Default = new FilePathComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private FilePathComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int Compare(FilePath a, FilePath b)
        {
            // The ordering comes entirely from FilePath.CompareTo, so any null or case handling is
            // whatever FilePath defines.
            return a.CompareTo(b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(FilePath a, FilePath b)
        {
            return a.Equals(b);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(FilePath a)
        {
            return a.GetHashCode();
        }
    }

    /// <summary>
    /// Works on the path string of a FileInfo, not its identity, so two separate FileInfo objects
    /// for the same file compare as equal.
    /// </summary>
    internal class FileComparer : ComparerEqualityComparerBase<FileInfo, FileComparer>
    {
        public static readonly FileComparer Default = new FileComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private FileComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int Compare(FileInfo? a, FileInfo? b)
        {
            // Null sorts first: (null, null) gives 0, (null, x) gives -1 and (x, null) gives 1.
            // Otherwise the comparable full paths are compared ordinally without regard to case,
            // so two paths that differ only in letter case give 0.
            return Object.ReferenceEquals(a, null) ? (Object.ReferenceEquals(b, null) ? 0 : -1) : (Object.ReferenceEquals(b, null) ? 1 : StringX.CompareOrdinalIgnoreCase(a.GetComparableFullPath(false), b.GetComparableFullPath(false)));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(FileInfo? a, FileInfo? b)
        {
            // The same reference, including two nulls, is equal. Exactly one null is unequal.
            // Otherwise equality is decided on the comparable full paths, ignoring case.
            return Object.ReferenceEquals(a, b) || !Object.ReferenceEquals(a, null) && !Object.ReferenceEquals(b, null) && StringX.EqualsIgnoreCase(a.GetComparableFullPath(false), b.GetComparableFullPath(false));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(FileInfo? a)
        {
            // Null hashes to 0. The hash ignores case, as Equals does, so objects that Equals
            // treats as equal hash alike in dictionaries and sets.
            return Object.ReferenceEquals(a, null) ? 0 : StringX.GetHashCodeIgnoreCase(a.GetComparableFullPath(false));
        }
    }

    internal class DirectoryComparer : ComparerEqualityComparerBase<DirectoryInfo, DirectoryComparer>
    {
        public static readonly DirectoryComparer Default = new DirectoryComparer();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private DirectoryComparer()
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int Compare(DirectoryInfo? a, DirectoryInfo? b)
        {
            // Uses the same null-first ordering and case-insensitive path comparison as
            // FileComparer.Compare, applied to directories.
            return Object.ReferenceEquals(a, null) ? (Object.ReferenceEquals(b, null) ? 0 : -1) : (Object.ReferenceEquals(b, null) ? 1 : StringX.CompareOrdinalIgnoreCase(a.GetComparableFullPath(false), b.GetComparableFullPath(false)));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(DirectoryInfo? a, DirectoryInfo? b)
        {
            return Object.ReferenceEquals(a, b) || !Object.ReferenceEquals(a, null) && !Object.ReferenceEquals(b, null) && StringX.EqualsIgnoreCase(a.GetComparableFullPath(false), b.GetComparableFullPath(false));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode(DirectoryInfo? a)
        {
            // Null hashes to 0; the hash ignores case so that it agrees with Equals above.
            return Object.ReferenceEquals(a, null) ? 0 : StringX.GetHashCodeIgnoreCase(a.GetComparableFullPath(false));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

namespace ObmeLia.ILSupport
{
    /// <summary>
    /// Holds one named initial-data block as an ordered list of raw byte runs and references to
    /// other blocks. The flattened bytes are built lazily and cached.
    /// </summary>
    public sealed class RvaData
    {
        public ulong Size;
        public readonly string Name;

        byte[] _data;
        public bool IsError;
        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => _data = value;
            // Reading compiles on first access, so later appends to Elements are not reflected
            // once _data is set.
            get
            {
                CompileData();
                return _data;
            }
        }

        string fileName;
        public string FileName
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => fileName;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => fileName = value;
        }

        Position position;
        public ref Position Position
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => ref position;
        }

        /// <summary>
        /// Order matters: WriteData emits the items front to back, so the output is their
        /// concatenation.
        /// </summary>
        public readonly LinkedList<RvaDataItem> Elements = new LinkedList<RvaDataItem>();
        /// <summary>
        /// One-byte scratch buffer reused by the single-value Add overloads. It makes those
        /// overloads unsafe to call from several threads at once.
        /// </summary>
        readonly byte[] B = new byte[8];

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaData() { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaData(string name, string fileName, Position position) : this(name, fileName, in position) { }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RvaData(string name, string fileName, in Position position)
        {
            Name = name;
            this.fileName = fileName;
            this.position = position;
        }

        /// <summary>
        /// Appends go to the trailing Blob so consecutive byte writes share one stream. A new Blob
        /// is started after a reference item, keeping bytes placed after the reference.
        /// </summary>
        [SkipLocalsInit]
        Blob GetLastBlob()
        {
            var node = Elements.Last;

            if (node == null || !(node.Value is Blob blob))
            {
                var newBlob = new Blob();
                Elements.AddLast(newBlob);
                return newBlob;
            }
            return blob;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(RvaDataRefItem item)
        {
            Elements.AddLast(item);
            return null;
        }

        /// <summary>
        /// Returns an error message on failure, or null on success. Null or empty input is a no-op.
        /// </summary>
        [SkipLocalsInit]
        public string Add(byte[] b)
        {
            if (b != null)
            {
                var count = b.Length;
                if (count != 0)
                {
                    var size = Size;
                    Size = size + (ulong)count;
                    // Unsigned wraparound shows overflow: with Size = ulong.MaxValue - 1 and count
                    // 3, the sum wraps to 1, which is less than the old value. Size stays wrapped
                    // and nothing is written.
                    if (size > Size)
                        return Name != null ?
                            "Data size exceeded UInt64.MaxValue ("
                            + ulong.MaxValue
                            + "). Data: '"
                            + Name
                            + '\'' :
                            "Data size exceeded UInt64.MaxValue ("
                            + ulong.MaxValue
                            + ").";

                    GetLastBlob().Stream.Write(b, 0, count);
                }
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(bool value)
        {
            // Adding one overflows only when the result wraps to zero.
            if ((Size = Size + 1) == 0)
                return Name != null ?
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + "). Data: '"
                    + Name
                    + '\'' :
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + ").";

            ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = (byte)(value ? 1 : 0);
            GetLastBlob().Stream.Write(B, 0, 1);

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(byte value)
        {
            if ((Size = Size + 1) == 0)
                return Name != null ?
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + "). Data: '"
                    + Name
                    + '\'' :
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + ").";

            ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = value;
            GetLastBlob().Stream.Write(B, 0, 1);

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(sbyte value)
        {
            if ((Size = Size + 1) == 0)
                return Name != null ?
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + "). Data: '"
                    + Name
                    + '\'' :
                    "Data size exceeded UInt64.MaxValue ("
                    + ulong.MaxValue
                    + ").";

            ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = (byte)value;
            GetLastBlob().Stream.Write(B, 0, 1);

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(bool value, uint repeatCount)
        {
            if (repeatCount != 0)
            {
                // The left operand is read before the compound assignment, so this compares the
                // old Size with the new one. A wrapped sum is smaller than the old value.
                if (Size > (Size += repeatCount))
                    return Name != null ?
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + "). Data: '"
                        + Name
                        + '\'' :
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + ").";

                ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = (byte)(value ? 1 : 0);
                // The do-while writes exactly repeatCount bytes. It is entered only when
                // repeatCount is nonzero, so the decrement cannot wrap.
                do GetLastBlob().Stream.Write(B, 0, 1); while (--repeatCount != 0);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(byte value, uint repeatCount)
        {
            if (repeatCount != 0)
            {
                if (Size > (Size += repeatCount))
                    return Name != null ?
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + "). Data: '"
                        + Name
                        + '\'' :
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + ").";

                ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = value;
                do GetLastBlob().Stream.Write(B, 0, 1); while (--repeatCount != 0);
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string Add(sbyte value, uint repeatCount)
        {
            if (repeatCount != 0)
            {
                if (Size > (Size += repeatCount))
                    return Name != null ?
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + "). Data: '"
                        + Name
                        + '\'' :
                        "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + ").";

                ObmeLia.Memory.Unsafe.GetArrayDataReference(B) = (byte)value;
                do GetLastBlob().Stream.Write(B, 0, 1); while (--repeatCount != 0);
            }
            return null;
        }

        /// <summary>
        /// Appends this block's items to data by reference, not by copy. Later changes to shared
        /// Blobs show up in both blocks.
        /// </summary>
        [SkipLocalsInit]
        public string WriteTo(RvaData data)
        {
            if (data != null)
            {
                data.Size += Size;
                // data.Size is already updated when overflow is reported, and no items are copied
                // in that case.
                if (data.Size < Size)
                    return "Data size exceeded UInt64.MaxValue ("
                        + ulong.MaxValue
                        + ").";

                LinkedList<RvaDataItem> targetElements = data.Elements;
                for (
                    var node = Elements.First;
                    node != null;
                    node = node.Next
                )
                    targetElements.AddLast(node.Value);
            }
            return null;
        }

        /// <summary>
        /// Reports whether data is reachable from this block through reference items, with the
        /// block itself counting only through a reference.
        /// </summary>
        public bool Contains(RvaData data) => Contains(data, new HashSet<string>(Comparison.StringComparer2.Ordinal)) != 0;
        /// <summary>
        /// Result codes: 0 means not found, 1 means found, 2 means a name repeated on the path or
        /// an errored reference. Code 2 also marks this block as IsError.
        /// </summary>
        byte Contains(RvaData data, HashSet<string> set)
        {
            if (data != null)
            {
                // A name seen twice means the walk re-entered a block, which indicates a cycle.
                // Names leave the set on the way back out, so it holds only the current path;
                // two blocks sharing one name on that path also trigger this.
                if (!set.Add(Name))
                {
                    IsError = true;
                    return 2;
                }

                for (
                    var node = Elements.First;
                    node != null;
                    node = node.Next
                )
                {
                    if (node.Value is RvaDataRefItem refItem)
                    {
                        var refData = refItem.Data;
                        if (refData != null)
                        {
                            if (refData.IsError)
                            {
                                IsError = true;
                                return 2;
                            }

                            if (refData != data)
                            {
                                var res = refData.Contains(data, set);
                                if (res == 0)
                                    continue;

                                if (res != 1)
                                {
                                    IsError = true;
                                    return 2;
                                }
                            }

                            // Only the first non-null reference decides the result, unless it
                            // returned 0. A direct hit on data also returns 1 here.
                            return 1;
                        }
                    }
                }
                set.Remove(Name);
            }
            return 0;
        }


        public void CompileData()
        {
            // Lock-free fast path. The lock in RecompileData re-checks, so concurrent callers
            // build the array once.
            if (Internal2.InterlockedRead(in _data) == null)
                RecompileData();
        }

        [SkipLocalsInit]
        void RecompileData()
        {
            lock (this)
            {
                if (_data != null)
                    return;

                using var stream = new MemoryStream();

                try { WriteData(stream); }
                finally { stream.Flush(); }

                // _data is assigned only after the stream is fully written, so the fast path never
                // sees a partial array.
                _data = stream.ToArray();
            }
        }

        [SkipLocalsInit]
        void WriteData(MemoryStream stream)
        {
            if (stream != null)
                for (
                    var node = Elements.First;
                    node != null;
                    node = node.Next
                )
                {
                    switch (node.Value)
                    {
                        case Blob item:
                            // WriteTo copies the whole buffer regardless of the stream position.
                            item.Stream?.WriteTo(stream);
                            break;

                        case RvaDataRefItem refItem:
                            // A referenced block that is already compiled reuses its cache.
                            // Otherwise it is written inline without caching, so a reference cycle
                            // here would recurse without end; run the error checks first.
                            if (refItem.Data is RvaData refData)
                                if (refData._data != null)
                                    stream.Write(refData._data, 0, refData._data.Length);
                                else refData.WriteData(stream);
                            break;
                    }
                }
        }

        [SkipLocalsInit]
        public bool IsErrorOrContainsError()
        {
            if (!IsError)
            {
                for (
                    var node = Elements.First;
                    node != null;
                    node = node.Next
                )
                {
                    if (!(node.Value is RvaDataRefItem refItem))
                        continue;

                    // The walk has no visited set, so it relies on Contains having flagged cycles.
                    // An error found below is also recorded on this block.
                    if (refItem.Data != null && refItem.Data.IsErrorOrContainsError())
                    {
                        IsError = true;
                        return true;
                    }
                }

                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CompileIfNoError(in RvaData src)
        {
            if (src != null && !src.IsErrorOrContainsError())
                src.CompileData();
        }

        [SkipLocalsInit]
        public bool Equals(RvaData comparand)
        {
            // The cheap Size and IsError checks run first, because reading Data forces compilation
            // of both blocks.
            if (comparand == null
                || Size != comparand.Size
                || IsError != comparand.IsError)
                return false;

            return Extensions.X.BlobEquals(Data, comparand.Data);
        }

        [SkipLocalsInit]
        public override bool Equals(object o) => o is RvaData data && Equals(data);
    }
}

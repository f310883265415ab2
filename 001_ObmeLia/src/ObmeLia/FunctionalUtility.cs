/*
 * Builds lists of bytes and of any T that hold a single item inline and move to an array only once
 * a second item arrives, growing by doubling from a default capacity of 4. ListBuilder<T> keeps
 * count, a logical capacity cap, a rented pool array arr and the inline elem. Nearly every member
 * first branches on whether count is below 2, where elem or nothing holds the data, or at least 2,
 * where arr holds it. ListBuilder<T> gives each array it drops back to the pool cleared: when
 * growing, when shrinking to one item, on Clear and on Dispose. Because the builders are mutable
 * structs, a copy shares the same array, so only one copy should be changed or disposed.
 * PinnedSzArray reads an array's first element through a reinterpreted reference, and
 * ConcurrentSetBase gives derived sets a shared reader-writer lock.
 */
using ObmeLia;
using ObmeLia.IL.Multith;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
namespace ObmeLia
{
// Inside the namespace, so ArrayPool binds ObmeLia.Buffers ahead of the global System.Buffers.
using ObmeLia.Buffers;
[StructLayout(LayoutKind.Sequential,Pack=1)]
internal partial struct ByteArrayBuilder : IDisposable
{
    /// <summary>
    /// count is the number of bytes added. While it is 0 or 1 the byte lives in elem and arr is not
    /// read; from 2 on, arr holds them all. capacity is the logical size that the next growth
    /// doubles.
    /// </summary>
    private int count;
    private int capacity;
    private byte elem;
    private byte[] arr;
    /// <summary>
    /// Adopts the given array as storage with count and capacity equal to its length, so the
    /// builder starts full and the next Add doubles. elem gets the first byte through
    /// PinnedSzArray's overlay, so the indexer can answer for a one-byte array; an empty array
    /// leaves elem at its default.
    /// </summary>
    public ByteArrayBuilder(byte[] array)
    {
        var l = array.Length;
        capacity = l;
        count = l;
        arr = array;
        elem = l == 0 ? default : PinnedSzArray.Pin(array).Data;
    }
    public int Count
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>count;
    }
    public byte this[int index]
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>count>>>1==0?elem:arr[index];
    }
    /// <summary>
    /// The ref alias lets the finally block null the field itself, so arr is dropped even if
    /// returning it to the pool throws. count and elem are left unchanged.
    /// </summary>
    public void Dispose()
    {
        ref var a=ref arr;
        var r=a;
        if(r!=null)
        {
            try{ArrayPool<byte>.SharedReturn(r,true);}
            finally{a=null;}
        }
    }
    /// <summary>
    /// Example: adding five bytes to an empty builder puts the first in elem. The second rents an
    /// array of 4 (or of capacity, if that is already 2 or more), copies elem to slot 0 and stores
    /// at slot 1. The third and fourth fill slots 2 and 3, and the fifth finds count equal to
    /// capacity 4, doubles it to 8 and resizes.
    /// </summary>
    public void Add(byte value)
    {
        var c=count;
        if(c==0)
            elem=value;
        else
        {
            ref var n=ref capacity;
            var cap=n;
            ref var a=ref arr;
            switch(c)
            {
                case 1:
                    if(cap>>>1==0) {cap=4;n=4;}
                    (a=ArrayPool<byte>.SharedRent(cap))[0]=elem;
                    break;
                case var _ when c==cap:
                    // A capacity of 2^30 or more would overflow int when doubled, so growth stops
                    // there with OutOfMemoryException.
                    if(cap>>>30!=0) Throw.New<OutOfMemoryException>();
                    n=cap=cap<<1;
                    Resize(ref a,cap);
                    break;
            }
            a[c]=value;
        }
        count=c+1;
    }
    /// <summary>
    /// A non-null array is kept, zeroed, and capacity is set to its full length instead of
    /// releasing it.
    /// </summary>
    public void Clear()
    {
        elem=default; count=default;
        var a=arr;ref var n=ref capacity;
        if(a==null) n=default;
        else{var l=a.Length;Array.Clear(a,default,l);n=l;}
    }
    /// <summary>
    /// Shrinks arr to exactly count bytes. With fewer than two bytes the data sits in elem, so
    /// nothing is done.
    /// </summary>
    public void TrimExcess()
    {
        var c=count;
        if(c>>>1==0) return;
        Resize(ref arr,c);
        capacity=c;
    }
    /// <summary>
    /// The shared pool keeps no arrays, so moving the items to a pooled array of the new size is a
    /// plain resize.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void Resize(ref byte[] array, int newSize)=>Array.Resize(ref array,newSize);
}
/// <summary>
/// Provides a list implementation which relies on shared ArrayPools.<para/>
/// The default pool implementation <see cref="DefaultArrayPool{T}"/> of <see cref="ArrayPool{T}.Shared"/> is used; it keeps no arrays for reuse.<para/>
/// Sophisticated logic prevents allocation of an array on shared heap as long as possible, reducing the number of small object allocations. This is important when using small lists are used at excessive rate with a quick access suffiency.
/// </summary>
[StructLayout(LayoutKind.Sequential,Pack=8)]
public partial struct ListBuilder<T>
    :IDisposable,
    IList<T>,
    IReadOnlyList<T>,
    IEnumerable<T>,
    IList
{
    /// <summary>
    /// Enumerates count, arr and elem as copied at construction, so items added later are not
    /// counted. i is the position, starting at -1, and b marks that the end was reached. Example
    /// with c=2: MoveNext sets i to 0 and then 1, returning true; then i reaches 2, b is set and
    /// false is returned, and later calls return false without moving i.
    /// </summary>
    [StructLayout(LayoutKind.Sequential,Pack=1)]
    public struct Enumerator : IEnumerator<T>
    {
        private int i;
        private bool b;
        private readonly int c;
        private readonly T[] a;
        private readonly T e;
        public bool MoveNext() {if(!b) {if(++i!=c) return true; b=true;} return false;}
        /// <summary>
        /// (-(b?1:0)|i)==-1 holds when b is set or when i is still -1, that is before the first
        /// MoveNext or after the end. The byte passed to the error is 1 unless i is -1. With c==1
        /// the item comes from e, otherwise from a[i].
        /// </summary>
        public T Current=>!((-(b?1:0)|i)==-1) ? c==1 ? e : a[i] : throw Error.InvalidOperationException_Enumeration((byte)((i!=-1)?1:0));
        /// <summary>
        /// Takes the source by in reference, so the struct is not copied. An empty source gets
        /// Array.Empty so a is never null, a one-item source gets elem, and a larger one shares
        /// src.arr.
        /// </summary>
        public Enumerator([In]in ListBuilder<T> src)
        {
            b=default; i=-1;
            T[] arr=default;T elem=default;
            var c=src.count;
            if(c>>>1==0)
            {
                if(c!=0) elem=src.elem;
                else arr=Array.Empty<T>();
            }
            else arr=src.arr;
            this.c=c;this.a=arr;this.e=elem;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Dispose(){ b=true; i=c;}
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Reset()=>(i,b)=(-1,default);
        //--
        object IEnumerator.Current=>Current;
    }
    /// <summary>The <see cref="count"/> is responsible for slicing this array.</summary>
    public int count;
    /// <summary>
    /// Excepting when <see cref="arr"/> is <see langword="null"/> effective capacity (the length of the vacant subarray)
    /// </summary>
    private int cap;
    /// <summary>
    /// Every method here keeps arr null while count is 0 or 1 and sets it to a pool array from 2
    /// items on. The indexer and FirstElem rely on this when they test arr for null.
    /// </summary>
    public T[] arr;
    /// <summary>
    /// Holds the only item when count is 1. With two or more items it is not read, though it keeps
    /// its old value.
    /// </summary>
    public T elem;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    internal ListBuilder(int l)=>(count,arr,elem,cap)=(default,default,default,l);
    /// <summary>Starts with <paramref name="item"/> as the only item, held in elem.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ListBuilder(T item)=>(count,arr,elem,cap)=(1,default,item,default);
    /// <summary>Copies the first <paramref name="count"/> items; callers pass a count of 2 or more.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void CopyCountGT1(T[] src, T[] dst, int count)=>Array.Copy(src,dst,count);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Dispose(){var arr=this.arr; try{this=default;}finally{if(arr!=null) ArrayPool<T>.SharedReturn(arr,true);}}
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public Enumerator GetEnumerator()=>new Enumerator(this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    IEnumerator<T> IEnumerable<T>.GetEnumerator()=>new Enumerator(this);
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    IEnumerator IEnumerable.GetEnumerator()=>new Enumerator(this);
    public T this[int index]
    {
        get{
            // The unsigned comparison rejects negative indexes and indexes at or past count in one
            // test.
            if((uint)count<=(uint)index) Throw.ArgumentOutOfRangeException_Index(ThrowArg.index);
            var a=arr;
            return a!=null?a[index]:elem;
        }
        set{
            if((uint)count<=(uint)index) Throw.ArgumentOutOfRangeException_Index(ThrowArg.index);
            var a=arr;
            if(a!=null) a[index]=value;
            else elem=value;
        }
    }
    public T FirstElem
    {
        get{
            if(count==default) Throw.New<IndexOutOfRangeException>();
            var a=arr;
            return a!=null?a[0] : elem;
        }
    }
    public T LastElem
    {
        get{
            var l=count;
            if(l==default) Throw.New<IndexOutOfRangeException>();
            var a=arr;
            return a!=null?a[l-1] : elem;
        }
    }
    public int Capacity
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>cap;
        // Zero is ignored. Without an array, only cap is recorded for the first rent. With two or
        // more items, an array of the new size is rented, count items are copied and the old array
        // returns cleared. Example: count 3, cap 4, value 10 rents 10 slots and copies 3 items.
        set
        {
            if(value==default) return;
            var l=count;
            if(value<l)
                throw new ArgumentOutOfRangeException(nameof(value), "Must be greater than or equal to the count.");
            if(cap!=value)
            {
                cap=value;
                var a=arr;
                if(a!=null)
                {
                    var pool=ArrayPool<T>.Shared;
                    if(l>>>1==0){this.elem=a[0]; arr=null;}
                    else CopyCountGT1(a, arr=pool.Rent(value),l);
                    pool.Return(a,true);
                }
            }
        }
    }
    public int Count
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>count;
    }
    /// <summary>
    /// Follows ByteArrayBuilder.Add, but a full array is replaced by renting double the size,
    /// copying the items and returning the old one cleared. Example: count 4 and cap 4 rent 8, copy
    /// 4 items, store the new one at slot 4 and set count to 5.
    /// </summary>
    public void Add(T item)
    {
        var l=count;
        if(l==0) elem=item;
        else{
            ref var c=ref this.cap;
            var cap=c;ref var a=ref arr;
            switch(l)
            {
                case 1:
                    if(cap>>>1==0){ cap=4; c=cap; }
                    var arrNw=ArrayPool<T>.SharedRent(cap);
                    arrNw[0]=elem;
                    a=arrNw;
                    break;
                case var _ when l==cap:
                    if(cap>>>30!=0) Throw.New<OutOfMemoryException>();
                    var arrOld=a;
                    var pool=ArrayPool<T>.Shared;
                    cap<<=1;
                    a=pool.Rent(cap);
                    CopyCountGT1(arrOld,a,l); c=cap;
                    pool.Return(arrOld,true);
                    break;
            }
            a[l]=item;
        }
        count=l+1;
    }
    /// <summary>
    /// Inserts <paramref name="item"/> at <paramref name="index"/>.
    /// </summary>
    /// <param name="index">bounds ensured</param>
    public void Insert(int index, T item)
    {
        ref var c=ref count;
        var l=c;
        // index may equal count, which appends.
        if((uint)index>(uint)l) Throw.ArgumentOutOfRangeException_ListInsert(ThrowArg.index);
        if(l==0) elem=item;
        else{
            ref var cp=ref this.cap;
            T[] a;
            var cap=cp;
            ref var array=ref arr;
            switch(l)
            {
                case 1:
                    if(cap>>>1==0){ cap=4; cp=4; }
                    (array)=a=ArrayPool<T>.SharedRent(cap);
                    a[0]=elem;
                    break;
                case var _ when l==cap:
                    if(cap>>>30!=0) Throw.New<OutOfMemoryException>();
                    var arrOld=array;
                    var pool=ArrayPool<T>.Shared;
                    a=pool.Rent(cap<<=1);
                    CopyCountGT1(arrOld,a,l);
                    array=a;
                    cp=cap;
                    pool.Return(arrOld,true);
                    break;
                default:
                    a=array;
                    break;
            }
            // Array.Copy handles the overlapping ranges, moving items from index up by one.
            // Example: [a,b,c] with x inserted at 1 copies b and c to slots 2 and 3, giving
            // [a,b,b,c], then slot 1 becomes x. With one item and index 0, elem goes to slot 0 and
            // is then moved to slot 1.
            if(l!=index) Array.Copy(a,index,a,unchecked(index+1),unchecked(l-index));// copy the rest
            a[index]=item;
        }
        c=l+1;
    }
    /// <summary>
    /// Force a new array, if applicable, allocated from the <see cref="ArrayPool{T}.Shared"/> providing an indefinitely vacant subarray.
    /// </summary>
    public void EnsureCapacity(int minCapacity)
    {
        var arr=this.arr;
        ref var capacity=ref cap;
        // Only grows. Without an array the new cap is just remembered for the first rent. With
        // one, the items move to a rented array of minCapacity and the old one returns cleared.
        if(capacity<minCapacity)
        {
            capacity=minCapacity;
            if(arr!=null)
            {
                var p=ArrayPool<T>.Shared;
                var res=p.Rent(minCapacity);
                CopyCountGT1(arr,res,count);
                this.arr=res;
                p.Return(arr,true);
            }
        }
    }

    public void Clear()
    {
        count=default;elem=default;
        // Without an array, cap resets so the next rent falls back to 4. With one, the array goes
        // back to the pool, since fewer than two items live in elem, and its capacity is kept for
        // the next rent.
        if(arr==null) cap=default;
        else{ArrayPool<T>.SharedReturn(arr,true); arr=null;}
    }
    public void RemoveAt(int index)
    {
        ref var count=ref this.count;
        var l=count;
        if((uint)l<=(uint)index) Throw.ArgumentOutOfRangeException_Index(ThrowArg.index);
        l=--this.count;
        var arr=this.arr;
        // Falling to one item moves the survivor into elem and returns the array: removing index 0
        // keeps arr[1], and removing index 1 keeps arr[0]. Falling to zero only happens from one
        // item, where there is no array, so only elem is cleared.
        if(l>>>1==0)
        {
            ref var e=ref elem;
            if(l==default){ e=default; return;} 
            else e=arr[index==0?1:0];
            this.arr=null;
            ArrayPool<T>.SharedReturn(arr,true);
            return;
        }
        // Moves the tail down by one and clears the freed last slot so it holds no reference.
        // Example: count 4, index 1 copies slots 2 and 3 into 1 and 2, then clears slot 3.
        if(index!=l) Array.Copy(arr,unchecked(index+1),arr,index,unchecked(l-index));
        arr[l]=default;
    }
    public void AddTo(ICollection<T> dst)
    {
        var c=this.count;
        if(c>>>1==0)
        {
            if(c!=0) dst.Add(this.elem);
        }
        else
        {
            var a=this.arr;
            // The do-while runs at least once, which holds because this branch has two or more
            // items.
            int index=default;
            do
                dst.Add(a[index]);
            while ((index=unchecked(index+1))!=c);
        }
    }
    /// <summary>
    /// Returns a new, unpooled array the caller may keep; zero items give the shared empty array.
    /// </summary>
    public T[] ToArray()
    {
        var l=count;
        switch(l)
        { 
            case default(int):
                return Array.Empty<T>();
            case 1:
                return new T[1]{elem};
            default:
                var res=new T[l];
                CopyCountGT1(arr,res,l);
                return res;
        }
    }
    public T[] GetArray()
    {
        var c=count;
        if(c>>>1==0)
        {
            if(c==0) return Array.Empty<T>();
            return new T[1]{elem};
        }
        var arr=this.arr;
        ref var capacity=ref cap;
        // With two or more items the builder's own pool array is returned, not a copy. If cap
        // differs from count, it is first replaced by a rent of count. The caller shares it with
        // the builder, so later changes, Clear or Dispose reach it.
        if(capacity!=c)
        {
            capacity=c;
            var arr0=arr;
            var pool=ArrayPool<T>.Shared;
            arr=pool.Rent(c);
            CopyCountGT1(arr0,arr,c);
            this.arr=arr;
            pool.Return(arr0,true);
        }
        return arr;
    }
    public void TrimExcess()
    {
        var c=this.count;
        if(c>>>1!=0)
        {
            ref var cp=ref cap;
            // Same replacement as in GetArray, without returning the array. Below two items there
            // is no array to trim.
            if(cp!=c)
            {
                cp=c;
                ref var array=ref arr;
                var oldArr=array;
                var p=ArrayPool<T>.Shared;
                CopyCountGT1(oldArr, array=p.Rent(c),c);
                p.Return(oldArr,true);
            }
        }
    }
    public int IndexOf(T item)
    {
        var c=this.count;
        if(c>>>1==0)
        {
            if(c==0) return -1;
            else return EqualityComparer<T>.Default.Equals(elem, item)?0:-1;
        }
        else 
            return Array.IndexOf(arr, item, default, c);
    }
    public bool Contains(T item)
    {
        int i=default;
        var c=count;
        if(c>>>1==0) return c!=0 && EqualityComparer<T>.Default.Equals(elem, item);
        var arr=this.arr;
        // A null item is matched with an is-null test, so the comparer only ever sees a non-null
        // item.
        if(item is null)
        {
            do
            {
                if (arr[i] is null) 
                    return true;
            }while((i=unchecked(i+1))!=c);
        }
        else
        {
            var p=EqualityComparer<T>.Default;
            do
            {
                if (p.Equals(arr[i], item)) 
                    return true;
            }while((i=unchecked(i+1))!=c);
        }
        return false;
    }
    public bool Remove(T item)
    {
        var i=IndexOf(item);
        if(i==-1) return false;
        else RemoveAt(i); return true;
    }
    public int IndexOf(T item, IEqualityComparer<T> comparer)
    {
        var c=this.count;
        if(c>>>1==0) return c!=0 && comparer.Equals(elem, item)?0:-1;
        var arr=this.arr;
        for(int i=0;i!=c;i++)
            if(comparer.Equals(arr[i], item)) return i;
        return -1;
    }
    public bool Remove(T item, IEqualityComparer<T> comparer)
    {
        var i=IndexOf(item, comparer);
        if(i==-1) return false;
        else RemoveAt(i); return true;
    }
    /// <summary>Adds <paramref name="item"/> unless an equal item is already present; returns whether it was added.</summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool AddIfNotPresent(T item)=>AddIfNotPresent(item, EqualityComparer<T>.Default);
    public bool AddIfNotPresent(T item, IEqualityComparer<T> comparer)
    {
        // Scans linearly, so adding n distinct items this way costs on the order of n²
        // comparisons.
        if(IndexOf(item, comparer)!=-1) return false;
        Add(item); return true;
    }
    /// <summary>Copies the items into a new list, which the caller owns.</summary>
    public IList<T> ToIList()
    {
        var list=new List<T>(count);
        AddTo(list);
        return list;
    }
    /// <summary>
    /// Makes no checks of its own: a null target or too short a range fails in the indexer or in
    /// Array.Copy.
    /// </summary>
    public void CopyTo(T[] array, int index) 
    {
        var c=count;
        if(c>>>1==0)
        {
            if(c!=0) array[index]=elem;
        }
        else
            Array.Copy(arr, default, array, index, c);
    }
    bool ICollection<T>.IsReadOnly
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>false;
    }
    /// <summary>
    /// For value types Array.Copy boxes each item into the object array.
    /// </summary>
    public void CopyTo(object[] objArray, int index)
    {
        var l=count;
        if(l>>>1==0)
        {
            if(l!=0) objArray[index]=elem;
        }
        else
            Array.Copy(arr, default, objArray, index, l);
    }
    bool ICollection.IsSynchronized
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>false;
    }
    object ICollection.SyncRoot=>throw new NotSupportedException();
    bool IList.IsFixedSize
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>false;
    }

    bool IList.IsReadOnly
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get=>false;
    }

    void ICollection.CopyTo(Array array, int arrayIndex)
    {
        if(array==null) Throw.ArgumentNullException(nameof(array));
        if(array.Rank!=1)
            throw new ArgumentException("Only single dimensional arrays are supported for the requested action.", nameof(array));
        var count=this.count;var length=array.Length;
        // The unsigned casts fold a negative arrayIndex into the first test. Example: length 5,
        // arrayIndex 3, count 3 leaves 2 slots, fewer than 3, so it throws. A negative arrayIndex
        // gets the out-of-range error first.
        if((uint)length<=(uint)arrayIndex || (uint)unchecked(length-arrayIndex)<(uint)count)
        {
            if(arrayIndex<0) Throw.ArgumentOutOfRangeException_NeedNonNegNum(nameof(arrayIndex));
            throw new ArgumentException("Offset and length were out of bounds for the array or count is greater than the number of elements from index to the end of the source collection.");
        }
        try
        {
            if(count>>>1==0)
            {
                if(count!=0) array.SetValue(elem, arrayIndex);
            }
            else
                Array.Copy(arr, default, array, arrayIndex, count);
        }
        catch(Exception e) when(e is ArrayTypeMismatchException || e is InvalidCastException)
        {
            // Element-type mismatches from SetValue or Array.Copy are rethrown as
            // ArgumentException.
            throw new ArgumentException("Target a type is not compatible with the type of items in the collection.");
        }
    }
    /// <summary>
    /// Null is refused only when T cannot hold it. Any other wrong type fails the cast and is
    /// reported as ArgumentException. The result is the new item's index.
    /// </summary>
    int IList.Add(object value)
    {
        IfNullAndNullsAreIllegalThenThrow(value);
        try
        {
            Add((T)value);
        }
        catch (InvalidCastException)
        {
            throw ErrorArgumentException_WrongValueType(value);
        }
        return count - 1;
    }

    /// <summary>
    /// A value that is not a T, or null when T cannot be null, is simply not found. IndexOf returns
    /// -1 and Remove does nothing for it.
    /// </summary>
    bool IList.Contains(object value) 
        => IsCompatibleObject(value) && Contains((T)value);

    int IList.IndexOf(object value)
    {
        if (!IsCompatibleObject(value))
            return -1;
        return IndexOf((T)value);
    }

    void IList.Insert(int index, object value)
    {
        IfNullAndNullsAreIllegalThenThrow(value);
        try
        {
            Insert(index, (T)value);
        }
        catch (InvalidCastException)
        {
            throw ErrorArgumentException_WrongValueType(value);
        }
    }

    void IList.Remove(object value)
    {
        if (!IsCompatibleObject(value)) return;
        else Remove((T)value);
    }

    object IList.this[int index]
    {
        get { return this[index]; }
        set
        {
            IfNullAndNullsAreIllegalThenThrow(value);
            try
            {
                this[index] = (T)value;
            }
            catch (InvalidCastException)
            {
                throw ErrorArgumentException_WrongValueType(value);
            }
        }
    }
    //---
    private static void IfNullAndNullsAreIllegalThenThrow(object value)
    {
        // default(T) is non-null only for non-nullable value types, so reference types and
        // Nullable<T> accept null.
        if (value == null && default(T) != null)
            Throw.ArgumentNullException_value();
    }
    private static ArgumentException ErrorArgumentException_WrongValueType(object value)
        => new ArgumentException(string.Format(("The value \"{0}\" is not of type \"{1}\" and cannot be used in this generic collection."), value, typeof(T)), "value");
    /// <summary>
    /// Holds TypeOf&lt;T&gt;.Value.IsPrimitive in a static field of a nested class, so it is
    /// computed once per T.
    /// </summary>
    private static class TIsPrimitive
    {
        public static readonly bool Value=TypeOf<T>.Value.IsPrimitive;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static bool IsCompatibleObject(object o)=>o is T || (o == null && default(T) == null);
}
}
namespace ObmeLia.IL.Multith
{
/// <summary>
/// Pin neither copies nor pins anything. Reinterpret stores the array in an object field and reads
/// the same reference back through the overlapping PinnedSzArray field, with no type check like a
/// cast would make. The pointer-sized Length then lies over the array's length slot, and Data is
/// read as its first element.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
[SecurityCritical]
internal sealed class PinnedSzArray
{
    [StructLayout(LayoutKind.Explicit)]
    private struct Reinterpret
    {
        [FieldOffset(0)] internal object Source;
        [FieldOffset(0)] internal PinnedSzArray Target;
    }
    [SecurityCritical]
    internal unsafe void* Length;
    internal byte Data;
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private PinnedSzArray(){}
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    [SecuritySafeCritical]
    internal static PinnedSzArray Pin<T>(T[] array)=>new Reinterpret{Source=array}.Target;
}
internal static partial class Ordinal
{
    /// <summary>
    /// The limit is the highest UTF-16 code unit in invariant globalization mode and the last ASCII
    /// character otherwise.
    /// </summary>
    private static readonly char maxInvariantChar= ObmeLia.Globalization.GlobalizationModeSettings.Invariant?'\uFFFF':'\x7F';
}

/// <summary>
/// Derived sets supply the set, the count and the enumerator. Non-generic enumeration is forwarded
/// to GetEnumeratorImpl.
/// </summary>
internal abstract class ConcurrentSetBase : System.Collections.IEnumerable
{
    protected ConcurrentSetBase(){}
    protected internal abstract System.Collections.IEnumerable GetSet();
    public abstract int Count{get;}
    /// <summary>
    /// One lock per instance, visible to derived classes and the assembly, so they can guard access
    /// to the set.
    /// </summary>
    protected internal readonly System.Threading.ReaderWriterLockSlim l=new System.Threading.ReaderWriterLockSlim();
    protected abstract System.Collections.IEnumerator GetEnumeratorImpl();
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        =>GetEnumeratorImpl();
}
}

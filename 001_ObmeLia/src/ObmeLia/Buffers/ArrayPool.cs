using System;
using System.Runtime.CompilerServices;

namespace ObmeLia.Buffers
{
    /// <summary>Provides the core implementation of the <see cref="ArrayPool{T}"/> abstract class.</summary>
    /// <typeparam name="T">The type of the objects that are in the arrays held in the pool.</typeparam>
    public sealed class DefaultArrayPool<T> : ArrayPool<T>
    {
        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override T[] Rent(int minimumLength) =>
            minimumLength == 0
                ? Array.Empty<T>()
                : new T[minimumLength];

        /// <inheritdoc/>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override void Return(T[] array, bool clearArray = false)
        {
            // Arrays are never kept for reuse, so returning only clears when asked and the array
            // is dropped afterwards.
            if (clearArray)
                ArrayX.Clear(array);
        }
    }

    /// <summary>Provides a resource pool that enables renting and returning arrays.</summary>
    /// <typeparam name="T">The type of the objects that are in the arrays held in the pool.</typeparam>
    public abstract class ArrayPool<T>
    {
        /// <summary>Retrieves a shared <see cref="ArrayPool{T}"/> instance.</summary>
        public static ArrayPool<T> Shared
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => S;
        }

        /// <summary>
        /// One instance per element type, shared by every caller of Shared.
        /// </summary>
        static readonly DefaultArrayPool<T> S = new DefaultArrayPool<T>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected ArrayPool() { }

        /// <summary>Rents a buffer of at least <paramref name="minimumLength"/> from <see cref="Shared"/>.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T[] SharedRent(int minimumLength) => S.Rent(minimumLength);

        /// <summary>Returns a buffer rented with <see cref="SharedRent"/> to <see cref="Shared"/>.</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SharedReturn(T[] array, bool clearArray = false) => S.Return(array, clearArray);

        /// <summary>Retrieves a buffer that is at least the requested length.</summary>
        /// <param name="minimumLength">The minimum length of the array.</param>
        /// <returns>An <see cref="T[]"/> buffer that is at least <paramref name="minimumLength"/> in length.</returns>
        /// <remarks>
        /// This buffer is loaned to the caller and should be returned to the same <see cref="ArrayPool{T}"/> via
        /// <see cref="Return"/> so that it may be reused in subsequent usage of <see cref="Rent"/>.  Failure to return
        /// a rented buffer is not a fatal error, but failing to do so may lead to extra garbage collections
        /// and may impact performance.  It is incorrect to return buffers to an <see cref="ArrayPool{T}"/>
        /// that was not used to rent them.
        /// </remarks>
        public abstract T[] Rent(int minimumLength);

        /// <summary>
        /// Returns to the pool an array that was previously obtained via <see cref="Rent"/> on the same 
        /// <see cref="ArrayPool{T}"/> instance.
        /// </summary>
        /// <param name="array">
        /// The buffer previously obtained from <see cref="Rent"/> to return to the pool.
        /// </param>
        /// <param name="clearArray">
        /// If <see langword="true"/> and if the pool will store the buffer to enable subsequent reuse, <see cref="Return"/> will clear
        /// <paramref name="array"/> of its contents so that a subsequent consumer via <see cref="Rent"/> will not see the previous consumer's content.
        /// If <see langword="false"/> or if the pool will release the buffer, the array's contents are left unchanged.
        /// </param>
        /// <remarks>
        /// Once a buffer has been returned to the pool, the caller should not continue to use the same buffer.
        /// The buffer may have been returned with the intent that it'll later be consumed via <see cref="Rent"/>.
        /// It is incorrect to return a buffer to an <see cref="ArrayPool{T}"/> that wasn't used to rent it.
        /// </remarks>
        public abstract void Return(T[] array, bool clearArray = false);
    }
}

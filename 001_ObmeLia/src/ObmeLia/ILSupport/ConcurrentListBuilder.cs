/*
 * Wraps a ListBuilder in a ReaderWriterLockSlim so that appends and final disposal happen under
 * its write lock. Items go in through the Add extension, and the finalizer calls the static
 * Dispose2, which disposes the builder and then the lock.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Threading;
using static System.Runtime.CompilerServices.MethodImplOptions;


namespace ObmeLia.ILSupport
{
	/// <summary>Provides safe and threadsafe disposal of ConcurrentListBuilder.</summary>
	static class ConcurrentListBuilderX
	{
		public static void Add<T>(this ConcurrentListBuilder<T> b, T item)
		{
			var l = b.l;
			// The write lock excludes every other holder, so concurrent Add calls append one at a
			// time.
			l.EnterWriteLock();
			try
			{
				b.b.Add(item);
			}
			finally
			{
				l.ExitWriteLock();
			}
		}

		internal static void Dispose2<T>(ConcurrentListBuilder<T> b)
		{
			var l = b.l;
			try
			{
				l.EnterWriteLock();
				try
				{
					b.b.Dispose();
				}
				finally
				{
					l.ExitWriteLock();
				}
			}
			finally
			{
				// The outer finally disposes the lock even if disposing the builder throws.
				l.Dispose();
			}
		}
	}

	/// <summary>
	/// A thread safe list builder.
	/// </summary>
	/// <typeparam name="T">The type of item.</typeparam>
	[StructLayout(LayoutKind.Auto)]
	sealed class ConcurrentListBuilder<T> : CriticalFinalizerObject
	{
		public ListBuilder<T> b;

		[MethodImpl(AggressiveInlining)]
		~ConcurrentListBuilder() { ConcurrentListBuilderX.Dispose2(this); }
#pragma warning disable CA2124
		public readonly ReaderWriterLockSlim l = new ReaderWriterLockSlim();

		void Dispose2()
		{
			var l = this.l;

			try
			{
				l.EnterWriteLock();
				try { b.Dispose(); }
				finally
				{
					l.ExitWriteLock();
				}
			}
			finally 
			{ 
				l.Dispose();
			}

		}
#pragma warning restore CA2124
	}
}

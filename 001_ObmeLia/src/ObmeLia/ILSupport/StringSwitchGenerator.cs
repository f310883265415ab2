/*
 * Builds, for a group of strings, a set of StringCase entries that pair each string with a hash
 * from StringHash.ComputeHash, for use as the cases of a string switch. Every public overload
 * checks its input for null, masks the flags to StringHashFlags.All and passes them to one of the
 * private helpers, which return either a HashSet or a SortedSet of cases. Each helper first finds
 * the longest string, then tries the argument 0, 1, 2 and so on until one pass gives every value a
 * hash that is shared by no more than maxDuplicateHashCount values and is accepted by the case
 * set. The argument that worked comes back through maxLength. When even the longest length fails,
 * the helper returns null. DuplHashCodeCounter is a small chained hash table that is rebuilt on
 * each pass to count how many values share each hash.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ObmeLia.Collections.Hashing;
using ObmeLia.Comparison;

#pragma warning disable 436

namespace ObmeLia.ILSupport
{
	/// <summary>
	/// Provides a helper to generate string switch cases.
	/// </summary>
	[CLSCompliant(false)]
	public static partial class StringSwitchGenerator
	{
		//set

		public static HashSet<StringCase> GetCases(out uint maxLength, HashSet<string> values)
		{
			// A null input goes to the Throw helper before anything is enumerated. No overload
			// here returns an empty result for null.
			if (values == null)
				Throw.ArgumentNullException_value();

			// The defaults are StringHashFlags.Sequential and a limit of one value per hash code,
			// which means every value needs its own hash.
			return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, HashSet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// Masking with StringHashFlags.All removes bits outside that mask before they reach
			// ComputeHash or the choice of case comparer.
			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, HashSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// maxDuplicateHashCount caps how many values may share one hash. Counts start at 1, so
			// a limit of 0 rejects the first value of every pass, and any non-empty input then
			// ends in null.
			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, HashSet<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// This runs the same search as GetCases, but the result is a SortedSet ordered by the
			// StringCaseComparer that the IgnoreCase flag selects.
			return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, HashSet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, HashSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, HashSet<string> values, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// sort only decides which helper runs, so the ISet that comes back is either a HashSet
			// or a SortedSet of cases.
			if (!sort)
				return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, HashSet<string> values, StringHashFlags flags, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, HashSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		//sorted set

		public static HashSet<StringCase> GetCases(out uint maxLength, SortedSet<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// Because the static type is SortedSet, this call binds to the helper overload for
			// SortedSet, which enumerates the strings in the set's own sorted order.
			return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, SortedSet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, SortedSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, SortedSet<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, SortedSet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, SortedSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, SortedSet<string> values, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, SortedSet<string> values, StringHashFlags flags, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, SortedSet<string> values, StringHashFlags flags, uint maxDuplicateHashCount, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		//ISet<string>

		public static HashSet<StringCase> GetCases(out uint maxLength, ISet<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// The ISet helper checks the runtime type and sends HashSet and SortedSet instances on
			// to their own overloads.
			return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, ISet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, ISet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, ISet<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, ISet<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, ISet<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, ISet<string> values, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, ISet<string> values, StringHashFlags flags, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, ISet<string> values, StringHashFlags flags, uint maxDuplicateHashCount, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		//IEnumerable<string>

		public static HashSet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			// The IEnumerable helper passes ISet instances on unchanged. Any other sequence is
			// first copied into a new HashSet, which removes nulls and duplicates.
			return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static HashSet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, IEnumerable<string> values)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, IEnumerable<string> values, StringHashFlags flags)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static SortedSet<StringCase> GetCasesSorted(out uint maxLength, IEnumerable<string> values, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, StringHashFlags.Sequential, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, StringHashFlags.Sequential, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values, StringHashFlags flags, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, 1);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, 1);
		}

		public static ISet<StringCase> GetCases(out uint maxLength, IEnumerable<string> values, StringHashFlags flags, uint maxDuplicateHashCount, bool sort)
		{
			if (values == null)
				Throw.ArgumentNullException_value();

			if (!sort)
				return GetCasesHelper(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
			else
				return GetCasesHelperSorted(out maxLength, values, flags & StringHashFlags.All, maxDuplicateHashCount);
		}

		//hidden helper methods

		private static HashSet<StringCase> GetCasesHelper(out uint maxLength, HashSet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			// The longest non-null string sets how far argCount may climb. It can range from 0 up
			// to this length inclusive, so strings of lengths 2 and 5 allow six passes.
			uint max_value_length = 0;

			foreach (string s in set)
			{
				// A null entry only affects the length count here. The pass loop below still hands
				// it to ComputeHash.
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			// The IgnoreCase flag decides whether the case set compares ordinally with or without
			// case. If Add returns false, the value fails the same way as one that crosses the
			// hash limit.
			HashSet<StringCase> cases = new HashSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			// The counter is sized to set.Count. For an empty set the pass loop never calls
			// AddOrIncrement, so the zero-length bucket array is never indexed, and the result is
			// an empty set with maxLength 0.
			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				// argCount is the first argument to ComputeHash, so each retry recomputes every
				// value's hash with the next argument.
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				// The counter is incremented before Add is tried. When the count already exceeds
				// the limit, the case is never added. With the limit at 1, the second value that
				// yields the same hash gets a count of 2 and forces a retry.
				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					// A real argument may ensure uniqueness
					if (argCount != max_value_length)
					{
						// The counter and the case set are both emptied before the next pass.
						// Counts left over from the failed pass would otherwise push hashes over
						// the limit that don't collide under the new argument.
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						// The jump restarts the foreach from its first element with a new
						// enumerator, so the pass always covers the whole set.
						goto retry;
					}

					// Unique hash codes cannot be guaranteed
					maxLength = 0;
					// null means no argument up to the longest length worked. maxLength is also 0
					// after a success at argument 0, so callers can only tell the two apart by the
					// null result.
					return null;
				}
			}

			// maxLength holds the argument of the pass that succeeded, not a length measured from
			// any string.
			maxLength = argCount;
			return cases;
		}



		/// <summary>
		/// This has the same steps as the HashSet helper. Only the case collection differs, and it
		/// is kept ordered by the StringCaseComparer.
		/// </summary>
		private static SortedSet<StringCase> GetCasesHelperSorted(out uint maxLength, HashSet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			uint max_value_length = 0;

			foreach (string s in set)
			{
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			SortedSet<StringCase> cases = new SortedSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		/// <summary>
		/// This is the same search for a SortedSet input. The passes visit values in the order set
		/// by the input set's own comparer.
		/// </summary>
		private static HashSet<StringCase> GetCasesHelper(out uint maxLength, SortedSet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			uint max_value_length = 0;

			foreach (string s in set)
			{
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			HashSet<StringCase> cases = new HashSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		/// <summary>
		/// This is the sorted-output counterpart for SortedSet input. It also visits the values in
		/// the input set's order.
		/// </summary>
		private static SortedSet<StringCase> GetCasesHelperSorted(out uint maxLength, SortedSet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			uint max_value_length = 0;

			foreach (string s in set)
			{
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			SortedSet<StringCase> cases = new SortedSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		private static HashSet<StringCase> GetCasesHelper(out uint maxLength, ISet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			// These type tests make sure concrete HashSet and SortedSet instances reuse their own
			// overloads. Other ISet implementations run the loop in this method.
			if (set is HashSet<string> hash_set)
				return GetCasesHelper(out maxLength, hash_set, flags, maxDuplicateHashCount);

			if (set is SortedSet<string> sorted_set)
				return GetCasesHelper(out maxLength, sorted_set, flags, maxDuplicateHashCount);

			uint max_value_length = 0;

			foreach (string s in set)
			{
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			HashSet<StringCase> cases = new HashSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		private static SortedSet<StringCase> GetCasesHelperSorted(out uint maxLength, ISet<string> set, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			// The sorted helper does the same runtime dispatch as GetCasesHelper for ISet before
			// falling back to the general loop.
			if (set is HashSet<string> hash_set)
				return GetCasesHelperSorted(out maxLength, hash_set, flags, maxDuplicateHashCount);

			if (set is SortedSet<string> sorted_set)
				return GetCasesHelperSorted(out maxLength, sorted_set, flags, maxDuplicateHashCount);

			uint max_value_length = 0;

			foreach (string s in set)
			{
				if (s != null)
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			SortedSet<StringCase> cases = new SortedSet<StringCase>(StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0));
			uint argCount = 0;

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		private static HashSet<StringCase> GetCasesHelper(out uint maxLength, IEnumerable<string> enumerable, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			// Here `set` is a pattern variable. When the test fails, it is reused below to hold
			// the deduplicated copy of the input.
			if (enumerable is ISet<string> set)
				return GetCasesHelper(out maxLength, set, flags, maxDuplicateHashCount);

			// One ordinal comparer, chosen by IgnoreCase, serves both to remove duplicate input
			// strings and to wrap the StringCaseComparer of the case set.
			StringComparer2 comparer =
				((flags & StringHashFlags.IgnoreCase) == 0) ?
				StringComparer2.Ordinal :
				StringComparer2.OrdinalIgnoreCase;

			HashSet<StringCase> cases = new HashSet<StringCase>(new StringCaseComparer(comparer));
			uint argCount = 0;



			//Determine length of max value

			if (enumerable is ICollection<string> coll)
				set = new HashSet<string>(coll.Count, comparer);
			else if (enumerable is IReadOnlyCollection<string> rcoll)
				set = new HashSet<string>(rcoll.Count, comparer);
			else
				set = new HashSet<string>(comparer);

			// The set built above is pre-sized from Count when the input is an ICollection or
			// IReadOnlyCollection. Otherwise it grows as it is filled.
			uint max_value_length = 0;
			foreach (string s in enumerable)
			{
				// Nulls and strings that the comparer treats as duplicates are skipped, and they
				// don't count toward the longest length. With IgnoreCase, "Key" followed by "KEY"
				// keeps only "Key".
				if (s != null && set.Add(s))
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			// The counter is sized from the deduplicated count, not from how many items the input
			// sequence held.
			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				// The passes walk the deduplicated set, so the values are hashed in that set's
				// enumeration order and not in the input order.
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					// A real argument may ensure uniqueness
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					// Unique hash codes cannot be guaranteed
					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		private static SortedSet<StringCase> GetCasesHelperSorted(out uint maxLength, IEnumerable<string> enumerable, StringHashFlags flags, uint maxDuplicateHashCount)
		{
			if (enumerable is ISet<string> set)
				return GetCasesHelperSorted(out maxLength, set, flags, maxDuplicateHashCount);

			// The sorted variant gets its string comparer from comparer.Comparer, so removing
			// duplicates and ordering the cases share one choice of case handling.
			StringCaseComparer comparer = StringCaseComparer.GetOrdinalComparer((flags & StringHashFlags.IgnoreCase) != 0);
			SortedSet<StringCase> cases = new SortedSet<StringCase>(comparer);
			uint argCount = 0;



			//Determine length of max value

			if (enumerable is ICollection<string> coll)
				set = new HashSet<string>(coll.Count, comparer.Comparer);
			else if (enumerable is IReadOnlyCollection<string> rcoll)
				set = new HashSet<string>(rcoll.Count, comparer.Comparer);
			else
				set = new HashSet<string>(comparer.Comparer);

			uint max_value_length = 0;
			foreach (string s in enumerable)
			{
				// As in the unsorted path, nulls and duplicates under the chosen comparer neither
				// enter the set nor affect the longest length.
				if (s != null && set.Add(s))
				{
					uint len = (uint)s.Length;
					if (len > max_value_length)
						max_value_length = len;
				}
			}

			var duplHashCodeCounts = new DuplHashCodeCounter(set.Count);

			retry:

			foreach (string value in set)
			{
				uint hash = StringHash.ComputeHash(argCount, value, flags);

				if (duplHashCodeCounts.AddOrIncrement(hash) > maxDuplicateHashCount || !cases.Add(new StringCase(hash, value)))
				{
					// A real argument may ensure uniqueness
					if (argCount != max_value_length)
					{
						duplHashCodeCounts.Clear();
						cases.Clear();
						argCount++;

						goto retry;
					}

					// Unique hash codes cannot be guaranteed
					maxLength = 0;
					return null;
				}
			}

			maxLength = argCount;
			return cases;
		}



		/// <summary>
		/// Fast 32-bit hash counter.
		/// </summary>
		private partial struct DuplHashCodeCounter
		{
			/// <summary>
			/// Both arrays take the given capacity. A freshly allocated bucket array holds zeros,
			/// and a zero marks an empty chain.
			/// </summary>
			internal DuplHashCodeCounter(int capacity)
			{
				this.buckets = new int[capacity];
				this.slots = new Slot[capacity];
				this.count = 0;
				this.freeList = -1;
			}

			[SkipLocalsInit]
			internal void Clear()
			{
				int count = this.count;

				// When count is 0, nothing has been written since the last reset, so both arrays
				// are already zero and the clearing is skipped.
				if (count != 0)
				{
					// Only the first count slots have been used, so only that range is reset.
					ArrayX.Clear(this.slots, 0, count);
					// Every bucket must be reset to 0. A stale chain head would point at a cleared
					// slot whose hashCode is 0, and a later hash of 0 would then match that entry.
					ArrayX.Clear(this.buckets, 0, this.buckets.Length);
					this.count = 0;
					this.freeList = -1;
				}
			}



			/// <summary>
			/// Each bucket holds the 1-based index of the newest slot in its chain, or 0 when the
			/// chain is empty.
			/// </summary>
			private int[] buckets;
			/// <summary>
			/// Slots are filled in the order their hashes first appear, from index 0 upward.
			/// </summary>
			private Slot[] slots;
			/// <summary>
			/// count is both the number of slots in use and the index of the next free slot.
			/// </summary>
			private int count;
			private int freeList;
		}

		private partial struct DuplHashCodeCounter
		{
			/// <summary>
			/// Counts one more value with hashCode and returns how many values now share it.
			/// Slots are chained per bucket by 1-based indexes; 0 ends a chain.
			/// </summary>
			[SkipLocalsInit]
			internal uint AddOrIncrement(uint hashCode)
			{
				int[] buckets = this.buckets;
				Slot[] slots = this.slots;
				// The bucket is picked by the hash modulo the bucket count. This needs a non-empty
				// array, which holds whenever at least one value is being counted.
				ref int bucket = ref buckets[(int)(hashCode % (uint)buckets.Length)];

				// The walk follows next links until it reaches 0. Each link is converted from a
				// 1-based index to an array index.
				for (int i = bucket; i != 0; i = slots[i - 1].next)
				{
					if (slots[i - 1].hashCode == hashCode)
						return ++slots[i - 1].count;
				}

				// Each value adds at most one slot per pass, so the slots sized to the value count
				// never run out.
				slots[this.count] = new Slot { hashCode = hashCode, count = 1, next = bucket };
				// The new slot becomes the head of its chain. With three buckets, hash 7 fills
				// slot 0 and sets buckets[1] to 1. Then hash 10 fills slot 1 with next 1 and sets
				// buckets[1] to 2.
				bucket = ++this.count;
				return 1;
			}

			private struct Slot
			{
				/// <summary>
				/// This is the full hash code, compared exactly, because several hashes can fall
				/// into the same bucket.
				/// </summary>
				internal uint hashCode;
				/// <summary>
				/// count is the number of values seen so far with this hash, returned and compared
				/// against maxDuplicateHashCount.
				/// </summary>
				internal uint count;
				/// <summary>
				/// next is the 1-based index of the following slot in the same bucket's chain, or 0
				/// at the end.
				/// </summary>
				internal int next;
			}
		}
	}
}

/*
 * Compares two sequences and brings the first into line with the second. DetectChanges pairs items
 * by the identity comparer through FullOuterJoin. It then sorts the pairs into four groups:
 * target-only items (added), source-only items (removed), matched pairs that differ under the
 * value comparer (changed, kept as source–target pairs) and matched pairs that are equal.
 * Synchronize runs detection, applies the result to the source collection and logs timing and
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using log4net;

namespace Utils.Collections
{
	public static class CollectionUtils
	{
		private static readonly ILog Logger = LoggerUtils.CreateForCurrentClass();
		private static readonly ILog StopwatchLogger = LogManager.GetLogger("Stopwatch");

		public static SynchronizationResult<T> DetectChanges<T>(IEnumerable<T> source, IEnumerable<T> target, IEqualityComparer<T> comparer = null, IEqualityComparer<T> identityComparer = null) where T : class
		{
			comparer = comparer ?? EqualityComparer<T>.Default;
			identityComparer = identityComparer ?? EqualityComparer<T>.Default;

			// A null on one side of a pair marks the missing item, which is why T must be a
			// reference type.
			List<Tuple<T, T>> full = source.ToList().FullOuterJoin(target.ToList(), identityComparer).ToList();

			return new SynchronizationResult<T>(
				full.Where(t => t.Item1 == null).Select(t => t.Item2).AsParallel(),
				full.Where(t => t.Item2 == null).Select(t => t.Item1).AsParallel(), 
				full.Where(t => t.Item1 != null && t.Item2 != null && !comparer.Equals(t.Item1, t.Item2)).AsParallel(),
				full.Where(t => t.Item1 != null && t.Item2 != null && comparer.Equals(t.Item1, t.Item2)).Select(t => t.Item1).AsParallel());
		}

		public static IEnumerable<Tuple<TItem, TItem>> FullOuterJoin<TItem>(this ICollection<TItem> one, IEnumerable<TItem> two, IEqualityComparer<TItem> comparer)
		{
			// Each item of one is paired with its identity matches in two, or with null when it
			// has none.
			IEnumerable<Tuple<TItem, TItem>> outer = one.SelectMany(a => two.Where(b => comparer.Equals(a, b)).DefaultIfEmpty(), (a, b) => Tuple.Create(a, b));
			// The mirrored pass still puts one's item first in the tuple.
			IEnumerable<Tuple<TItem, TItem>> inner = two.SelectMany(b => one.Where(a => comparer.Equals(a, b)).DefaultIfEmpty(), (b, a) => Tuple.Create(a, b));
			// Matched pairs come out of both passes, so Distinct drops the copy: one {A,B} and two
			// {B',C}, where B matches B', give (A,null), (B,B') and (null,C).
			return outer.Concat(inner).Distinct().AsParallel();
		}

		public static SynchronizationResult<T> Synchronize<T>(ICollection<T> source, IEnumerable<T> target, Action<T, T> updater, IEqualityComparer<T> comparer = null, IEqualityComparer<T> identityComparer = null) where T : class
		{
			Stopwatch sw = Stopwatch.StartNew();

			var t = target as ICollection<T> ?? target.ToList();

			SynchronizationResult<T> synchronizationResult = DetectChanges(source, t, comparer, identityComparer);

			Synchronize(source, synchronizationResult, updater);

			sw.Stop();
			// Total is the source count after the changes have been applied.
			StopwatchLogger.DebugFormat("Synchronization (Time:{3}; Total: {4}; Added: {0}; Removed: {1}; Changed: {2})", synchronizationResult.Added.Count, synchronizationResult.Removed.Count, synchronizationResult.Changed.Count, sw.Elapsed, source.Count);

			return synchronizationResult;
		}

		public static void Synchronize<T>(ICollection<T> source, SynchronizationResult<T> synchronizationResult, Action<T, T> updater)
		{
			foreach (T t in synchronizationResult.Added)
				source.Add(t);

			foreach (T t in synchronizationResult.Removed)
				source.Remove(t);

			// The updater gets the source item first and the target item second, so it can copy
			// target state into the item that stays in source.
			foreach (var t in synchronizationResult.Changed)
				updater(t.Item1, t.Item2);
		}
	}
}

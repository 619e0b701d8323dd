/*
 * xUnit tests for the collection helpers. They cover diffing and synchronizing lists by key, the
 * suppression modes of NonUIObservableCollection, UIObservableCollection running its changes
 * through an IContext or SynchronizationContext, AsyncObservableCollection posting its events to
 * the creating context, the unique and read-only wrappers, HashSetDictionary and the async
 * producer-consumer queue. The local helpers are a comparer that matches tuples by their integer
 * alone, a recorder of event actions, an item that raises PropertyChanged on demand and a context
 * that counts actions and runs them inline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Utils.Collections;
using Utils.Presentation;
using Xunit;

namespace Utils.Tests
{
    public class CollectionsTests
    {
        /// <summary>
        /// Two tuples are equal when their integers match, whatever their strings, so (3, "c") and
        /// (3, "x") count as the same item with changed content.
        /// </summary>
        private class IdComparer : IEqualityComparer<Tuple<int, string>>
        {
            public bool Equals(Tuple<int, string> x, Tuple<int, string> y)
            {
                return x.Item1 == y.Item1;
            }

            public int GetHashCode(Tuple<int, string> obj)
            {
                return obj.Item1;
            }
        }

        [Fact]
        public void CollectionDiffFindsAddedRemovedChangedAndUnchangedAndAppliesThem()
        {
            var source = new List<Tuple<int, string>> { Tuple.Create(1, "a"), Tuple.Create(2, "b"), Tuple.Create(3, "c") };
            var target = new[] { Tuple.Create(2, "b"), Tuple.Create(3, "x"), Tuple.Create(4, "d") };

            // With IdComparer, 1 is only in source (removed) and 4 is only in target (added). 3 is
            // matched but its string differs (changed), and 2 is identical (unchanged).
            var changes = CollectionUtils.DetectChanges(source, target, null, new IdComparer());
            Assert.Equal(new[] { Tuple.Create(4, "d") }, changes.Added);
            Assert.Equal(new[] { Tuple.Create(1, "a") }, changes.Removed);
            Assert.Equal(new[] { Tuple.Create(Tuple.Create(3, "c"), Tuple.Create(3, "x")) }, changes.Changed);
            Assert.Equal(new[] { Tuple.Create(2, "b") }, changes.Unchanged);

            var updated = new List<Tuple<int, string>>();
            // Synchronize edits source in place, dropping 1 and adding 4, and it calls the update
            // callback only for the changed pair, with the target tuple (3, "x") as t.
            var result = CollectionUtils.Synchronize(source, target, (s, t) => updated.Add(t), null, new IdComparer());
            Assert.True(result.HasChanges);
            // The ids are compared after sorting, so the order in which Synchronize leaves the
            // items is not checked.
            Assert.Equal(new[] { 2, 3, 4 }, source.Select(s => s.Item1).OrderBy(i => i));
            Assert.Equal(new[] { Tuple.Create(3, "x") }, updated);

            // The join ignores case, so "b" and "B" pair up, while "a" and "c" each pair with null
            // on the other side, which gives three tuples.
            var joined = new[] { "a", "b" }.FullOuterJoin(new[] { "B", "c" }, StringComparer.OrdinalIgnoreCase).ToList();
            Assert.Equal(3, joined.Count);
            Assert.Contains(Tuple.Create("b", "B"), joined);
            Assert.Contains(Tuple.Create((string)null, "c"), joined);
        }

        /// <summary>
        /// Subscribes before any change is made and returns the live list, which keeps filling as
        /// later events arrive.
        /// </summary>
        private static List<NotifyCollectionChangedAction> Record(INotifyCollectionChanged collection)
        {
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (sender, e) => actions.Add(e.Action);
            return actions;
        }

        /// <summary>
        /// Short names for the actions compared in the assertions below.
        /// </summary>
        private const NotifyCollectionChangedAction Add = NotifyCollectionChangedAction.Add;
        private const NotifyCollectionChangedAction Remove = NotifyCollectionChangedAction.Remove;
        private const NotifyCollectionChangedAction Reset = NotifyCollectionChangedAction.Reset;

        [Fact]
        public void NonUICollectionReplaysOrCollapsesSuppressedChanges()
        {
            var replayable = new NonUIObservableCollection<int>(NonUIObservableCollectionMode.AddRemoveReplayable);
            var replayed = Record(replayable);
            replayable.SuppressNotifications();
            replayable.Add(1);
            replayable.Add(2);
            replayable.Remove(1);
            // While notifications are suppressed the items still change, but no event is raised.
            Assert.Empty(replayed);
            replayable.ResumeNotifications();
            // In replayable mode, resuming raises the buffered Add, Add, Remove in their original
            // order.
            Assert.Equal(new[] { Add, Add, Remove }, replayed.ToArray());

            var refreshable = new NonUIObservableCollection<int>(NonUIObservableCollectionMode.Refreshable);
            var refreshed = Record(refreshable);
            // Disposing the returned token resumes notifications, and in Refreshable mode the two
            // adds collapse into a single Reset.
            using (refreshable.TemporarySuppressNotifications())
            {
                refreshable.Add(1);
                refreshable.Add(2);
            }
            Assert.Equal(new[] { Reset }, refreshed.ToArray());

            replayed.Clear();
            // A Clear among the buffered changes makes even replayable mode report one Reset on
            // resume, in place of the Add before it.
            replayable.SuppressNotifications();
            replayable.Add(3);
            replayable.Clear();
            replayable.ResumeNotifications();
            Assert.Equal(new[] { Reset }, replayed.ToArray());
        }

        [Fact]
        public void NonUICollectionRangesRaiseOneResetEach()
        {
            var collection = new NonUIObservableCollection<int>(NonUIObservableCollectionMode.AddRemoveReplayable);
            var actions = Record(collection);
            // Each range call raises one Reset, whatever the item count; SetRange replaces the
            // contents, so removing 4 and 6 from {4, 5, 6} leaves 5.
            collection.AddRange(new[] { 1, 2, 3 });
            collection.SetRange(new[] { 4, 5, 6 });
            collection.RemoveRange(new[] { 4, 6 });
            Assert.Equal(new[] { 5 }, collection);
            Assert.Equal(new[] { Reset, Reset, Reset }, actions.ToArray());

            // Ranges made while notifying leave nothing to replay on a later resume.
            collection.SuppressNotifications();
            collection.Add(7);
            // Resume replays only the single buffered Add, so the recorded list grows by exactly
            // one.
            collection.ResumeNotifications();
            Assert.Equal(new[] { Reset, Reset, Reset, Add }, actions.ToArray());
        }

        /// <summary>
        /// Minimal INotifyPropertyChanged item whose Change method raises PropertyChanged on
        /// demand.
        /// </summary>
        private class Observable : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public void Change()
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
            }
        }

        [Fact]
        public void CollectionsForwardItemChangesUntilTheItemIsRemoved()
        {
            var item = new Observable();
            var collection = new NonUIObservableCollection<Observable>(NonUIObservableCollectionMode.AddRemoveReplayable) { item };
            var raised = 0;
            collection.ItemPropertyChanged += (sender, e) => raised++;
            item.Change();
            // Removing the item detaches it, so the next Change is not forwarded.
            collection.Remove(item);
            item.Change();
            collection.Add(item);
            // Clear detaches the re-added item as well, so the Change after it is not counted
            // either and raised ends at 1.
            collection.Clear();
            item.Change();
            Assert.Equal(1, raised);

            var uiItem = new Observable();
            var ui = new UIObservableCollection<Observable>(new CountingContext()) { uiItem };
            // raised is reused and is already 1, so the assert below means that none of the UI
            // collection's item changes reached the handler.
            ui.ItemPropertyChanged += (sender, e) => raised++;
            // Replacing by index detaches uiItem, so its next Change is not forwarded.
            ui[0] = new Observable();
            uiItem.Change();
            ui.Add(uiItem);
            ui.Clear();
            uiItem.Change();
            Assert.Equal(1, raised);
        }

        /// <summary>
        /// Calls each mutator in turn. The contents go [1], [0,1], [0], [], [1,2], [3,4,5], [4,5],
        /// [4,5], [5]. The last two calls pass a lazy query over the collection itself, so ending
        /// at [5] requires the range methods to read the query before they change the collection.
        /// </summary>
        private static void ChangeEveryWay(UIObservableCollection<int> collection)
        {
            collection.Add(1);
            collection.Insert(0, 0);
            collection.Remove(1);
            collection.Clear();
            collection.AddRange(new[] { 1, 2 });
            collection.SetRange(new[] { 3, 4, 5 });
            collection.RemoveRange(new[] { 3 });
            collection.SetRange(collection.Where(i => i > 3));
            collection.RemoveRange(collection.Where(i => i == 4));
        }

        [Fact]
        public void UICollectionChangesAndRaisesThroughItsContext()
        {
            // Created on a thread-pool thread, where SynchronizationContext.Current is null.
            var plain = Task.Run(() => new UIObservableCollection<int>()).Result;
            var plainActions = Record(plain);
            var added = new List<Tuple<int, int>>();
            plain.CollectionChanged += (sender, e) => { if (e.Action == Add) added.Add(Tuple.Create(e.NewStartingIndex, plain.Count)); };
            ChangeEveryWay(plain);
            Assert.Equal(new[] { 5 }, plain);
            // Here AddRange raises one Add per item, while Clear, SetRange and RemoveRange each
            // raise a single Reset.
            Assert.Equal(new[] { Add, Add, Remove, Reset, Add, Add, Reset, Reset, Reset, Reset }, plainActions.ToArray());
            // Each pair is (NewStartingIndex, Count when raised). AddRange's events come one item
            // at a time, with Count already including that item but not the next, as in (0, 1)
            // then (1, 2).
            Assert.Equal(new[] { Tuple.Create(0, 1), Tuple.Create(0, 2), Tuple.Create(0, 1), Tuple.Create(1, 2) }, added);

            var context = new RecordingSynchronizationContext();
            var onContext = context.CreateOnOwnThread(() => new UIObservableCollection<int>());
            ChangeEveryWay(onContext);
            Assert.Equal(new[] { 5 }, onContext);
            // The assertion only requires that at least seven changes went through Send, not an
            // exact count.
            Assert.True(context.Sent >= 7);

            var counting = new CountingContext();
            // The initial 9 does not survive the sequence: Add gives [9,1], Insert gives [0,9,1],
            // Remove gives [0,9], and Clear empties the collection, so it still ends at [5].
            var given = new UIObservableCollection<int>(new[] { 9 }, counting);
            ChangeEveryWay(given);
            Assert.Equal(new[] { 5 }, given);
            Assert.True(counting.Invoked >= 7);
        }

        /// <summary>
        /// Runs every action inline on the calling thread and counts it, for both Invoke and
        /// InvokeAsync, so the tests stay synchronous yet can see that the context was used.
        /// </summary>
        private class CountingContext : IContext
        {
            public int Invoked;

            public void Invoke(Action action)
            {
                Invoked++;
                action();
            }

            public void InvokeAsync(Action action)
            {
                Invoked++;
                action();
            }
        }

        [Fact]
        public void AsyncCollectionRaisesOnTheCreatingContext()
        {
            var context = new RecordingSynchronizationContext();
            var collection = context.CreateOnOwnThread(() => new AsyncObservableCollection<int>());
            var actions = Record(collection);

            // The Add is made from another thread, and its event is posted to the creating context
            // rather than raised; nothing is recorded until RunPosted runs the queue.
            Task.Run(() => collection.Add(1)).Wait();
            Assert.Empty(actions);
            Assert.True(context.PostedCount > 0);
            context.RunPosted();
            Assert.Equal(new[] { Add }, actions.ToArray());
        }

        [Fact]
        public void UniqueAndReadOnlyWrappersNotify()
        {
            var unique = new UniqueObservableCollection<int> { 1 };
            var actions = Record(unique);
            // A duplicate makes Add return false and raises nothing, so only the Add of 2 is
            // recorded.
            Assert.False(unique.Add(1));
            Assert.True(unique.Add(2));
            Assert.Equal(new[] { Add }, actions.ToArray());

            var list = new ObservableCollection<int>();
            // The wrapper relays the change events of the underlying list, so adding to list
            // raises on readOnly.
            var readOnly = new NotifyingReadOnlyObservableCollection<int>(list);
            var raised = 0;
            readOnly.CollectionChanged += (sender, e) => raised++;
            list.Add(1);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void HashSetDictionaryKeepsSetsPerKey()
        {
            var dictionary = new HashSetDictionary<string, int>();
            dictionary.Add("a", 1);
            // The repeated value is absorbed by the set, so "a" ends up holding {1, 2}.
            dictionary.Add("a", 1);
            dictionary.Add("a", 2);
            dictionary.Add("b", 3);
            Assert.Equal(new[] { 1, 2 }, dictionary["a"]);
            Assert.Equal(new[] { 1, 2, 3 }, dictionary.GetValues().OrderBy(v => v));
            Assert.Empty(dictionary.GetSetOrEmpty("missing"));

            Assert.True(dictionary.Remove("b", 3));
            // Purge then removes "b", whose set was emptied by the Remove above.
            dictionary.Purge();
            Assert.False(dictionary.ContainsKey("b"));
            // Assigning a whole set through the IDictionary indexer throws
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => ((IDictionary<string, ISet<int>>)dictionary)["c"] = new HashSet<int>());
        }

        [Fact]
        public async Task ProducerConsumerHandsItemsToWaitersAndDropsQueuedDuplicates()
        {
            var queue = new AsyncProducerConsumerCollection<List<int>>();
            // A Take made before any Add returns a pending task, which the next Add completes with
            // that same list instance.
            var waiting = queue.Take();
            Assert.False(waiting.IsCompleted);
            var first = new List<int> { 1 };
            queue.Add(first);
            Assert.Same(first, await waiting);

            var second = new List<int> { 2 };
            queue.Add(second);
            // The duplicate Add of second is dropped, so two lists are queued: second and {3}.
            queue.Add(second);
            queue.Add(new List<int> { 3 });
            // Contains runs the action on a queued list that matches, and second gains 20, as
            // all[0] shows.
            Assert.True(queue.Contains(l => l.Count == 1, l => l.Add(20)));
            Assert.False(queue.Contains(l => l.Count == 5, l => { }));

            var all = await queue.TakeAllAvailableWaitable();
            Assert.Equal(2, all.Length);
            Assert.Equal(new[] { 2, 20 }, all[0]);
            // Once everything has been taken the queue is empty, so the next wait stays pending.
            Assert.False(queue.TakeAllAvailableWaitable().IsCompleted);
        }
    }
}

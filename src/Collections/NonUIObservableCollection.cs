using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace Utils.Collections
{
    /// <summary>
    ///     Observable collection, which properly notifies about changes including collection notifications.
    /// </summary>
    /// <typeparam name="T">Type of values in collcetion</typeparam>
    /// <remarks>
    ///     This class is supposed to be used in situations, where ObservableCollection and
    ///     <see cref="UIObservableCollection{T}" /> doesn't meets requirements - it wasn't built to allow properly
    ///     functionality in non-UI thread.
    /// </remarks>
    public class NonUIObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Changes raised while notifications are suppressed are buffered here; Replay swaps in a fresh
        /// list before raising so that handlers which modify the collection do not mutate the list
        /// being iterated.
        /// </summary>
        private List<NotifyCollectionChangedEventArgs> _recordedChanges = new List<NotifyCollectionChangedEventArgs>();
        private bool _isCollectionChangeNotificationSuppressed;
        /// <summary>
        /// Set by every mutation and by buffered notifications; on resume it decides whether Replay
        /// or Refresh runs at all, so a suppress/resume pair with no changes raises nothing.
        /// </summary>
        private bool _wasCollectionChanged;
        private readonly NonUIObservableCollectionMode _mode;

        /// <summary>
        ///     Creats NonUIObservableCollection class with enabled notifications
        /// </summary>
        /// <param name="mode">Specifies how notifications are buffered.</param>
        public NonUIObservableCollection(NonUIObservableCollectionMode mode)
        {
            _mode        = mode;
            IsNotifying = true;
        }

        /// <summary>
        ///     Creates NonUIObservableCollection class, initialized with collection with enabled notifications.
        /// </summary>
        public NonUIObservableCollection(NonUIObservableCollectionMode mode, IEnumerable<T> collection) : base(collection)
        {
            _mode       = mode;
            IsNotifying = true;
        }

        public event EventHandler ItemPropertyChanged;

        protected bool WasCollectionChanged
        {
            get { return _wasCollectionChanged; }
            set { _wasCollectionChanged = value; }
        }

        /// <summary>
        ///     Suppress any publishing notifications (from either ObservableCollection or INotifyPropertyChanged
        /// </summary>
        [PublicAPI]
        public bool IsCollectionChangeNotificationSuppressed
        {
            get { return _isCollectionChangeNotificationSuppressed; }
            set
            {
                // IsNotifying is assigned on every set, even when the flag does not change, so
                // resuming always re-enables publishing.
                IsNotifying = !value;

                if (_isCollectionChangeNotificationSuppressed != value)
                {
                    _isCollectionChangeNotificationSuppressed = value;

                    // Replay or Refresh runs only on the transition from suppressed to resumed,
                    // and only if something changed in between.
                    if (!_isCollectionChangeNotificationSuppressed && _wasCollectionChanged)
                    {
                        _wasCollectionChanged = false;

                        // Only AddRemoveReplayable replays the individual buffered events; every
                        // other mode collapses them into a single Reset.
                        switch (_mode)
                        {
                            case NonUIObservableCollectionMode.AddRemoveReplayable:
                                Replay();
                                break;

                            default:
                                Refresh();
                                break;
                        }
                    }
                }
            }
        }

        public bool IsNotifying { get; private set; }

        /// <summary>
        /// Suppress publishing notifications from both collection changes and PropertyChanged
        /// </summary>
        public void SuppressNotifications()
        {
            IsCollectionChangeNotificationSuppressed = true;
        }

        /// <summary>
        /// Restore publishing notifications from both collection changes and PropertyChanged
        /// </summary>
        public void ResumeNotifications()
        {
            IsCollectionChangeNotificationSuppressed = false;
        }

        /// <summary>
        /// Suppress notifications and return restoring notification
        /// </summary>
        /// <returns></returns>
        public IDisposable TemporarySuppressNotifications()
        {
            SuppressNotifications();

            // Disposing the returned object resumes notifications, so a using block restores
            // publishing even if the body throws.
            return new NotificationsRestorer(this);
        }

        /// <summary>
        /// Discards the buffer, then raises Count, Item[] and Reset; while notifications are
        /// suppressed these calls do nothing except record the Reset for the resume.
        /// </summary>
        public void Refresh()
        {
            _recordedChanges.Clear();
            _wasCollectionChanged = false;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Replay()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

            List<NotifyCollectionChangedEventArgs> list = _recordedChanges;
            _recordedChanges = new List<NotifyCollectionChangedEventArgs>();

            if (list != null)
            {
                // If any buffered event is a Reset, the earlier Add or Remove events may no longer
                // match the items, so a single Reset replaces the whole list.
                if (list.Any(t => t.Action == NotifyCollectionChangedAction.Reset))
                {
                    _wasCollectionChanged = true;
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                }
                else
                {
                    foreach (NotifyCollectionChangedEventArgs item in list)
                    {
                        _wasCollectionChanged = true;
                        OnCollectionChanged(item);
                    }
                }
            }

            // Cleared after replay so that re-entrant changes made by handlers do not leave the
            // collection marked as changed.
            _wasCollectionChanged = false;
        }

        protected sealed override void InsertItem(int index, T item)
        {
            // Index equal to Count is allowed and appends; anything larger is rejected before the
            // base call.
            if (index > Count)
                throw new ArgumentOutOfRangeException("index");

            InsertItemBase(index, item);
        }

        protected virtual void InsertItemBase(int index, T item)
        {
            base.InsertItem(index, item);
            // The item is subscribed only after the base insert succeeds, so a failed insert
            // leaves no dangling handler.
            _wasCollectionChanged = true;

            var npc = item as INotifyPropertyChanged;
            if (npc != null)
            {
                npc.PropertyChanged += ItemOnPropertyChanged;
            }
        }

        private void ItemOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
        {
            ItemPropertyChanged.Raise(this, EventArgs.Empty);
        }

        protected sealed override void SetItem(int index, T item)
        {
            SetItemBase(index, item);
        }

        protected virtual void SetItemBase(int index, T item)
        {
            _wasCollectionChanged = true;
            var old = this[index] as INotifyPropertyChanged;
            if (old != null)
            {
                old.PropertyChanged -= ItemOnPropertyChanged;
            }
            var npc = item as INotifyPropertyChanged;
            if (npc != null)
            {
                // Unsubscribe before subscribing so that an item set in again does not get its
                // handler attached twice.
                npc.PropertyChanged -= ItemOnPropertyChanged;
                npc.PropertyChanged += ItemOnPropertyChanged;
            }
            base.SetItem(index, item);
        }

        protected sealed override void RemoveItem(int index)
        {
            RemoveItemBase(index);
        }

        protected virtual void RemoveItemBase(int index)
        {
            _wasCollectionChanged = true;
            // The handler is detached from the item being removed before it leaves the list, while
            // it can still be read by index.
            var npc = this[index] as INotifyPropertyChanged;
            if (npc != null)
            {
                npc.PropertyChanged -= ItemOnPropertyChanged;
            }

            base.RemoveItem(index);
        }

        protected sealed override void ClearItems()
        {
            ClearItemsBase();
        }

        protected virtual void ClearItemsBase()
        {
            _wasCollectionChanged = true;
            foreach (var npc in this.OfType<INotifyPropertyChanged>())
            {
                npc.PropertyChanged -= ItemOnPropertyChanged;
            }
            base.ClearItems();
        }

        /// <summary>
        ///     Call to propagate changes to underlying notification engine or to append into buffer
        /// </summary>
        /// <param name="e"></param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (IsNotifying)
            {
                base.OnCollectionChanged(e);
            }
            else if (_isCollectionChangeNotificationSuppressed)
            {
                // While suppressed, the event is recorded instead of raised, which makes a later
                // Replay possible. The per-item events of a range call made while notifying are
                // dropped, as the range raises its own Reset.
                _wasCollectionChanged = true;
                _recordedChanges.Add(e);
            }
        }

        /// <summary>
        ///     Call to propagate changes to INotifyPropertyChanged event
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (IsNotifying)
            {
                base.OnPropertyChanged(e);
            }
        }

        /// <summary>
        ///     Add bunch of items without notifying everytime an element has been added
        /// </summary>
        /// <param name="items">Collection of items to insert</param>
        public virtual void AddRange(IEnumerable<T> items)
        {
            // The previous IsNotifying value is restored afterwards, so nested range calls made
            // during suppression stay suppressed.
            bool notifying = IsNotifying;
            IsNotifying = false; // stop any publishing on behalf of this collection

            // Items are appended after the current end; an empty sequence still raises the
            // trailing Count, Item[] and Reset.
            int ind = Count;
            foreach (var item in items.ToList())
            {
                InsertItemBase(ind, item);
                ind++;
            }

            IsNotifying = notifying;

            _wasCollectionChanged = true;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            // A single Reset is raised for the whole batch, not one Add event per item.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        ///     Set range of items - clears collection and adds new items, publishing only notification that the collection
        ///     changed.
        /// </summary>
        /// <param name="items">List of items to replace current collection with</param>
        public virtual void SetRange(IEnumerable<T> items)
        {
            bool notifying = IsNotifying;
            IsNotifying = false; // stop any publishing on behalf of this collection

            // The items are read before ClearItems, so a query over this collection still sees
            // its items. ClearItems runs while IsNotifying is false, so its Reset is not raised
            // immediately.
            var list = items.ToList();
            ClearItems();

            int ind = Count;
            foreach (var item in list)
            {
                InsertItemBase(ind, item);
                ind++;
            }
            
            IsNotifying = notifying;

            _wasCollectionChanged = true;
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// Backward compatibility - does the same as <see cref="SetRange"/> method.
        /// </summary>
        /// <param name="items"></param>
        public virtual void SetRangeSoft(IEnumerable<T> items)
        {
            SetRange(items);
        }

        /// <summary>
        ///     Remove range of items without any notification.
        /// </summary>
        /// <remarks>
        ///     Should be used ending in UI refreshing.
        /// </remarks>
        /// <param name="items">Collection of items to remove</param>
        public virtual void RemoveRange(IEnumerable<T> items)
        {
            bool notifying = IsNotifying;
            IsNotifying = false; // stop any publishing on behalf of this collection

            // Only the first matching occurrence of each item is removed; items not found are
            // skipped without error.
            foreach (var item in items.ToList())
            {
                int index = IndexOf(item);
                if (index >= 0)
                {
                    RemoveItemBase(index);
                }
            }
            IsNotifying = notifying;

            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public class ObservableCollectionNotificationRestoreNotification<TItem> : IDisposable
        {
            private readonly UIObservableCollection<TItem> _collection;

            public ObservableCollectionNotificationRestoreNotification(UIObservableCollection<TItem> collection)
            {
                _collection = collection;
            }

            public void Dispose()
            {
                _collection.ResumeNotifications();
            }
        }

        private sealed class NotificationsRestorer : IDisposable
        {
            private readonly NonUIObservableCollection<T> _collection;

            public NotificationsRestorer(NonUIObservableCollection<T> collection)
            {
                _collection = collection;
            }

            public void Dispose()
            {
                _collection.ResumeNotifications();
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Utils.Presentation;
using Utils.Threading;
using Execute = Utils.Presentation.Execute;

namespace Utils.Collections
{
    /// <summary>
    ///     This collection is similar to ObservableCollection, but modifying it won't cause exception even if you are trying
    ///     to modify it from workers.
    /// </summary>
    /// <typeparam name="T">Type of enumerable collection.</typeparam>
    public class UIObservableCollection<T> : ObservableCollection<T>
    {
        /// <summary>
        /// Every structural change is marshalled through this context, so base collection mutations
        /// happen on its thread.
        /// </summary>
        private readonly IContext _executionContext;
        private bool _isCollectionChangeNotificationSuppressed;

        /// <summary>
        ///     Create instance of the ObservableCollection wrapper.
        /// </summary>
        public UIObservableCollection()
        {
            IsNotifying = true;
            // ReSharper disable once DoNotCallOverridableMethodsInConstructor
            _executionContext = Execute.Context;
        }

        /// <summary>
        ///     Create instance of the ObservableCollection wrapper, specify the context, in which collection will be constrained
        ///     to (calling from the wrong context won't generate any exceptions)
        /// </summary>
        /// <param name="context">Context in which collection operates.</param>
        public UIObservableCollection([NotNull] IContext context) : this()
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _executionContext = context;
        }

        /// <summary>
        ///     Create instance of the ObservableCollection wrapper filling data in it.
        /// </summary>
        /// <param name="collection">The collection from which the elements are copied.</param>
        public UIObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            IsNotifying = true;
            _executionContext = Execute.Context;
        }

        /// <summary>
        ///     Create instance of the ObservableCollection wrapper filling data in it and specifying execution context.
        /// </summary>
        /// <param name="collection">The collection from which the elements are copied.</param>
        /// <param name="context">Context in which collection operates.</param>
        public UIObservableCollection(IEnumerable<T> collection, IContext context) : base(collection)
        {
            if (context == null)
                throw new ArgumentNullException("context");
            _executionContext = context;
            IsNotifying = true;
        }

        public event EventHandler ItemPropertyChanged;

        /// <summary>
        ///     Suppress any publishing notifications (from either ObservableCollection or INotifyPropertyChanged
        /// </summary>
        [PublicAPI]
        public bool IsCollectionChangeNotificationSuppressed
        {
            get { return _isCollectionChangeNotificationSuppressed; }
            set
            {
                IsNotifying = !value;

                if (_isCollectionChangeNotificationSuppressed != value)
                {
                    _isCollectionChangeNotificationSuppressed = value;

                    // Unlike the non-UI variant, resuming always refreshes, even when nothing
                    // changed during suppression.
                    if (!_isCollectionChangeNotificationSuppressed)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this collection is notifying.
        /// </summary>
        /// <value>
        ///   <c>true</c> if is notifying; otherwise, <c>false</c>.
        /// </value>
        public bool IsNotifying { get; set; }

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

            return new ObservableCollectionNotificationRestoreNotification<T>(this);
        }

        public void Refresh()
        {
            // ReSharper disable once DoNotCallOverridableMethodsInConstructor
            _executionContext.InvokeAsync(() =>
                                          {
                                              OnPropertyChanged(new PropertyChangedEventArgs("Count")); //Count and Item[] are not always considered as DependencyProperties 
                                              OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));

                                              OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                                          });
        }

        protected override void InsertItem(int index, T item)
        {
            if (index > Count)
                throw new ArgumentOutOfRangeException("index");
            // The index check runs on the calling thread, against Count as it is before the
            // marshalled insert.
            _executionContext.Invoke(() => InsertItemBase(index, item));
        }

        private void InsertItemBase(int index, T item)
        {
            base.InsertItem(index, item);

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
            _executionContext.Invoke(() => SetItemBase(index, item));
        }

        private void SetItemBase(int index, T item)
        {
            var old = this[index] as INotifyPropertyChanged;

            if (old != null)
            {
                old.PropertyChanged -= ItemOnPropertyChanged;
            }

            var npc = item as INotifyPropertyChanged;

            if (npc != null)
            {
                npc.PropertyChanged -= ItemOnPropertyChanged;
                npc.PropertyChanged += ItemOnPropertyChanged;
            }

            base.SetItem(index, item);
        }

        protected sealed override void RemoveItem(int index)
        {
            _executionContext.Invoke(() => RemoveItemBase(index));
        }

        private void RemoveItemBase(int index)
        {
            var npc = this[index] as INotifyPropertyChanged;

            if (npc != null)
            {
                npc.PropertyChanged -= ItemOnPropertyChanged;
            }

            base.RemoveItem(index);
        }

        protected sealed override void ClearItems()
        {
            _executionContext.Invoke(ClearItemsBase);
        }

        private void ClearItemsBase()
        {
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
        public void AddRange(IEnumerable<T> items)
        {
            _executionContext.Invoke(() =>
                                     {
                                         bool notifying = IsNotifying;
                                         IsNotifying = false; // stop any publishing on behalf of this collection

                                         int ind = Count;

                                         // The input is materialised once, so a query over this
                                         // collection is read before the inserts.
                                         IList<T> list = items as IList<T> ?? items.ToList();
                                         
                                         // One Add event per item is raised with its index right
                                         // after its insert, so the count that listeners see agrees.
                                         foreach (var item in list)
                                         {
                                             InsertItemBase(ind, item);
                                             if (notifying)
                                                 base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, ind));
                                             ind++;
                                         }

                                         IsNotifying = notifying;

                                         OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                                         OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                                     });
        }

        /// <summary>
        ///     Set range of items - clears collection and adds new items, publishing only notification that the collection
        ///     changed.
        /// </summary>
        /// <param name="items">List of items to replace current collection with</param>
        public void SetRange(IEnumerable<T> items)
        {
            _executionContext.Invoke(() =>
                {
                    bool notifying = IsNotifying;
                    IsNotifying = false; // stop any publishing on behalf of this collection

                    // The items are read first, so a query over this collection still sees them.
                    // The nested ClearItems call dispatches through the same context from inside
                    // an Invoke callback.
                    var list = items.ToList();
                    ClearItems();

                    int ind = Count;
                    foreach (var item in list)
                    {
                        InsertItemBase(ind, item);
                        ind++;
                    }


                    IsNotifying = notifying;

                    OnPropertyChanged(new PropertyChangedEventArgs("Count"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                    OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                });
        }

        /// <summary>
        ///     Remove range of items without any notification.
        /// </summary>
        /// <remarks>
        ///     Should be used ending in UI refreshing.
        /// </remarks>
        /// <param name="items">Collection of items to remove</param>
        public void RemoveRange(IEnumerable<T> items)
        {
            _executionContext.Invoke(() =>
                                     {
                                         bool notifying = IsNotifying;
                                         IsNotifying = false; // stop any publishing on behalf of this collection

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
                                     });
        }

        /// <summary>
        ///     This class allows to temporarly suppress notification sending with automatic restore it.
        /// </summary>
        /// <typeparam name="TItem">Type of the notified items.</typeparam>
        /// <remarks>
        ///     It's important to keep reference to the object to restore notifications, if not, you can't resore collection in
        ///     safe way.
        /// </remarks>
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
    }
}

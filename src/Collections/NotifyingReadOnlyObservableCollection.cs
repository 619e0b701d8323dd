using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Utils.Collections
{
    /// <summary>
    ///     Encapsulates ReadOnlyObservableCollection by allowing subscribers subscribe to CollectionChanged event.
    /// </summary>
    public class NotifyingReadOnlyObservableCollection<T> : ReadOnlyObservableCollection<T>
    {
        /// <summary>
        ///     Creates new NotifyingReadOnlyObservableCollection class based on the list of values.
        /// </summary>
        /// <param name="list">
        ///     Collection which is used as inernal instance of ObservableCollection. Changes made in either list or
        ///     collection will be reflected into both of them.
        /// </param>
        public NotifyingReadOnlyObservableCollection([NotNull] ObservableCollection<T> list) : base(list) {}

        /// <summary>
        ///     Provides ability to subsribe to CollectionChanged event without allowing use of add or remove methods associated
        ///     with base.CollectionChanged.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            // This redeclares the base event as public so callers can subscribe without casting to
            // INotifyCollectionChanged.
            add { base.CollectionChanged += value; }
            remove { base.CollectionChanged -= value; }
        }
    }
}

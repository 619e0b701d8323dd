/*
 * Wraps an ObservableCollection and refuses duplicate adds: both Add paths check Contains first,
 * so an item already present, by the item type's default equality, is skipped, while removal,
 * clearing and enumeration pass straight through. Change and property events are forwarded by
 * handing each subscription to the inner collection, so listeners receive that collection's events
 * with it as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Utils.Collections
{
    public class UniqueObservableCollection<T> : ICollection<T>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly ObservableCollection<T> _observable;

        public UniqueObservableCollection()
        {
            _observable = new ObservableCollection<T>();
        }

        public UniqueObservableCollection(IEnumerable<T> enumerable)
        {
            _observable = new ObservableCollection<T>(enumerable);
        }

        /// <summary>
        /// Items from the source are copied as given, and duplicates already in it are kept, so
        /// uniqueness is enforced only by later adds.
        /// </summary>
        public UniqueObservableCollection(List<T> list)
        {
            _observable = new ObservableCollection<T>(list);
        }

        #region ICollection<T> Members

        /// <summary>
        /// Returns false and leaves the collection unchanged when the item is already present;
        /// Contains scans the list, so each add costs time proportional to Count.
        /// </summary>
        public bool Add(T item)
        {
            if (_observable.Contains(item)) return false;
            _observable.Add(item);
            return true;
        }

        /// <summary>
        /// The interface's void Add drops a duplicate silently, since it cannot report the result.
        /// </summary>
        void ICollection<T>.Add(T item)
        {
            if (!_observable.Contains(item))
                _observable.Add(item);
        }

        public void Clear()
        {
            _observable.Clear();
        }

        public bool Contains(T item)
        {
            return _observable.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _observable.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return _observable.Remove(item);
        }

        public int Count
        {
            get { return _observable.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _observable.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _observable.GetEnumerator();
        }

        #endregion

        #region INotifyCollectionChanged Members
        
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add { _observable.CollectionChanged += value; }
            remove { _observable.CollectionChanged -= value; }
        }

        /// <summary>
        /// The inner collection exposes PropertyChanged only through INotifyPropertyChanged, hence
        /// the cast when forwarding.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { ((INotifyPropertyChanged) _observable).PropertyChanged += value; }
            remove { ((INotifyPropertyChanged) _observable).PropertyChanged -= value; }
        }

        #endregion
    }
}

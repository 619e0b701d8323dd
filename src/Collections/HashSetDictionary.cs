using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Utils.Collections
{
	/// <summary>
	///     Generic dictionary whose values are sets of a regular HashSet type
	/// </summary>
	public class HashSetDictionary<TKey, TValue> : IDictionary<TKey, ISet<TValue>>
	{
		//The values of the dictionary are collections. The dictionary itself exposes collection methods
		//in an effort to expose functionality at a higher level of abstraction.

		private readonly Dictionary<TKey, ISet<TValue>> _dictionary;
		/// <summary>
		/// Called once for each new key. It is never null, because a null factory falls back to the
		/// default.
		/// </summary>
		private readonly Func<ISet<TValue>> _listConstructor;

		public HashSetDictionary()
		{
			_dictionary = new Dictionary<TKey, ISet<TValue>>();
			_listConstructor = DefaultListConstructor;
		}

		public HashSetDictionary(Func<ISet<TValue>> listConstructor)
		{
			_dictionary = new Dictionary<TKey, ISet<TValue>>();
			_listConstructor = listConstructor ?? DefaultListConstructor;
		}

		public HashSetDictionary(Func<ISet<TValue>> listConstructor, IEqualityComparer<TKey> keyComparer)
		{
			// A null keyComparer makes the dictionary use the default comparer for TKey.
			_dictionary = new Dictionary<TKey, ISet<TValue>>(keyComparer);
			_listConstructor = listConstructor ?? DefaultListConstructor;
		}

		private static ISet<TValue> DefaultListConstructor()
		{
			return new HashSet<TValue>();
		}

		/// <summary>
		///     Get count of dictionary entries (keys).
		/// </summary>
		public int Count => _dictionary.Count;

		/// <summary>
		///     Return keys in dictionary.
		/// </summary>
		public ICollection<TKey> Keys => _dictionary.Keys;

		/// <summary>
		///     Get collection from dictionary.
		/// </summary>
		public ISet<TValue> this[TKey key] => _dictionary[key];

		/// <summary>
		/// Returns the stored set itself, so changes made through it change this dictionary.
		/// </summary>
		[CanBeNull]
		public ISet<TValue> GetSetOrNull(TKey key)
		{
			if(!_dictionary.ContainsKey(key))
				return null;

			return _dictionary[key];
		}

		public ISet<TValue> GetSetOrEmpty(TKey key)
		{
			// A missing key gives a new set that is not stored, so values added to it are lost. It
			// is a HashSet even when a different factory is set.
			if(!_dictionary.ContainsKey(key))
				return new HashSet<TValue>();

			return _dictionary[key];
		}

		public void AddKey(TKey key)
		{
			// An existing key keeps its current set and values.
			if(!_dictionary.ContainsKey(key))
				_dictionary.Add(key, _listConstructor());
		}

		/// <summary>
		///     Add value to collection under given key, create and add collection if needed.
		/// </summary>
		public void Add(TKey key, TValue value)
		{
			if(!_dictionary.ContainsKey(key))
			{
				ISet<TValue> list = _listConstructor();
				list.Add(value);
				_dictionary.Add(key, list);
				return;
			}

			_dictionary[key].Add(value);
		}

		/// <summary>
		///     Returns true if dictionary contains given key.
		/// </summary>
		public bool ContainsKey(TKey key)
		{
			return _dictionary.ContainsKey(key);
		}

		/// <summary>
		///     Empty the dictionary of keys and collections.
		/// </summary>
		public void Clear()
		{
			_dictionary.Clear();
		}

		/// <summary>
		///     Attempt to remove a key from dictionary.
		/// </summary>
		public bool Remove(TKey key)
		{
			return _dictionary.Remove(key);
		}

		/// <summary>
		///     Attempt to remove a value from a key collection. Returns true if value existed in collection.
		/// </summary>
		public bool Remove(TKey key, TValue value)
		{
			// Removing the last value leaves an empty set under the key. Purge drops it.
			if(!_dictionary.ContainsKey(key))
				return false;

			return _dictionary[key].Remove(value);
		}

		/// <summary>
		///     Remove/collect garbage
		/// </summary>
		public void Purge()
		{
			// Keys are copied first because removing from the dictionary while enumerating its
			// live key collection throws.
			foreach(TKey key in Keys.ToArray())
				if(_dictionary[key] == null || _dictionary[key].Count == 0)
					_dictionary.Remove(key);
		}

		/// <summary>
		///     Purge collection at given key if it is empty. Returns true if purged.
		/// </summary>
		public bool Purge(TKey key)
		{
			// Remove runs only when the key exists and its set is empty. A missing key returns
			// false.
			return _dictionary.ContainsKey(key) && _dictionary[key].Count == 0 && _dictionary.Remove(key);
		}

		/// <summary>
		///     Return all values from all collections in the dictionary
		/// </summary>
		public IEnumerable<TValue> GetValues()
		{
			// Evaluated lazily. A value stored under several keys is yielded once for each key.
			foreach(ISet<TValue> list in _dictionary.Values)
				foreach(TValue value in list)
					yield return value;
		}

		/// <summary>
		///     Return all values in collection at given key
		/// </summary>
		public IEnumerable<TValue> GetValues(TKey key)
		{
			// Throws for a missing key, unlike GetSetOrEmpty.
			return _dictionary[key];
		}

#region interface implementations

		/// <summary>
		/// Sets enter only through the factory, via Add(key, value) or AddKey.
		/// </summary>
		void IDictionary<TKey, ISet<TValue>>.Add(TKey key, ISet<TValue> value)
		{
			throw new NotImplementedException("Mutating ListDictionary ISet entry directly is not supported.");
		}

		bool IDictionary<TKey, ISet<TValue>>.ContainsKey(TKey key)
		{
			return ContainsKey(key);
		}

		ICollection<TKey> IDictionary<TKey, ISet<TValue>>.Keys => Keys;

		bool IDictionary<TKey, ISet<TValue>>.Remove(TKey key)
		{
			return Remove(key);
		}

		bool IDictionary<TKey, ISet<TValue>>.TryGetValue(TKey key, out ISet<TValue> value)
		{
			return _dictionary.TryGetValue(key, out value);
		}

		/// <summary>
		/// Builds a new list on each call, so later changes to the keys are not reflected in it.
		/// </summary>
		ICollection<ISet<TValue>> IDictionary<TKey, ISet<TValue>>.Values => _dictionary.Select(t => t.Value).ToList();

		ISet<TValue> IDictionary<TKey, ISet<TValue>>.this[TKey key]
		{
			get { return _dictionary[key]; }
			set { throw new NotImplementedException("Mutating ListDictionary ISet entry directly is not supported."); }
		}

		void ICollection<KeyValuePair<TKey, ISet<TValue>>>.Add(KeyValuePair<TKey, ISet<TValue>> item)
		{
			throw new NotImplementedException("Mutating ListDictionary ISet entry directly is not supported.");
		}

		void ICollection<KeyValuePair<TKey, ISet<TValue>>>.Clear()
		{
			Clear();
		}

		bool ICollection<KeyValuePair<TKey, ISet<TValue>>>.Contains(KeyValuePair<TKey, ISet<TValue>> item)
		{
			// The set is compared by its own equality, which by default means the same instance.
			return _dictionary.Contains(item);
		}

		void ICollection<KeyValuePair<TKey, ISet<TValue>>>.CopyTo(KeyValuePair<TKey, ISet<TValue>>[] array, int arrayIndex)
		{
			((ICollection<KeyValuePair<TKey, ISet<TValue>>>)_dictionary).CopyTo(array, arrayIndex);
		}

		int ICollection<KeyValuePair<TKey, ISet<TValue>>>.Count => Count;

		bool ICollection<KeyValuePair<TKey, ISet<TValue>>>.IsReadOnly => true;

		bool ICollection<KeyValuePair<TKey, ISet<TValue>>>.Remove(KeyValuePair<TKey, ISet<TValue>> item)
		{
			throw new NotImplementedException("Mutating ListDictionary ISet entry directly is not supported.");
		}

		public IEnumerator<KeyValuePair<TKey, ISet<TValue>>> GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return _dictionary.GetEnumerator();
		}

#endregion
	}
}

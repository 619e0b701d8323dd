/*
 * Stores public keys grouped by key name, with each name mapping to a set, so distinct keys can
 * share a name. BiKey equality compares the name and the key bytes, so registering an equal key
 * twice keeps a single copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils.GameData
{
    public class KeyRegistry
    {
        /// <summary>
        /// Key names are matched with the dictionary's default ordinal, case-sensitive comparer.
        /// </summary>
        private readonly IDictionary<string, HashSet<BiKey>> _keyCollection = new Dictionary<string, HashSet<BiKey>>();

        /// <exception cref="ArgumentNullException"><paramref name="key"/></exception>
        public void RegisterKey([NotNull] BiKey key)
        {
            if (key == null) throw new ArgumentNullException("key");
            if (!_keyCollection.ContainsKey(key.KeyName)) _keyCollection.Add(key.KeyName, new HashSet<BiKey>());
            _keyCollection[key.KeyName].Add(key);
        }

        public bool UnregisterKey([NotNull] BiKey key)
        {
            // Returns false when the name or the key is absent; a name whose set becomes empty
            // stays in the dictionary.
            return _keyCollection.ContainsKey(key.KeyName) && _keyCollection[key.KeyName].Remove(key);
        }

        public void Reset()
        {
            _keyCollection.Clear();
        }

        /// <summary>
        /// Return all public keys with <paramref name="keyName"/>
        /// </summary>
        /// <param name="keyName">name of public key</param>
        /// <returns>Possibly matching public key.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="keyName"/></exception>
        [NotNull]
        public IEnumerable<BiKey> GetAllKeysByName([NotNull] string keyName)
        {
            if (keyName == null) throw new ArgumentNullException("keyName");

            // Because this is an iterator method, the null check above runs only when enumeration
            // starts, not at the call.
            if (!_keyCollection.ContainsKey(keyName)) yield break;
            foreach (var key in _keyCollection[keyName])
            {
                yield return key;
            }
        }

        /// <returns>All registered keys.</returns>
        [NotNull]
        public IEnumerable<BiKey> GetAllKeys()
        {
            // The result is lazy and reads the dictionary at enumeration time; registering keys
            // while enumerating it throws.
            return _keyCollection.Values.SelectMany(t => t);
        }
    }
}

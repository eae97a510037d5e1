using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PriteLio
{
    /// <summary>
    /// A dictionary whose members each run under Lock. A caller that needs several calls to see
    /// one state takes Lock around them. Keys, Values and enumeration give copies.
    /// </summary>
    public class ThreadSafeDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        public object Lock { get; } = new object();

        public TValue this[TKey key]
        {
            get { lock (Lock) return _dictionary[key]; }
            set { lock (Lock) _dictionary[key] = value; }
        }

        public List<TKey> Keys
        {
            get { lock (Lock) return _dictionary.Keys.ToList(); }
        }

        public List<TValue> Values
        {
            get { lock (Lock) return _dictionary.Values.ToList(); }
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (Lock) return _dictionary.TryGetValue(key, out value);
        }

        public bool ContainsKey(TKey key)
        {
            lock (Lock) return _dictionary.ContainsKey(key);
        }

        public bool Remove(TKey key)
        {
            lock (Lock) return _dictionary.Remove(key);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            lock (Lock) return _dictionary.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace MelriLor.Core.Storage
{
    using System;
    using System.Collections.Generic;

    // One stored dictionary; every change is written back to KeyValueStorage.
    public class DictionaryValue
    {
        private readonly string m_key;
        internal readonly Dictionary<string, object> Values;

        internal DictionaryValue(string key, Dictionary<string, object> values)
        {
            m_key = key;
            Values = values;
        }

        public object this[string key]
        {
            set
            {
                Values[key] = value;
                KeyValueStorage.Write(m_key, Values);
            }
        }

        public T Get<T>(string key, T defaultValue)
        {
            T value;
            return TryGetValue(key, out value) ? value : defaultValue;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            bool found = Values.TryGetValue(key, out stored) && stored != null;
            value = found ? (T)Convert.ChangeType(stored, typeof(T)) : default(T);
            return found;
        }
    }
}

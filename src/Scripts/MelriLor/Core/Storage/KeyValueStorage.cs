namespace MelriLor.Core.Storage
{
    using System.Collections.Generic;
    using System.IO;
    using Newtonsoft.Json;

    // Named dictionaries kept in one JSON file under Application.persistentDataPath.
    public static class KeyValueStorage
    {
        private static string FilePath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, "keyvalues.json"); }
        }

        private static Dictionary<string, Dictionary<string, object>> ReadAll()
        {
            if (!File.Exists(FilePath))
            {
                return new Dictionary<string, Dictionary<string, object>>();
            }
            return JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, object>>>(File.ReadAllText(FilePath));
        }

        public static bool TryGetKeyValue(string key, out DictionaryValue value)
        {
            Dictionary<string, object> values;
            value = ReadAll().TryGetValue(key, out values) ? new DictionaryValue(key, values) : null;
            return value != null;
        }

        public static DictionaryValue SetDictionary(string key)
        {
            var value = new DictionaryValue(key, new Dictionary<string, object>());
            Write(key, value.Values);
            return value;
        }

        internal static void Write(string key, Dictionary<string, object> values)
        {
            var all = ReadAll();
            all[key] = values;
            Directory.CreateDirectory(UnityEngine.Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(all));
        }
    }
}

using System.Collections.Generic;

namespace QuaroVio.Services
{
    /// <summary>
    /// Servizio per memorizzare i dati da passare tra schermate senza usare query parameters
    /// </summary>
    public class NavigationDataService
    {
        private static NavigationDataService? _instance;
        /// <summary>
        /// Keys are case-sensitive, and entries stay until they are removed or replaced.
        /// </summary>
        private readonly Dictionary<string, object> _dataStore = new();

        public static NavigationDataService Instance => _instance ??= new NavigationDataService();

        /// <summary>
        /// Memorizza dati per una chiave specifica
        /// </summary>
        /// <typeparam name="T">Tipo dei dati</typeparam>
        /// <param name="key">Chiave per identificare i dati</param>
        /// <param name="data">Dati da memorizzare</param>
        public void SetData<T>(string key, T data)
        {
            if (_dataStore.ContainsKey(key))
            {
                _dataStore[key] = data;
            }
            else
            {
                _dataStore.Add(key, data);
            }
        }

        /// <summary>
        /// Recupera dati per una chiave specifica
        /// </summary>
        /// <typeparam name="T">Tipo dei dati da recuperare</typeparam>
        /// <param name="key">Chiave dei dati</param>
        /// <returns>Dati recuperati o valore di default</returns>
        public T? GetData<T>(string key)
        {
            if (_dataStore.TryGetValue(key, out var data))
            {
                // The cast throws InvalidCastException when the stored value is not a T, for
                // example an int stored and read back as long.
                return (T)data;
            }
            // An absent key yields default, so a missing key and a stored null or 0 read back the
            // same.
            return default(T);
        }

        /// <summary>
        /// Rimuove dati per una chiave specifica
        /// </summary>
        /// <param name="key">Chiave dei dati da rimuovere</param>
        public void RemoveData(string key)
        {
            // Removing an absent key does nothing.
            if (_dataStore.ContainsKey(key))
            {
                _dataStore.Remove(key);
            }
        }
    }
}

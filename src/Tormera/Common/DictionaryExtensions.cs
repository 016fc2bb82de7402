/*
 * Looks the key up once with TryGetValue and returns the supplied default when the key is absent.
 */
using System.Collections.Generic;

namespace Tormera.Common
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            return dictionary.TryGetValue(key, out var value) ? value : defaultValue;
        }
    }
}

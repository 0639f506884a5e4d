/*
 * Adds a lookup that returns the stored value, or the given fallback (the type's default if
 * omitted) when the key is absent.
 */
using System.Collections.Generic;

namespace Nexo_Import_Towarow_XLS
{
    static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
        {
            TValue value;
            return dict.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}

using System.Collections.Generic;

namespace IxroTor.SyteVex.Common.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Adds the item, or replaces the value of its key, when add is true; removes the key when
        /// it is false.
        /// </summary>
        public static void AddRemoveItemFromCollection<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value, bool add)
        {
            if (add)
            {
                dictionary[key] = value;
            }
            else
            {
                dictionary.Remove(key);
            }
        }
    }
}

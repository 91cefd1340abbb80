/*
 * Holds one dictionary of objects keyed by string, shared by every caller in the AppDomain, with
 * no lock taken. It supports clearing everything, removing one key, inserting or replacing a
 * value, and typed lookup.
 */
using System.Collections.Generic;

namespace FastOSAPIUtility.IO
{
    public class StaticCache
    {
        public static Dictionary<string, object> ActiveCache = new Dictionary<string, object>();

        /// <summary>
        /// 清空缓存
        /// </summary>
        public static void ClearActiveCache()
        {
            // This assigns a fresh dictionary instead of clearing, so a reference to ActiveCache
            // taken earlier keeps the old entries.
            ActiveCache = new Dictionary<string, object>();
        }

        /// <summary>
        /// 删除缓存中某项
        /// </summary>
        /// <param name="Key"></param>
        public static void ClearActiveCache(string Key)
        {
            if (ActiveCache.ContainsKey(Key))
            {
                ActiveCache.Remove(Key);
            }
        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static T Set<T>(string key, T value)
        {
            if (ActiveCache.ContainsKey(key))
            {
                ActiveCache[key] = value;
                return value;
            }
            
            // A null key throws at ContainsKey above, before this try. Any exception from Add is
            // swallowed and the value is returned as if stored.
            try
            {
                ActiveCache.Add(key, value);
            }
            catch
            {
                return value;
            }

            return value;
        }

        /// <summary>
        /// 读取缓存
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Key"></param>
        /// <returns></returns>
        public static T GetActiveCache<T>(string Key)
        {
            if (ActiveCache.ContainsKey(Key))
            {
                // The cast throws InvalidCastException when the stored object is not a T, e.g. an
                // int stored and a string requested.
                return (T)ActiveCache[Key];
            }
            else
            {
                // A missing key gives default(T), i.e. null for reference types and 0 for numbers.
                return default(T);
            }
        }
    }


}

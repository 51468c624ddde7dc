/*
 * Wraps the process-wide default MemoryCache with typed get, add, remove, existence and
 * key-listing calls; each entry expires three days after it is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
namespace IxbeTec
{
    public class CacheHandler
    {
        private readonly ObjectCache Cache = MemoryCache.Default;
        public T Get<T>(string key) where T : class
        {
            try
            {
                // A missing key gives null, and an entry of another type is also returned as null.
                return (T)Cache[key];
            }
            catch (Exception)
            {
                return null;
            }
        }
        
        public void Add<T>(T objectToCache, string key) where T : class
        {
            // MemoryCache.Add keeps an existing entry, so adding under a key already in use
            // neither replaces the value nor resets its expiry.
            Cache.Add(key, objectToCache, DateTime.Now.AddDays(3));
        }
        
        public void Add(object objectToCache, string key)
        {
            Cache.Add(key, objectToCache, DateTime.Now.AddDays(3));
        }
        public void Clear(string key)
        {
            Cache.Remove(key);
        }
        public bool Exists(string key)
        {
            return Cache.Get(key) != null;
        }
        public List<string> GetAll()
        {
            return Cache.Select(keyValuePair => keyValuePair.Key).ToList();
        }
    }
}

/*
 * Keeps typed values on a WifObject's AssociatedData under a key made from the type's full name, a
 * '+' and a moniker, so that one host can hold several values of one type under different
 * monikers. Bind creates a value on first use, Get and Set go through the host's AssociatedDataGet
 * and AssociatedDataSet, and Unbind removes an entry and returns it.
 */
using System;
using System.Collections.Generic;

namespace Zalvevex.WIF
{    
    public static class AssociatedDataBinder
    {
        /// <summary>
        /// For T = System.String and moniker "x" the key is "System.String+x". An empty moniker
        /// gives "System.String+".
        /// </summary>
        private static string Key<T>(string moniker)
        {
            return typeof (T).FullName + '+' + moniker;
        }
        public static T Bind<T>(WifObject host, Func<T> ctor, string moniker)
        {
            if (moniker == null) moniker = string.Empty;
            string key = Key<T>(moniker);
            if (!host.AssociatedData.ContainsKey(key))
            {
                // With a null ctor a missing entry is not created, and the caller gets default(T).
                if (ctor != null) host.AssociatedData[key] = ctor();
                else return default(T);
            }
            return (T)host.AssociatedData[key];
        }
        public static T Get<T>(WifObject host,  string moniker)
        {
            if (moniker == null) moniker = string.Empty;
            string key = Key<T>(moniker);
            return (T)host.AssociatedDataGet(key);
        }
        public static T Get<T>(WifObject host)
        {
            return Get<T>(host, string.Empty);
        }
        public static T Set<T>(WifObject host, T value, string moniker)
        {
            if (moniker == null) moniker = string.Empty;
            string key = Key<T>(moniker);
            host.AssociatedDataSet(key, value);
            return value;
        }
        public static T Set<T>(WifObject host, T value)
        {
            return Set<T>(host, value, string.Empty);
        }
        public static T Bind<T>(WifObject host, Func<T> ctor)
        {
            return Bind(host, ctor, string.Empty);
        }
        public static T Unbind<T>(WifObject host, string moniker)
        {
            string key = Key<T>(moniker);
            T value = default(T);
            // A missing key returns default(T) and leaves the dictionary unchanged.
            if (host.AssociatedData.ContainsKey(key))
            {
                value = (T)host.AssociatedData[key];
                host.AssociatedData.Remove(key);
                return value;
            }
            return value;
        }
        public static T Unbind<T>(WifObject host)
        {
            return Unbind<T>(host, string.Empty);
        }
    }
}

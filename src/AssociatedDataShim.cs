/*
 * Keeps one value of type T per moniker in a WifObject's AssociatedData dictionary, keyed by T's
 * full name and the moniker. Bind returns the stored value or stores a new one built by the
 * factory; Unbind removes the entry and returns its value.
 */
using System;
using System.Collections.Generic;

namespace Zalvevex.WIF
{
    [Serializable]
    public class AssociatedDataShim<T>
    {
        /// <summary>
        /// Not serialized, so a deserialized shim has a default Value, which Bind treats as a
        /// missing entry and rebuilds.
        /// </summary>
        [NonSerialized]
        private readonly T _value;
        private AssociatedDataShim(T value)
        {
            _value = value;
        }

        public T Value { get { return _value; } }

        private static string Key(string moniker)
        {
            // For T = System.String and moniker "a" the key is "System.String+a".
            return (typeof(T).FullName + "+" + moniker);
        }

        public static T Bind(WifObject host, Func<T> ctor, string moniker)
        {
            if (moniker == null)
                moniker = string.Empty;
            var key = Key(moniker);
            if (host.AssociatedData.ContainsKey(key) &&
                (host.AssociatedData[key] as AssociatedDataShim<T>).Value == null)
            {
                host.AssociatedData.Remove(key); // try to correct
            }
            if (!host.AssociatedData.ContainsKey(key))
            {
                // With no factory nothing is stored, and default(T) is returned.
                if (ctor == null) return default(T);
                host.AssociatedData[key] = new AssociatedDataShim<T>(ctor());
            }
            return (host.AssociatedData[key] as AssociatedDataShim<T>).Value;
        }
        public static T Bind(WifObject host, Func<T> ctor)
        {
            return Bind(host, ctor, string.Empty);
        }
        public static T Unbind(WifObject host, string moniker)
        {
            var key = Key(moniker);
            AssociatedDataShim<T> obj = null;
            if (host.AssociatedData.ContainsKey(key))
            {
                obj = host.AssociatedData[key] as AssociatedDataShim<T>;
                host.AssociatedData.Remove(key);
            }
            if (obj != null) return obj.Value;
            return default(T);
        }
        public static T Unbind(WifObject host)
        {
            return Unbind(host, string.Empty);
        }
    }
}

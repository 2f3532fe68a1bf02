/*
 * A name/value store with thread-safe access in which names are lower-cased on the way in. The
 * private dictionary is touched only while holding _sync. The Get overloads differ in how they
 * fall back: plain null, a caller default, a string conversion, or a typed cast that returns the
 * default on failure. SetPrivate/GetPrivate keep values as the serializer's byte arrays, and
 * ToBinary/FromBinary do the same for the whole bag. Bulk Add overloads and the constructors copy
 * entries one at a time through Set, so the same lower-casing and empty-name rules apply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRen.NVR.Utilities
{
    [Serializable]
    public class BasicPropertyBag
    {
        /// <summary>
        /// Keys are lower-cased with ToLower before every insert, so "Port" and "PORT" address the
        /// same entry.
        /// </summary>
        Dictionary<string, object> _properties = new Dictionary<string, object>();
        object _sync = new object();
        public BasicPropertyBag()
        {
        }
        /// <summary>
        /// Copies another bag through Add, which reads its names and then each value one by one.
        /// </summary>
        public BasicPropertyBag( BasicPropertyBag properties )
        {
            Add(properties);
        }
        public BasicPropertyBag( Dictionary<string, string> dictionary )
        {
            Add(dictionary);
        }
        public BasicPropertyBag( Dictionary<string, object> dictionary )
        {
            Add(dictionary);
        }
        /// <summary>
        /// Called before locking in most members so that the lock statement has a non-null object
        /// even when the field was left null.
        /// </summary>
        void _CreateSyncObject()
        {
            if ( _sync == null )
            {
                _sync = new object();
            }
        }
        public void Clear()
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                _properties.Clear();
            }
        }
        public int Count()
        {
            int count = 0;
            _CreateSyncObject();
            lock ( _sync )
            {
                count = _properties.Count;
            }
            return count;
        }
        public void Set( string property_name, object data )
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                // Null or empty names are ignored rather than stored.
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    // ToLower uses the current culture, so the stored key for non-ASCII letters
                    // can depend on the machine's culture settings.
                    _properties[property_name.ToLower()] = data;
                }
            }
        }
        /// <summary>
        /// Only overwrites an entry that already exists and never creates one; returns false for a
        /// missing, null or empty name.
        /// </summary>
        public bool SetIfExists( string property_name, object data )
        {
            bool exists = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    exists = _properties.ContainsKey(property_name.ToLower());
                    if ( exists )
                    {
                        _properties[property_name.ToLower()] = data;
                    }
                }
            }
            return exists;
        }
        /// <summary>
        /// Stores the serializer's byte-array form of data under the name; GetPrivate reads it back
        /// and only attempts conversion on values stored as byte[].
        /// </summary>
        public void SetPrivate( string property_name, object data )
        {
            ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
            Set(property_name, serialize.ToArray(data));
        }
        public object Get( string property_name )
        {
            object data = null;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    bool exists = _properties.ContainsKey(property_name.ToLower());
                    if ( exists )
                    {
                        data = _properties[property_name.ToLower()];
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// A stored null is returned as null here, not replaced by default_value; default_value
        /// only covers a missing, null or empty name.
        /// </summary>
        public object Get( string property_name, object default_value )
        {
            object data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    bool exists = _properties.ContainsKey(property_name.ToLower());
                    if ( exists )
                    {
                        data = _properties[property_name.ToLower()];
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Falls back to default_value both when the name is missing and when the stored value is
        /// null; otherwise returns the value's ToString.
        /// </summary>
        public string GetAsString( string property_name, string default_value )
        {
            string data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    bool exists = _properties.ContainsKey(property_name.ToLower());
                    if ( exists )
                    {
                        if ( _properties[property_name.ToLower()] != null )
                        {
                            data = _properties[property_name.ToLower()].ToString();
                        }
                    }
                }
            }
            return data;
        }
        public T Get<T>( string property_name, T default_value )
        {
            T data = default_value;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrEmpty(property_name) )
                {
                    bool exists = _properties.ContainsKey(property_name.ToLower());
                    if ( exists )
                    {
                        try
                        {
                            // This is an unboxing or reference cast, not a conversion: a boxed int
                            // read through Get<long> throws InvalidCastException, which is
                            // swallowed, so default_value comes back. A stored null read with a
                            // value type T also ends in the catch and yields default_value.
                            data = (T)_properties[property_name.ToLower()];
                        }
                        catch( Exception )
                        {
                        }
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// Replaces every occurrence of find in each string-valued entry using a case-sensitive
        /// match, and leaves non-string values alone. For example, with find "old" and replace
        /// "new", "old/old" becomes "new/new". Returns true if at least one entry changed.
        /// </summary>
        public bool ReplaceIfString( string find, string replace )
        {
            bool replaced = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                // Iterates over a copied key list because the loop writes back into the
                // dictionary.
                List<string> names = _properties.Keys.ToList();
                foreach ( string key in names )
                {
                    if ( _properties[key] is string )
                    {
                        if ( ((string)_properties[key]).Contains(find) )
                        {
                            _properties[key] = ((string)_properties[key]).Replace(find, replace);
                            replaced = true;
                        }
                    }
                }
            }
            return replaced;
        }
        public T GetPrivate<T>( string property_name, T default_value )
        {
            T data = default_value;
            // Get runs first and calls _CreateSyncObject, which is why the lock below can use
            // _sync without calling it again.
            object obj = Get(property_name);
            lock ( _sync )
            {
                if ( obj != null )
                {
                    // Only an exact byte[] is deserialized; any other stored type, or any
                    // exception from FromArray or the cast, leaves default_value.
                    if ( obj.GetType() == typeof(byte[]) )
                    {
                        try
                        {
                            ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
                            data = (T)serialize.FromArray((byte[])obj);
                        }
                        catch ( Exception )
                        {
                        }
                    }
                }
            }
            return data;
        }
        /// <summary>
        /// property_name must not be null here, because ToLower is called without the empty check
        /// that Set and Get make. A name holding a null value still counts as existing; ValueExists
        /// tells the two apart.
        /// </summary>
        public bool Exists( string property_name )
        {
            bool exists = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                exists = _properties.ContainsKey(property_name.ToLower());
            }
            return exists;
        }
        public bool ValueExists( string property_name )
        {
            // Exists has already created _sync, so the lock here can follow without calling
            // _CreateSyncObject.
            bool exists = Exists(property_name);
            lock ( _sync )
            {
                if ( exists )
                {
                    exists = this._properties[property_name.ToLower()] != null;
                }
            }
            return exists;
        }
        /// <summary>
        /// A missing name is ignored by Dictionary.Remove; a null name throws from ToLower.
        /// </summary>
        public void Remove( string property_name )
        {
            _CreateSyncObject();
            lock ( _sync )
            {
                _properties.Remove(property_name.ToLower());
            }
        }
        /// <summary>
        /// Returns a new list of the stored lower-cased names, so callers can iterate it without
        /// holding the lock.
        /// </summary>
        public List<string> GetNames()
        {
            List<string> names = new List<string>();
            _CreateSyncObject();
            lock ( _sync )
            {
                foreach ( string key in _properties.Keys )
                {
                    names.Add(key);
                }
            }
            return names;
        }
        /// <summary>
        /// Does a case-sensitive substring search against the lower-cased names, so text containing
        /// upper-case letters matches nothing; blank text returns false.
        /// </summary>
        public bool NameContains( string text )
        {
            bool contains = false;
            _CreateSyncObject();
            lock ( _sync )
            {
                if ( !string.IsNullOrWhiteSpace(text) )
                {
                    foreach ( string key in _properties.Keys )
                    {
                        if ( !string.IsNullOrWhiteSpace(key) )
                        {
                            contains = key.Contains(text);
                            if ( contains )
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return contains;
        }
        public void Add( BasicPropertyBag properties )
        {
            List<string> names = properties.GetNames();
            foreach ( string key in names )
            {
                Set(key, properties.Get(key));
            }
        }
        /// <summary>
        /// With overwrite false, entries already present here keep their values and only names not
        /// yet present are copied.
        /// </summary>
        public void Add( BasicPropertyBag properties, bool overwrite )
        {
            List<string> names = properties.GetNames();
            foreach ( string key in names )
            {
                if ( overwrite )
                {
                    Set(key, properties.Get(key));
                }
                else
                {
                    if ( !Exists(key) )
                    {
                        Set(key, properties.Get(key));
                    }
                }
            }
        }
        /// <summary>
        /// Keys that differ only in case collapse into one lower-cased entry; for
        /// {"Port":"1","PORT":"2"} the pair enumerated last wins.
        /// </summary>
        public void Add( Dictionary<string, string> dictionary )
        {
            foreach ( KeyValuePair<string, string> kvp in dictionary )
            {
                Set(kvp.Key, kvp.Value);
            }
        }
        public void Add( Dictionary<string, object> dictionary )
        {
            foreach ( KeyValuePair<string, object> kvp in dictionary )
            {
                Set(kvp.Key, kvp.Value);
            }
        }
        public override string ToString()
        {
            string text = _ToString(" : ", Environment.NewLine);
            return text;
        }
        public string ToString( string delimiter, string line_seperator )
        {
            string text = _ToString(delimiter, line_seperator);
            return text;
        }
        /// <summary>
        /// Builds name, delimiter, value pairs joined by line_seperator, showing null values as
        /// empty text. For a bag holding a = 1 and b = null, ToString() gives "a : 1", a newline,
        /// then "b : ". Each value is read with its own Get, so the result is not one atomic
        /// snapshot.
        /// </summary>
        string _ToString( string delimiter, string line_seperator )
        {
            string text = string.Empty;
            List<string> names = GetNames();
            foreach ( string key in names )
            {
                if ( !string.IsNullOrEmpty(text) )
                {
                    text += line_seperator;
                }
                text += key + delimiter + (this.Get(key) ?? string.Empty).ToString();
            }
            return text;
        }
        public byte[] ToBinary()
        {
            byte[] data = new byte[0];
            ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
            _CreateSyncObject();
            lock ( _sync )
            {
                // Serializes the whole bag under the lock, so no write through the bag's methods
                // can change the dictionary during serialization.
                data = serialize.ToArray(this);
            }
            return data;
        }
        public static BasicPropertyBag FromBinary( byte[] data )
        {
            ValriRen.Utilities.XML.Binary.Serialize serialize = new ValriRen.Utilities.XML.Binary.Serialize();
            // The as cast yields null when the bytes deserialize to something other than a
            // BasicPropertyBag.
            BasicPropertyBag bag = serialize.FromArray(data) as BasicPropertyBag;
            return bag;
        }
    }
}

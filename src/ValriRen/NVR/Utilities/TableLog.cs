/*
 * Keeps named tables of entry/value pairs in a two-level dictionary guarded by one lock. Add and
 * Increment create a table on first use. Clear empties tables but keeps their names, and no member
 * removes a table itself. Readers return copies: text, a dictionary of ToString values, a shallow
 * dictionary copy, or, through GetFirst, the first value that casts to the requested type across
 * all tables.
 */
using System;
using System.Collections.Generic;
namespace ValriRen.NVR.Utilities
{
    public class TableLog
    {
        Dictionary<string, Dictionary<string, object>> _table_log = new Dictionary<string, Dictionary<string, object>>();
        object _sync = new object();
        /// <summary>
        /// Empties every table but keeps every name, so GetNames still lists the tables afterwards.
        /// </summary>
        public void Clear()
        {
            foreach ( string key in GetNames() )
            {
                Clear(key);
            }
        }
        public void Clear( string name )
        {
            lock ( _sync )
            {
                if ( _table_log.ContainsKey(name) )
                {
                    _table_log[name] = new Dictionary<string, object>();
                }
            }
        }
        public void Add( string name, string entry, object data )
        {
            // Null or empty table or entry names are ignored; an existing entry is overwritten.
            if ( !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(entry) )
            {
                lock ( _sync )
                {
                    if ( !_table_log.ContainsKey(name) )
                    {
                        _table_log[name] = new Dictionary<string, object>();
                    }
                    _table_log[name][entry] = data;
                }
            }
        }
        public void Increment( string name, string entry )
        {
            if ( !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(entry) )
            {
                lock ( _sync )
                {
                    if ( !_table_log.ContainsKey(name) )
                    {
                        _table_log[name] = new Dictionary<string, object>();
                    }
                    if ( !_table_log[name].ContainsKey(entry) )
                    {
                        // A new counter starts as a boxed ulong 0 and becomes 1 on this call; the
                        // next call makes it 2.
                        _table_log[name][entry] = (ulong)0;
                    }
                    // The stored value must be a boxed ulong: a value that Add stored as another
                    // type, such as an int, makes this unboxing cast throw InvalidCastException.
                    _table_log[name][entry] = (ulong)_table_log[name][entry] + 1;
                }
            }
        }
        public void Remove( string name, string entry )
        {
            if ( !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(entry) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey(name) )
                    {
                        if ( _table_log.ContainsKey(name) )
                        {
                            // Dictionary.Remove ignores a missing entry, so removing from an
                            // absent table or an absent entry does nothing.
                            _table_log[name].Remove(entry);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Formats one "entry : value" line per non-null value; an unknown or empty table name
        /// gives an empty string.
        /// </summary>
        public string GetAsString( string name )
        {
            string text = string.Empty;
            if ( !string.IsNullOrEmpty(name) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey(name) )
                    {
                        foreach ( string key in _table_log[name].Keys )
                        {
                            if ( _table_log[name][key] != null )
                            {
                                if ( !string.IsNullOrEmpty(text) )
                                {
                                    text += Environment.NewLine;
                                }
                                text += key + " : " + _table_log[name][key].ToString();
                            }
                        }
                    }
                }
            }
            return text;
        }
        public Dictionary<string, string> GetAsDictionaryToString( string name )
        {
            Dictionary<string, string> text = new Dictionary<string, string>();
            if ( !string.IsNullOrEmpty(name) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey(name) )
                    {
                        foreach ( string key in _table_log[name].Keys )
                        {
                            if ( _table_log[name][key] != null )
                            {
                                // Null values are skipped, so they are absent from the result
                                // rather than mapped to null.
                                text[key] = _table_log[name][key].ToString();
                            }
                        }
                    }
                }
            }
            return text;
        }
        public Dictionary<string, object> GetAsDictionary( string name )
        {
            Dictionary<string, object> text = new Dictionary<string, object>();
            if ( !string.IsNullOrEmpty(name) )
            {
                lock ( _sync )
                {
                    if ( _table_log.ContainsKey(name) )
                    {
                        foreach ( string key in _table_log[name].Keys )
                        {
                            if ( _table_log[name][key] != null )
                            {
                                // A shallow copy: the dictionary is new, but its values are the
                                // same object references held in the table.
                                text[key] = _table_log[name][key];
                            }
                        }
                    }
                }
            }
            return text;
        }
        public List<string> GetNames()
        {
            List<string> names = new List<string>();
            lock ( _sync )
            {
                foreach ( string key in _table_log.Keys )
                {
                    names.Add(key);
                }
            }
            return names;
        }
        /// <summary>
        /// Searches the tables in the order GetNames lists them and returns the first value that
        /// casts to T. A value that fails the cast leaves found false, so the search moves on to
        /// later tables. When none succeed, obj is default(T) and the method returns false.
        /// </summary>
        public bool GetFirst<T>( string entry, out T obj )
        {
            bool found = false;
            obj = default(T);
            if ( !string.IsNullOrEmpty(entry) )
            {
                // Table names are read before the lock is taken; each table's entries are then
                // looked up inside it.
                List<string> names = GetNames();
                lock ( _sync )
                {
                    foreach ( string key in names )
                    {
                        if ( _table_log[key].ContainsKey(entry) )
                        {
                            try
                            {
                                obj = (T)_table_log[key][entry];
                                found = true;
                            }
                            catch ( Exception )
                            {
                                obj = default(T);
                            }
                        }
                        if ( found )
                        {
                            break;
                        }
                    }
                    
                }
            }
            return found;
        }
    }
}

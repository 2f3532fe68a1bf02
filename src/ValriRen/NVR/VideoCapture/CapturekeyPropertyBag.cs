/*
 * Stores values per section and per image key in a two-level map: the section string picks a
 * BasicPropertyBag, and the integer key, as its decimal string, is the key inside that bag. Every
 * method takes the same lock, so threads share one consistent map. A section is created by its
 * first Set and dropped whole by Remove(section).
 */
using ValriRen.NVR.Utilities;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoCapture
{
    public class CapturekeyPropertyBag
    {
        /// <summary>
        /// Maps a section name to its bag; a section has no entry until a value is first set in it.
        /// </summary>
        Dictionary<string, BasicPropertyBag> _properties = new Dictionary<string, BasicPropertyBag>();
        private object _sync = new object();

        public void Set(string section, int image_key, object data)
        {
            lock (_sync)
            {
                if (!_properties.ContainsKey(section))
                    _properties[section] = new BasicPropertyBag();

                _properties[section].Set(image_key.ToString(), data);

            }
        }

        /// <summary>
        /// Returns default_value when the section is missing, and passes the same default to the
        /// inner bag for a missing key.
        /// </summary>
        public T Get<T>(string section, int image_key, T default_value)
        {
            T property = default_value;
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                {
                    property = _properties[section].Get<T>(image_key.ToString(), default_value);
                }
            }
            return property;

        }

        public bool Exists(string section, int image_key)
        {
            bool property = false;
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                {
                    property = _properties[section].Exists(image_key.ToString());
                }
            }
            return property;
        }

        public bool Exists(string section)
        {
            bool property = false;
            lock (_sync)
            {
                property = _properties.ContainsKey(section);
            }
            return property;
        }

        /// <summary>
        /// Leaves the section in place even when its bag is now empty, so Exists(section) still
        /// returns true.
        /// </summary>
        public void Remove(string section, int image_key)
        {
            lock (_sync)
            {
                if (_properties.ContainsKey(section))
                {
                    _properties[section].Remove(image_key.ToString());
                }
            }
        }

        public void Remove(string section)
        {
            lock (_sync)
            {
                _properties.Remove(section);
            }
        }


    }
}

/*
 * Copies objects to and from XML with XmlSerializer and to and from bytes with BinaryFormatter,
 * using files, strings or memory. Every load and save catches all exceptions and returns null,
 * default or false, so the caller never learns why a call failed. Only the XML CloneObject and the
 * binary ToArray let exceptions through. Data written by one class cannot be read by the other,
 * because their formats differ.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace ValriRen.Utilities.XML
{
    /// <summary>
    /// XmlSerializer round trips to files and strings. Reads give null (default) on failure, writes
    /// false.
    /// </summary>
    public class Serialize
    {
        /// <summary>
        /// The serializer is built for T, so the root element of the file must match T's XML name.
        /// A missing file, a read error or a mismatch all come back the same way, as default(T).
        /// </summary>
        public T FromDisk<T>(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
                }
            }
            catch (Exception)
            {
                return default(T);
            }
        }

        /// <summary>
        /// Serializes by the runtime type of data, so a derived instance is written with its own
        /// members. A null data throws at GetType and is reported as false. FileMode.Create
        /// replaces an existing file.
        /// </summary>
        public bool ToDisk(string filename, object data)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.Write))
                {
                    new XmlSerializer(data.GetType()).Serialize(fs, data);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object FromString(string xml, Type type)
        {
            try
            {
                using (StringReader reader = new StringReader(xml))
                {
                    return new XmlSerializer(type).Deserialize(reader);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool ToString(out string xml, object data)
        {
            // An out parameter must be assigned on every path. xml takes the writer's text only
            // after Serialize completes, so a failure leaves it empty rather than partial.
            xml = string.Empty;
            try
            {
                using (StringWriter writer = new StringWriter())
                {
                    new XmlSerializer(data.GetType()).Serialize(writer, data);
                    xml = writer.ToString();
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Makes a deep copy by writing to memory as XML and reading the result back. Only what
        /// XmlSerializer writes survives the copy. The serializer uses typeof(T), not the runtime
        /// type, and any exception propagates.
        /// </summary>
        public T CloneObject<T>(T data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(ms, data);
                // Reading starts at the current position, which is the end of the stream after
                // writing.
                ms.Position = 0;
                return (T)serializer.Deserialize(ms);
            }
        }
    }
}

namespace ValriRen.Utilities.XML.Binary
{
    using System.Runtime.Serialization.Formatters.Binary;

    /// <summary>
    /// BinaryFormatter round trips to byte arrays and files. Reads give null on failure, writes
    /// false.
    /// </summary>
    public class Serialize
    {
        public byte[] ToArray(object data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, data);
                return ms.ToArray();
            }
        }

        public object FromArray(byte[] data)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(data))
                {
                    return new BinaryFormatter().Deserialize(ms);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// An existing file is replaced only when overwrite is true.
        /// </summary>
        public bool ToDisk(string filename, object data, bool overwrite)
        {
            try
            {
                // CreateNew throws when the file exists, and the catch turns that into false.
                using (FileStream fs = new FileStream(filename, overwrite ? FileMode.Create : FileMode.CreateNew, FileAccess.Write))
                {
                    new BinaryFormatter().Serialize(fs, data);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object FromDisk(string filename)
        {
            try
            {
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    return new BinaryFormatter().Deserialize(fs);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object CloneObject(object data)
        {
            // A failure while writing throws from ToArray. A failure while reading gives null.
            return FromArray(ToArray(data));
        }
    }
}

using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace EngineCore.Common.Serialization
{
    /// <summary>
    /// XML file form of T (XmlSerializer, root element named after T): called as
    /// IGameSerializable&lt;T&gt;.Deserialize(path), or as T.Deserialize(path) for classes
    /// derived from it.
    /// </summary>
    public class IGameSerializable<T>
    {
        /// <summary>
        /// Reads the file; on a missing or invalid file logs and returns default(T).
        /// </summary>
        public static T Deserialize(string path)
        {
            return Deserialize(path, file => file);
        }

        /// <summary>
        /// Writes the object to the file; a failure is logged.
        /// </summary>
        public static void Serialize(T obj, string path)
        {
            Serialize(obj, path, file => file);
        }

        /// <summary>
        /// Reads the document through the stream that wrap puts over the file (the binary form's
        /// gzip); on a missing or invalid file logs and returns default(T).
        /// </summary>
        internal static T Deserialize(string path, Func<Stream, Stream> wrap)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // No external DTDs or entities are fetched.
                settings.XmlResolver = null;
                using (Stream file = wrap(File.OpenRead(path)))
                using (XmlReader reader = XmlReader.Create(file, settings))
                {
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load " + typeof(T).Name + " from '" + path + "'");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());
                return default(T);
            }
        }

        /// <summary>
        /// Writes the document through the stream that wrap puts over the file; a failure is logged.
        /// </summary>
        internal static void Serialize(T obj, string path, Func<Stream, Stream> wrap)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(wrap(File.Create(path))))
                {
                    new XmlSerializer(typeof(T)).Serialize(writer, obj);
                }
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't save " + typeof(T).Name + " to '" + path + "'");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());
            }
        }
    }
}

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
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                // No external DTDs or entities are fetched.
                settings.XmlResolver = null;
                using (XmlReader reader = XmlReader.Create(path, settings))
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
        /// Writes the object to the file; a failure is logged.
        /// </summary>
        public static void Serialize(T obj, string path)
        {
            try
            {
                using (StreamWriter writer = new StreamWriter(path))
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

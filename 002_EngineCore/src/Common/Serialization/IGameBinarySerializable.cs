using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;

namespace EngineCore.Common.Serialization
{
    /// <summary>
    /// Binary file form of T: its XmlSerializer document, gzip-compressed (BinaryFormatter is
    /// gone from .NET). Called as IGameBinarySerializable&lt;T&gt;.Deserialize(path).
    /// </summary>
    public class IGameBinarySerializable<T>
    {
        /// <summary>
        /// Reads the file; on a missing or invalid file logs and returns default(T).
        /// </summary>
        public static T Deserialize(string path)
        {
            try
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.XmlResolver = null;
                using (FileStream file = File.OpenRead(path))
                using (GZipStream zip = new GZipStream(file, CompressionMode.Decompress))
                using (XmlReader reader = XmlReader.Create(zip, settings))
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
                using (FileStream file = File.Create(path))
                using (GZipStream zip = new GZipStream(file, CompressionLevel.Optimal))
                {
                    new XmlSerializer(typeof(T)).Serialize(zip, obj);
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

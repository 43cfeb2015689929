using System.IO.Compression;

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
            return IGameSerializable<T>.Deserialize(path, file => new GZipStream(file, CompressionMode.Decompress));
        }

        /// <summary>
        /// Writes the object to the file; a failure is logged.
        /// </summary>
        public static void Serialize(T obj, string path)
        {
            IGameSerializable<T>.Serialize(obj, path, file => new GZipStream(file, CompressionLevel.Optimal));
        }
    }
}

/*
 * Keeps an ordered list of materials and saves or loads it as XML through XmlSerializer. The list
 * is exposed to the serializer through the XmlMaterials wrapper, since IMaterial is abstract.
 * Deserialize reads a file, then calls Initialize so every loaded material gets the game and this
 * manager. Update then runs each frame, and lookups by index or name read the same list. Save and
 * load log the two caught exception types and do not rethrow them.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Serialization;
namespace EngineCore.Rendering.Materials
{
    public class MaterialManager
    {
        /// <summary>
        /// Not serialized itself: XmlMaterials shows it to XmlSerializer, wrapping each item in
        /// AbstractXmlSerializer&lt;IMaterial&gt; because the element type is abstract.
        /// </summary>
        [XmlIgnore]
        public List<IMaterial> Materials
        {
            get { return m_materials; }
        }
        [XmlArray("Materials"), XmlArrayItem("Material")]
        public AbstractXmlList<IMaterial> XmlMaterials { get { return new AbstractXmlList<IMaterial>(m_materials); } }

        /// <summary>
        /// Runs in list order and passes this manager to each material; Deserialize calls it right
        /// after a successful read.
        /// </summary>
        public void Initialize(Game game)
        {
            foreach (IMaterial material in m_materials)
                material.Initialize(game, this);
        }
        public void Update(float delta)
        {
            // The count is read once, so a material added during an Update call is first updated
            // on the next call.
            int numMaterials = m_materials.Count;
            for (int i = 0; i < numMaterials; i++)
            {
                m_materials[i].Update(delta);
            }
        }



        /// <summary>
        /// Only FileNotFoundException and InvalidOperationException are caught and logged;
        /// XmlSerializer reports serialization errors as InvalidOperationException, and other
        /// exceptions propagate to the caller.
        /// </summary>
        public static void Serialize(MaterialManager manager, string path)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MaterialManager));
                using TextWriter textWriter = new StreamWriter(path);
                serializer.Serialize(textWriter, manager);
                textWriter.Close();
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                GameLog.WriteLine(LogLevel.Error, "Save Failed.");
                GameLog.WriteLine(LogLevel.Error, fileNotFoundException.ToString());
            }
            catch (InvalidOperationException invalidOperationException)
            {
                GameLog.WriteLine(LogLevel.Error, "Save Failed.");
                GameLog.WriteLine(LogLevel.Error, invalidOperationException.ToString());
            }
        }
        public static MaterialManager Deserialize(string path, Game game)
        {
            MaterialManager materialManager = null;
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(MaterialManager));
                using TextReader textReader = new StreamReader(path);
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A null resolver keeps the reader from fetching external resources that the XML
                // refers to.
                readerSettings.XmlResolver = null;
                using XmlReader xmlReader = XmlReader.Create(textReader, readerSettings);
                materialManager = (MaterialManager)deserializer.Deserialize(xmlReader);
                xmlReader.Close();
                textReader.Close();
                // Reached only after the XML was read into an object, so Initialize is never
                // called on a null manager.
                materialManager.Initialize(game);
            }
            catch (FileNotFoundException fileNotFoundException)
            {
                GameLog.WriteLine(LogLevel.Error, "Load Failed.");
                GameLog.WriteLine(LogLevel.Error, fileNotFoundException.ToString());
            }
            catch (InvalidOperationException invalidOperationException)
            {
                GameLog.WriteLine(LogLevel.Error, "Load Failed.");
                GameLog.WriteLine(LogLevel.Error, invalidOperationException.ToString());
            }
            // Null when the file was missing or the XML could not be read before assignment;
            // callers must check.
            return materialManager;
        }
        public IMaterial GetMaterialByIndex(int index)
        {
            // There is no bounds check here; an index outside 0..Count-1 makes the List indexer
            // throw ArgumentOutOfRangeException.
            return m_materials[index];
        }
        public IMaterial GetMaterialByName(string name)
        {
            // A linear search with an exact, case-sensitive match; with duplicate names the first
            // in the list wins, and an unknown name gives null.
            foreach (IMaterial mat in m_materials)
            {
                if (mat.Name == name)
                {
                    return mat;
                }
            }
            return null;
        }
        private List<IMaterial> m_materials = new List<IMaterial>();

    }
}

using System.Collections.Generic;
using System.Xml.Serialization;
using EngineCore.Common.Serialization;

namespace EngineCore.Common.Localization
{
    /// <summary>
    /// String table read from XML: &lt;LocalizationManager&gt;&lt;String ID="..."&gt;text&lt;/String&gt;...
    /// </summary>
    public class LocalizationManager
    {
        private List<LocalizedString> m_strings = new List<LocalizedString>();
        private Dictionary<string, string> m_table;

        /// <summary>
        /// The table in use.
        /// </summary>
        public static LocalizationManager CurrentLocalization { get; set; }

        /// <summary>
        /// Entries as read from the file.
        /// </summary>
        [XmlElement("String")]
        public List<LocalizedString> Strings
        {
            get { return m_strings; }
        }

        /// <summary>
        /// Reads the table; null (logged) on failure.
        /// </summary>
        public static LocalizationManager Deserialize(string path)
        {
            return IGameSerializable<LocalizationManager>.Deserialize(path);
        }

        /// <summary>
        /// The text for the ID; the ID itself when the table has none.
        /// </summary>
        public string GetStringById(string id)
        {
            if (m_table == null)
            {
                m_table = new Dictionary<string, string>();
                foreach (LocalizedString entry in m_strings)
                    m_table[entry.ID ?? ""] = entry.Value ?? "";
            }
            string text;
            return id != null && m_table.TryGetValue(id, out text) ? text : id;
        }
    }

    /// <summary>
    /// One entry of the string table.
    /// </summary>
    public class LocalizedString
    {
        [XmlAttribute("ID")]
        public string ID { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}

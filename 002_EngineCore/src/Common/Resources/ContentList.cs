using System.Collections.Generic;
using System.Xml.Serialization;
using EngineCore.Common.Serialization;

namespace EngineCore.Common.Resources
{
    /// <summary>
    /// List of content items read from an XML file (ContentList.Deserialize(path)).
    /// </summary>
    public class ContentList : IGameSerializable<ContentList>
    {
        private List<ContentItem> m_items = new List<ContentItem>();

        [XmlElement("Item")]
        public List<ContentItem> Items
        {
            get { return m_items; }
        }
    }
}

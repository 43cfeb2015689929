/*
 * XML-bound mission screen settings: a scroll time and a list of monster-count descriptions, each
 * read from attributes of a Description element inside CountDescriptions.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.GUI
{
    /// <summary>
    /// Pairs a text ID with the minimum monster count it applies to.
    /// </summary>
    public class MonstersCountDescription
    {
        [XmlAttribute("DescriptionID")]
        public string DescriptionID {get; set;}

        [XmlAttribute("MinCount")]
        public int MinCount {get; set;}
    }

    public class MissionScreenSettings
    {
        [XmlElement("ScrollTime")]
        public float ScrollTime { get; set; }

        [XmlArray("CountDescriptions")]
        [XmlArrayItem("Description")]
        public List<MonstersCountDescription> CountDescriptions
        {
            get { return m_countDescriptions; }
            set { m_countDescriptions = value; }
        }

        /// <summary>
        /// Initialized inline, so a newly constructed instance has an empty list rather than null.
        /// </summary>
        private List<MonstersCountDescription> m_countDescriptions = new List<MonstersCountDescription>();    
    }
}

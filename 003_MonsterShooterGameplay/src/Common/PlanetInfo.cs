/*
 * Holds one planet's settings as read by XmlSerializer: a level index range, a node name, a
 * description ID, an animation name and speed, and a zoom. Each property maps to an XML element of
 * the same name.
 */
using System.Xml.Serialization;
using EngineCore.Common;

namespace MonsterShooter.Gameplay.Common
{
    public class PlanetInfo
    {
        [XmlElement("StartLevelIndex")]
        public int StartLevelIndex { get; set; }

        [XmlElement("EndLevelIndex")]
        public int EndLevelIndex { get; set; }
        [XmlElement("PlanetNodeName")]
        public string PlanetNodeName { get; set; }
        [XmlElement("PlanetDescriptionID")]
        public string PlanetDescriptionID { get; set; }
        [XmlElement("AnimationName")]
        public string AnimationName { get; set; }
        [XmlElement("AnimationSpeed")]
        public float AnimationSpeed { get; set; }
        [XmlElement("Zoom")]
        public float Zoom { get; set; }
    }
}

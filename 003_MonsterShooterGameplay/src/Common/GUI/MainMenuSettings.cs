/*
 * XML-bound main menu button layout: the top position, the spacing, minimum and maximum button
 * sizes, a radius pair, and a font scale pair. The fields follow the same min/max-plus-radius
 * shape as GameToolbarSettings. The class itself stores the values and interpolates nothing.
 */
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class MainMenuSettings
    {
        [XmlElement("ButtonsTop")]
        public int ButtonsTop { get; set; }

        [XmlElement("ButtonsSpacing")]
        public int ButtonsSpacing { get; set; }

        [XmlElement("ButtonsWidthMin")]
        public int ButtonsWidthMin { get; set; }

        [XmlElement("ButtonsHeightMin")]
        public int ButtonsHeightMin { get; set; }

        [XmlElement("ButtonsWidthMax")]
        public int ButtonsWidthMax { get; set; }

        [XmlElement("ButtonsHeightMax")]
        public int ButtonsHeightMax { get; set; }

        [XmlElement("RadiusMin")]
        public int RadiusMin { get; set; }

        [XmlElement("RadiusMax")]
        public int RadiusMax { get; set; }

        [XmlElement("FontScaleMin")]
        public float FontScaleMin { get; set; }

        [XmlElement("FontScaleMax")]
        public float FontScaleMax { get; set; }
    }
}

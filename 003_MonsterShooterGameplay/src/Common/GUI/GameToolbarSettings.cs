/*
 * XML-bound toolbar geometry: the position count, bottom offset, spacing, and min/max slot sizes.
 * RadiusMin and RadiusMax set the pointer distances at which GameToolbar.UpdateLayout(int,int)
 * uses full size and minimum size. Sizes scale linearly between those two distances.
 */
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class GameToolbarSettings
    {
        [XmlElement("MaxSlots")]
        public int MaxSlots { get; set; }

        [XmlElement("ToolbarBottomOffset")]
        public int ToolbarBottomOffset { get; set; }

        [XmlElement("Spacing")]
        public int Spacing { get; set; }

        [XmlElement("WidthMin")]
        public int WidthMin { get; set; }

        [XmlElement("WidthMax")]
        public int WidthMax { get; set; }

        [XmlElement("HeightMin")]
        public int HeightMin { get; set; }

        [XmlElement("HeightMax")]
        public int HeightMax { get; set; }

        [XmlElement("RadiusMin")]
        public int RadiusMin { get; set; }

        [XmlElement("RadiusMax")]
        public int RadiusMax { get; set; }
    }
}

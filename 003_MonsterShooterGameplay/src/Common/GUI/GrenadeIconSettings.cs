/*
 * XML-bound layout for grenade icons: the icon size, a vertical offset, and three texture paths.
 * Each path has a matching texture property marked XmlIgnore. Deserialization therefore leaves the
 * textures unset, and they must be assigned after loading before the icons can be drawn.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Graphics;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class GrenadeIconSettings
    {
        [XmlElement("IconWidth")]
        public int IconWidth { get; set; }

        [XmlElement("IconHeight")]
        public int IconHeight { get; set; }

        [XmlElement("OffsetY")]
        public float OffsetY { get; set; }

        [XmlElement("Grenade1IconPath")]
        public string Grenade1IconPath { get; set; }
        [XmlIgnore]
        public Texture2D Grenade1Icon { get; set; }

        [XmlElement("Grenade2IconPath")]
        public string Grenade2IconPath { get; set; }
        [XmlIgnore]
        public Texture2D Grenade2Icon { get; set; }

        [XmlElement("Grenade3IconPath")]
        public string Grenade3IconPath { get; set; }
        [XmlIgnore]
        public Texture2D Grenade3Icon { get; set; }
    }
}

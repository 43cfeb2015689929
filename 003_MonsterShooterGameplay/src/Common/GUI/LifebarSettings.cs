/*
 * XML-bound lifebar appearance: a texture path, the bar size, and separate enemy and player
 * colors. LifebarTexture is marked XmlIgnore, so loading the XML fills only the path. The texture
 * has to be assigned from it elsewhere before the bar can be drawn.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class LifebarSettings
    {
        [XmlElement("LifebarTexturePath")]
        public string LifebarTexturePath
        {
            get;
            set;
        }

        [XmlIgnore]
        public Texture2D LifebarTexture
        {
            get;
            set;
        }

        [XmlElement("LifebarWidth")]
        public int LifebarWidth
        {
            get;
            set;
        }

        [XmlElement("LifebarHeight")]
        public int LifebarHeight
        {
            get;
            set;
        }

        [XmlElement("EnemyLifebarColor")]
        public Color EnemyLifebarColor
        {
            get;
            set;
        }

        [XmlElement("PlayerLifebarColor")]
        public Color PlayerLifebarColor
        {
            get;
            set;
        }
    }
}

/*
 * Defines the XML shape of monster waves: a common base holds a list of monster IDs with counts,
 * timed waves add a WaveTime, and critical waves add a HealthPercent.
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common
{
    public class MonsterDescription
    {
        /// <summary>
        /// ID and Count are read as XML attributes of each MonsterDescription element, not as child
        /// elements.
        /// </summary>
        [XmlAttribute("ID")]
        public string ID { get; set; }
        [XmlAttribute("Count")]
        public int Count { get; set; }
    }
    public class IMonsterWaveDescription
    {
        [XmlArray("Monsters"), XmlArrayItem("MonsterDescription")]
        public List<MonsterDescription> Monsters
        {
            get { return m_monsters; }
            set { m_monsters = value; }
        }
        private List<MonsterDescription> m_monsters = new List<MonsterDescription>();
    }
    public class MonsterWaveDescription : IMonsterWaveDescription
    {
        [XmlElement("WaveTime")]
        public float WaveTime { get; set; }
    }
    public class CriticalMonsterWaveDescription : IMonsterWaveDescription
    {
        [XmlElement("HealthPercent")]
        public int HealthPercent { get; set; }
        /// <summary>
        /// IsSpawned is not read from XML and starts false, so it only reflects state set while the
        /// level runs.
        /// </summary>
        [XmlIgnore]
        public bool IsSpawned { get; set; }
    }
}

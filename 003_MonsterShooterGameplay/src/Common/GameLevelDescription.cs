/*
 * Holds per-level data read through XmlSerializer: audio IDs, the map path, spawn and base names,
 * camera angle and zoom limits, and economy and time bonus values. It also holds timed and
 * critical monster waves and the monster list shown in the GUI. Members marked XmlIgnore are not
 * in the file and are filled in at runtime. GameLevelStatistics is a separate set of integer
 * counters with no XML attributes.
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
    public class GameLevelDescription
    {
        [XmlElement("LevelBeginSoundID")]
        public string LevelBeginSoundID { get; set; }
        [XmlElement("LevelLoopSoundID")]
        public string LevelLoopSoundID { get; set; }
        [XmlElement("MapPath")]
        public string MapPath { get; set; }
        [XmlElement("TotalMonsters")]
        public int TotalMonsters { get; set; }
        [XmlElement("SpawnRadius")]
        public float SpawnRadius { get; set; }
        [XmlElement("PlayerUnitsSpawn")]
        public string PlayerUnitsSpawn { get; set; }
        [XmlElement("EnemyUnitsSpawn")]
        public string EnemyUnitsSpawn { get; set; }
        [XmlElement("PlayerBase")]
        public string PlayerBase { get; set; }
        [XmlElement("EnemyBase")]
        public string EnemyBase { get; set; }
        [XmlElement("CameraScrollNodeName")]
        public string CameraScrollNodeName { get; set; }
        [XmlElement("MinHorizontalAxisAngle")]
        public float MinHorizontalAxisAngle { get; set; }
        [XmlElement("MaxHorizontalAxisAngle")]
        public float MaxHorizontalAxisAngle { get; set; }
        [XmlElement("MinVerticalAxisAngle")]
        public float MinVerticalAxisAngle { get; set; }
        [XmlElement("MaxVerticalAxisAngle")]
        public float MaxVerticalAxisAngle { get; set; }
        [XmlElement("MinZoom")]
        public float MinZoom { get; set; }
        [XmlElement("MaxZoom")]
        public float MaxZoom { get; set; }
        [XmlElement("InitialCrystals")]
        public int InitialCrystals { get; set; }
        [XmlElement("MoneyOnWin")]
        public int MoneyOnWin { get; set; }
        [XmlElement("TimeBonusMoney")]
        public int TimeBonusMoney { get; set; }
        [XmlElement("StartTimeBonus")]
        public float StartTimeBonus { get; set; }
        [XmlElement("EndTimeBonus")]
        public float EndTimeBonus { get; set; }
        /// <summary>
        /// Without XmlArrayItem, each wave element is named after its type, MonsterWaveDescription.
        /// The list starts empty, so a level with no MonsterWaves element keeps an empty list
        /// rather than null.
        /// </summary>
        [XmlArray("MonsterWaves")]
        public List<MonsterWaveDescription> MonsterWaves
        {
            get { return m_monsterWaves; }
            set { m_monsterWaves = value; }
        }
        /// <summary>
        /// Critical waves are serialized the same way, with items named
        /// CriticalMonsterWaveDescription.
        /// </summary>
        [XmlArray("CriticalMonsterWaves")]
        public List<CriticalMonsterWaveDescription> CriticalMonsterWaves
        {
            get { return m_criticalMonsterWaves; }
            set { m_criticalMonsterWaves = value; }
        }
        [XmlElement("SpawnInterval")]
        public float SpawnInterval { get; set; }
        [XmlElement("LevelTime")]
        public float LevelTime { get; set; }
        /// <summary>
        /// GoldStars, MaxDifficultyLevel and PlayCount are skipped by the serializer and stay zero
        /// until runtime code sets them.
        /// </summary>
        [XmlIgnore]
        public int GoldStars { get; set; }
        [XmlIgnore]
        public int MaxDifficultyLevel { get; set; }
        /// <summary>
        /// Derived, not stored: true while PlayCount is 0 or 1, false from 2 on.
        /// </summary>
        [XmlIgnore]
        public bool PlayOnce { get { return PlayCount <= 1; } }
        [XmlIgnore]
        public int PlayCount { get; set; }

        [XmlElement("LevelTitleId")]
        public string LevelTitleId { get; set; }
        [XmlElement("LevelDescriptionId")]
        public string LevelDescriptionId { get; set; }

        /// <summary>
        /// Unlike the wave lists, this list sets its item element name explicitly to
        /// MonsterDescription.
        /// </summary>
        [XmlArray("GUIMonstersInfo"), XmlArrayItem("MonsterDescription")]
        public List<MonsterDescription> GUIMonstersInfo
        {
            get { return m_monstersDescription; }
            set { m_monstersDescription = value; }
        }

        /// <summary>
        /// The backing lists are created up front, so the getters return null only if a null is
        /// assigned.
        /// </summary>
        private List<MonsterWaveDescription> m_monsterWaves = new List<MonsterWaveDescription>();
        private List<CriticalMonsterWaveDescription> m_criticalMonsterWaves = new List<CriticalMonsterWaveDescription>();

        private List<MonsterDescription> m_monstersDescription = new List<MonsterDescription>();

        private List<string> m_unitsToUnlock = new List<string>();
    }
    /// <summary>
    /// Plain counters with no serialization attributes; all start at zero.
    /// </summary>
    public class GameLevelStatistics
    {
        public int AliensKilled{ get; set; }
        public int UnitsLost { get; set; }
        public int UnitsBuilt { get; set; }
        public int SoulsCollected { get; set; }
        public int SoulsSpawned { get; set; }
        public int AirstrikesUsed { get; set; }
        public int GrenadesThrowed { get; set; }
        public int LaserMarinesBuilt { get; set; }
        public int FlamethrowerMarinesBuilt { get; set; }
    }
}

using System;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    /// <summary>
    /// One bought upgrade, stored as two XML attributes.
    /// </summary>
    [Serializable]
    public class ProfileUpgradeData
    {
        [XmlAttribute("ID")]
        public Int32 ID { get; set; }

        /// <summary>
        /// The level reached by the upgrade with this ID.
        /// </summary>
        [XmlAttribute("CurrentLevel")]
        public Int32 CurrentLevel { get; set; }
    }
}

/*
 * Keeps per-level stars, play count and difficulty as XML attributes; GoldStars serializes under
 * the name Stars.
 */
using System;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    [Serializable]
    public class ProfileLevelStatisticData
    {
        [XmlAttribute("Stars")]
        public Int32 GoldStars { get; set; }

        [XmlAttribute("PlayCount")]
        public Int32 PlayCount { get; set; }

        [XmlAttribute("DifficultyLevel")]
        public Int32 DifficultyLevel { get; set; }
    }
}

using System;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    /// <summary>
    /// One toolbar slot; both fields are XML attributes.
    /// </summary>
    [Serializable]
    public class ProfileGameToolbarSlotData
    {
        /// <summary>
        /// Идентификатор юнита в игровой панели
        /// </summary>
        [XmlAttribute("UnitInfoTitleID")]
        public String UnitInfoTitleID { get; set; }

        /// <summary>
        /// Строка может быть удалена
        /// </summary>
        [XmlAttribute("CanRemove")]
        public Boolean CanRemove { get; set; }
    }
}

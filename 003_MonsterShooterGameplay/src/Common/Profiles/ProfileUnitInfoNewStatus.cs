using System;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    /// <summary>
    /// Per-unit flag for the menu; the unit is matched by UnitInfoTitleID.
    /// </summary>
    [Serializable]
    public class ProfileUnitInfoNewStatus
    {
        /// <summary>
        /// Идентификатор юнита в игровой панели
        /// </summary>
        [XmlAttribute("UnitInfoTitleID")]
        public String UnitInfoTitleID { get; set; }

        /// <summary>
        /// Признак новизны юнита
        /// </summary>
        [XmlAttribute("IsNew")]
        public Boolean IsNew { get; set; }
    }
}

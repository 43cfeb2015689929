/*
 * XML-bound HUD tuning values: the airstrike button's size, title string ID and recharge time,
 * plus the pixel offsets and spacings for the timer, helper buttons and info icons. Each property
 * maps to an element of the same name. The class holds the values and computes nothing.
 */
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class GameHUDSettings
    {
        [XmlElement("AirstrikeButtonSize")]
        public int AirstrikeButtonSize { get; set; }

        [XmlElement("AirstrikeUnitInfoTitleID")]
        public string AirstrikeUnitInfoTitleID { get; set; }

        [XmlElement("AirstrikeRechargeTime")]
        public float AirstrikeRechargeTime { get; set; }

        [XmlElement("TimerOffsetY")]
        public int TimerOffsetY { get; set; }

        [XmlElement("HelperButtonsSpacing")]
        public int HelperButtonsSpacing { get; set; }

        [XmlElement("InfoIconsSpacing")]
        public int InfoIconsSpacing { get; set; }

        [XmlElement("InfoIconsStringsWidth")]
        public int InfoIconsStringsWidth { get; set; }

    }
}

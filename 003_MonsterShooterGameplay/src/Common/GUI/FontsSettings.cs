/*
 * Plain XML-bound container for the letter-spacing value of each kind of GUI text (titles,
 * buttons, labels, tabs, timer, slot captions). XmlSerializer fills every float from a child
 * element of the same name. The class only stores the numbers; nothing in it applies them or
 * checks their range.
 */
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class FontsSettings
    {
        [XmlElement("FontTitleSpacing")]
        public float FontTitleSpacing { get; set; }

        [XmlElement("FontButtonSpacing")]
        public float FontButtonSpacing { get; set; }

        [XmlElement("FontTextBoxSpacing")]
        public float FontTextBoxSpacing { get; set; }

        [XmlElement("FontLabelBaseSpacing")]
        public float FontLabelBaseSpacing { get; set; }

        [XmlElement("FontLabelVictorySpacing")]
        public float FontLabelVictorySpacing { get; set; }

        [XmlElement("FontLabelWelcomeSpacing")]
        public float FontLabelWelcomeSpacing { get; set; }

        [XmlElement("FontLabelWelcomeClickSpacing")]
        public float FontLabelWelcomeClickSpacing { get; set; }

        [XmlElement("FontLabelSummarySpacing")]
        public float FontLabelSummarySpacing { get; set; }

        [XmlElement("FontTabSpacing")]
        public float FontTabSpacing { get; set; }

        [XmlElement("FontTimerSpacing")]
        public float FontTimerSpacing { get; set; }

        [XmlElement("FontSlotsPriceSpacing")]
        public float FontSlotsPriceSpacing { get; set; }

        [XmlElement("FontSlotsLevelSpacing")]
        public float FontSlotsLevelSpacing { get; set; }
    }
}

using System.Xml.Serialization;

namespace EngineCore.Common.Resources
{
    /// <summary>
    /// One entry of a content list: an ID, the kind of object and where it is loaded from.
    /// </summary>
    public class ContentItem
    {
        /// <summary>
        /// ID the object is looked up by.
        /// </summary>
        [XmlAttribute("ID")]
        public string ID { get; set; }

        /// <summary>
        /// Kind of object; picks the object manager (Model, Particle, GameEffect, Sound, ...).
        /// </summary>
        [XmlAttribute("Type")]
        public string Type { get; set; }

        /// <summary>
        /// Finer kind within the type (weapons: Ranged, Melee, Explosive).
        /// </summary>
        [XmlAttribute("Subtype")]
        public string Subtype { get; set; }

        /// <summary>
        /// Content-root relative file or asset (for sounds: the cue name).
        /// </summary>
        [XmlAttribute("Path")]
        public string Path { get; set; }

        /// <summary>
        /// Material given to nodes made from this item.
        /// </summary>
        [XmlAttribute("MaterialName")]
        public string MaterialName { get; set; }

        /// <summary>
        /// Game effects that may be placed as nodes.
        /// </summary>
        [XmlAttribute("Placeable")]
        public bool Placeable { get; set; }
    }
}

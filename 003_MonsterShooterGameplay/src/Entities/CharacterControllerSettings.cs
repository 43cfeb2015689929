/*
 * Plain data holder that XmlSerializer fills from one character controller element. It holds
 * animation names, their playback speeds, a head model and material id, and blend times. It has no
 * behavior of its own, and EntitySettings carries it as a nested element.
 */
using System.Xml.Serialization;
using EngineCore.Common;


namespace MonsterShooter.Gameplay.Entities
{
    public class CharacterControllerSettings
    {
        /// <summary>
        /// The XML element names drop the Anim suffix, so a file writes StrafeLeft while code reads
        /// StrafeLeftAnim. Renaming an XmlElement attribute breaks existing files, while renaming a
        /// field does not. Any element left out of the file leaves its string null.
        /// </summary>
        [XmlElement("StrafeLeft")]
        public string StrafeLeftAnim;
        [XmlElement("StrafeRight")]
        public string StrafeRightAnim;
        [XmlElement("RunForward")]
        public string RunForwardAnim;
        [XmlElement("RunBackward")]
        public string RunBackwardAnim;
        [XmlElement("Stand")]
        public string StandAnim;
        [XmlElement("Fire")]
        public string FireAnim;
        [XmlElement("TurnInPlace")]
        public string TurnAnim;
        [XmlElement("Torso")]
        public string TorsoAnim;
        [XmlElement("Reload")]
        public string ReloadAnim;
        [XmlElement("StartChangeWeapon")]
        public string StartChangeWeaponAnim;
        [XmlElement("EndChangeWeapon")]
        public string EndChangeWeaponAnim;

        /// <summary>
        /// Speeds are taken exactly as read, with no range check, and an omitted element
        /// deserializes as 0.
        /// </summary>
        [XmlElement("RunAnimSpeed")]
        public float RunAnimSpeed;
        [XmlElement("StandAnimSpeed")]
        public float StandAnimSpeed;
        [XmlElement("ReloadAnimSpeed")]
        public float ReloadAnimSpeed;
        [XmlElement("FireAnimSpeed")]
        public float FireAnimSpeed;
        [XmlElement("StartChangeWeaponAnimSpeed")]
        public float StartChangeWeaponAnimSpeed;
        [XmlElement("EndChangeWeaponAnimSpeed")]
        public float EndChangeWeaponAnimSpeed;


        [XmlElement("HeadID")]
        public string HeadID;
        [XmlElement("HeadMaterial")]
        public string HeadMaterial;

        /// <summary>
        /// Blend times, like the speeds, are not checked here and default to 0 when missing.
        /// </summary>
        [XmlElement("RunBlendTime")]
        public float RunBlendTime;
        [XmlElement("StandBlendTime")]
        public float StandBlendTime;
        [XmlElement("TurnBlendTime")]
        public float TurnBlendTime;
    }
}

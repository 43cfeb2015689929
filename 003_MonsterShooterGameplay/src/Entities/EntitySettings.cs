/*
 * Declares everything XmlSerializer reads for one kind of entity: physics and look, health,
 * weapons, AI search values, cost, money drops, effects, sounds and collision. It nests a
 * CharacterControllerSettings and a list of WeaponLinkSettings, so one XML document describes the
 * whole entity. No code here validates values, and each min/max pair is stored exactly as read, so
 * nothing stops a file from giving a Min larger than its Max.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using System.Xml.Serialization;

using EngineCore.Common;
using EngineCore.Common.Serialization;

using System.ComponentModel;
using MonsterShooter.Gameplay.Entities.Weapons;

namespace MonsterShooter.Gameplay.Entities
{
    /// <summary>
    /// ExpandableObjectConverter lets a PropertyGrid expand this object and list its members inline
    /// instead of showing a single text value.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class EntitySettings
    {
        [XmlElement("IgnoreGravity")]
        public bool IgnoreGravity;
        
        [XmlElement("UseGamma")]
        public bool UseGamma;
        /// <summary>
        /// Vector3 fields serialize through XNA's public X, Y and Z fields as child elements.
        /// </summary>
        [XmlElement("MinGammaMultiplier")]
        public Vector3 MinGammaMultiplier;
        [XmlElement("MaxGammaMultiplier")]
        public Vector3 MaxGammaMultiplier;

        [XmlElement("MinScale")]
        public Vector3 MinScale;
        [XmlElement("MaxScale")]
        public Vector3 MaxScale;

        [XmlElement("ModelID")]
        public string ModelID;
        [XmlElement("MaterialName")]
        public string MaterialName;
        [XmlElement("IsInvulnerable")]
        public bool IsInvulnerable;
        /// <summary>
        /// The three health values are independent integers, and nothing here relates them to one
        /// another or to IsInvulnerable.
        /// </summary>
        [XmlElement("Health1")]
        public int Health1;
        [XmlElement("Health2")]
        public int Health2;
        [XmlElement("Health3")]
        public int Health3;
        [XmlElement("Army")]
        public int Army;
        
        /// <summary>
        /// Each Link child becomes one WeaponLinkSettings, which names a weapon settings resource
        /// by id; WeaponLink.Initialize later resolves that id through the ResourceManager.
        /// </summary>
        [XmlArray("WeaponLinks")]
        [XmlArrayItem("Link")]
        public List<WeaponLinkSettings> WeaponLinks;

        [XmlElement("ScriptPath")]
        public string ScriptPath;

        [XmlElement("Speed")]
        public float Speed;
        [XmlElement("TurnSpeed")]
        public float TurnSpeed;
        [XmlElement("SearchRadius1")]
        public float SearchRadius1;
        [XmlElement("SearchRadius2")]
        public float SearchRadius2;
        [XmlElement("SearchRadius3")]
        public float SearchRadius3;
        [XmlElement("SearchTime1")]
        public float SearchTime1;
        [XmlElement("Priority")]
        public int Priority;


        [XmlElement("NoAttack")]
        public bool NoAttack;
        [XmlElement("Immovable")]
        public bool Immovable;


        /// <summary>
        /// Nested element mapped to its own class, so its child elements follow the names declared
        /// in CharacterControllerSettings.
        /// </summary>
        [XmlElement("CharacterControllerSettings")]
        public CharacterControllerSettings CharacterControllerSettings;

        [XmlElement("Cost")]
        public int Cost;
        [XmlElement("RechargeTime")]
        public float RechargeTime;

        [XmlElement("Mass")]
        public float Mass;

        /// <summary>
        /// The drop probability and the min/max coin counts are plain integers with no range or
        /// ordering enforced here.
        /// </summary>
        [XmlElement("MoneyDropProbability")]
        public int MoneyDropProbability;
        [XmlElement("GoldDropMin")]
        public int GoldDropMin;
        [XmlElement("GoldDropMax")]
        public int GoldDropMax;
        [XmlElement("SilverDropMin")]
        public int SilverDropMin;
        [XmlElement("SilverDropMax")]
        public int SilverDropMax;
        [XmlElement("BronzeDropMin")]
        public int BronzeDropMin;
        [XmlElement("BronzeDropMax")]
        public int BronzeDropMax;
        [XmlElement("MoneyDropRadius")]
        public float MoneyDropRadius;

        [XmlElement("PotentialRadius")]
        public float PotentialRadius;
        [XmlElement("PotentialForce")]
        public float PotentialForce;
        [XmlElement("PotentialSearchRadius")]
        public float PotentialSearchRadius;

        [XmlElement("BornParticleEffectID")]
        public string BornParticleEffectID;
        [XmlElement("BornGameEffectID")]
        public string BornGameEffectID;
        [XmlElement("BornGameEffectScale")]
        public Vector3 BornGameEffectScale;
        [XmlElement("BornParticleEffectBoneName")]
        public string BornParticleEffectBoneName;

        [XmlElement("LowDamageParticleEffectID")]
        public string LowDamageParticleEffectID;
        [XmlElement("MediumDamageParticleEffectID")]
        public string MediumDamageParticleEffectID;
        [XmlElement("CriticalDamageParticleEffectID")]
        public string CriticalDamageParticleEffectID;
        [XmlElement("DamageParticleEffectBoneName")]
        public string DamageParticleEffectBoneName;

        /// <summary>
        /// Each EnemyID child adds one string, and the document order of those children is the list
        /// order.
        /// </summary>
        [XmlArray("EnemyPriorityList")]
        [XmlArrayItem("EnemyID")]
        public List<string> EnemyPriorityList;

        [XmlElement("HitSoundID")]
        public string HitSoundID;
        [XmlElement("BornSoundID")]
        public string BornSoundID;
        [XmlElement("DeathSoundID")]
        public string DeathSoundID;
        [XmlElement("WalkSoundID")]
        public string WalkSoundID;

        /// <summary>
        /// CollisionGroup is a bare integer, and its meaning depends on whatever consumes it.
        /// </summary>
        [XmlElement("CollisionGroup")]
        public int CollisionGroup;

        [XmlElement("HitEffectID")]
        public string HitEffectID;
        [XmlElement("HitBone")]
        public string HitBone;

        [XmlElement("DeathEffectID")]
        public string DeathEffectID;
    }
}

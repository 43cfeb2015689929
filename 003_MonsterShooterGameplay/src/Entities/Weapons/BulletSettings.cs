/*
 * XML-bound settings for one projectile: a speed range, model, lifetime, size, start and end scale
 * ranges, gravity, effects, sounds, an entity spawned on death, and the ids of entities it does
 * not damage. RangedWeaponSettings holds one of these, and its Clone shares this same instance
 * rather than copying it.
 */
using System.Collections.Generic;

using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Entities.Weapons
{
    public class BulletSettings
    {
        [XmlElement("SpeedMin")]
        public float SpeedMin;
        [XmlElement("SpeedMax")]
        public float SpeedMax;
        [XmlElement("ModelID")]
        public string ModelID;
        [XmlElement("MaterialName")]
        public string MaterialName;
        [XmlElement("Lifetime")]
        public float Lifetime;
        [XmlElement("BulletSize")]
        public float BulletSize;

        [XmlElement("ScaleStartMin")]
        public Microsoft.Xna.Framework.Vector3 ScaleStartMin;
        [XmlElement("ScaleStartMax")]
        public Microsoft.Xna.Framework.Vector3 ScaleStartMax;

        /// <summary>
        /// Nothing here checks that each Min is at or below its Max, or ties this flag to ScaleTime
        /// and the end scales.
        /// </summary>
        [XmlElement("NeedScaleInProcess")]
        public bool NeedScaleInProcess;

        [XmlElement("ScaleTime")]
        public float ScaleTime;
        [XmlElement("ScaleEndMin")]
        public Microsoft.Xna.Framework.Vector3 ScaleEndMin;
        [XmlElement("ScaleEndMax")]
        public Microsoft.Xna.Framework.Vector3 ScaleEndMax;
        [XmlElement("Gravity")]
        public Microsoft.Xna.Framework.Vector3 Gravity;

        [XmlElement("BornEntityOnDeath")]
        public string BornEntityOnDeath;

        [XmlElement("TrailEffectID")]
        public string TrailEffectID;
        [XmlElement("DeathEffectID")]
        public string DeathEffectID;
        [XmlElement("DeathSoundID")]
        public string DeathSoundID;
        [XmlElement("BornSoundID")]
        public string BornSoundID;
        [XmlElement("TrailSoundID")]
        public string TrailSoundID;

        /// <summary>
        /// Each EntitySettingsID child adds one id string, and an entry that is not listed is
        /// simply absent.
        /// </summary>
        [XmlArray("ExcludeDamageEntities")]
        [XmlArrayItem("EntitySettingsID")]
        public List<string> ExcludeDamageEntities;
    }
}

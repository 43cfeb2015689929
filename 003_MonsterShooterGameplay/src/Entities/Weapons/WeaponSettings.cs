/*
 * Weapon settings read from XML, in three kinds behind one abstract base: explosive, melee and
 * ranged. WeaponFactory picks the concrete type from a content item's Subtype and deserializes the
 * file under the game's content root. Each Clone copies its own fields and then calls
 * SetIWeaponSettingsCommon for the five base fields, so a new field has to be added to the
 * matching Clone as well.
 */
using System.Xml.Serialization;
using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;

using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Entities.Weapons
{
    public abstract class IWeaponSettings
    {
        [XmlElement("Damage")]
        public int Damage;
        [XmlElement("DamageRadius")]
        public float DamageRadius;
        [XmlElement("DeathPush")]
        public float DeathPush;
        [XmlElement("ModelID")]
        public string ModelID;
        [XmlElement("MaterialName")]
        public string MaterialName;

        public abstract IWeaponSettings Clone();
        /// <summary>
        /// Copies the five base fields into the target. The subclass fields and these do not
        /// overlap, so calling it before or after the subclass copies gives the same result.
        /// </summary>
        protected void SetIWeaponSettingsCommon(IWeaponSettings settings)
        {
            settings.Damage = Damage;
            settings.DamageRadius = DamageRadius;
            settings.DeathPush = DeathPush;
            settings.MaterialName = MaterialName;
            settings.ModelID = ModelID;
        }
    }


    public class ExplosiveWeaponSettings : IWeaponSettings
    {
        [XmlElement("BornSoundID")]
        public string BornSoundID;
        [XmlElement("ExplosionEffectID")]
        public string ExplosionEffectID;
        [XmlElement("ExplosionSoundID")]
        public string ExplosionSoundID;
        [XmlElement("ReloadTime")]
        public float ReloadTime;
        [XmlElement("ShapeRadius")]
        public float ShapeRadius;
        [XmlElement("ThrowLength")]
        public float ThrowLength;

        /// <summary>
        /// All six of its own fields are strings or floats, so the clone holds no object it shares
        /// with the source.
        /// </summary>
        public override IWeaponSettings Clone()
        {
            ExplosiveWeaponSettings clone = new ExplosiveWeaponSettings();
            clone.BornSoundID = BornSoundID;
            clone.ExplosionEffectID = ExplosionEffectID;
            clone.ExplosionSoundID = ExplosionSoundID;
            clone.ReloadTime = ReloadTime;
            clone.ShapeRadius = ShapeRadius;
            clone.ThrowLength = ThrowLength;
            SetIWeaponSettingsCommon(clone);
            return clone;
        }
    }


    public class MeleeWeaponSettings : IWeaponSettings
    {
        [XmlElement("DamageInterval")]
        public float DamageInterval;
        [XmlElement("AimAngle")]
        public float AimAngle;
        [XmlElement("AttackSoundID")]
        public string AttackSoundID;

        public override IWeaponSettings Clone()
        {
            MeleeWeaponSettings clone = new MeleeWeaponSettings();
            clone.AimAngle = AimAngle;
            clone.DamageInterval = DamageInterval;
            clone.AttackSoundID = AttackSoundID;
            SetIWeaponSettingsCommon(clone);
            return clone;
        }
    }


    public class RangedWeaponSettings : IWeaponSettings
    {
        [XmlElement("ShootsPerSecond")]
        public float ShootsPerSecond;
        [XmlElement("BulletsPerShoot")]
        public int BulletsPerShoot;
        [XmlElement("ReloadTime")]
        public float ReloadTime;
        [XmlElement("Ammo")]
        public int Ammo;
        /// <summary>
        /// CurrentAmmo is runtime state: XmlIgnore keeps it out of files, and Clone does not copy
        /// it, so every clone starts at 0.
        /// </summary>
        [XmlIgnore]
        public int CurrentAmmo;
        [XmlElement("AimAngle")]
        public float AimAngle;
        [XmlElement("FireEffectID")]
        public string FireEffectID;
        [XmlElement("IsFireEffectLooped")]
        public bool IsFireEffectLooped;
        [XmlElement("FireEffectLocalRotation")]
        public Vector3 FireEffectLocalRotation;
        [XmlElement("FireSocket")]
        public string FireSocket;
        [XmlElement("ReloadSoundID")]
        public string ReloadSoundID;
        [XmlElement("FireSoundID")]
        public string FireSoundID;
        [XmlElement("BulletSettings")]
        public BulletSettings BulletSettings;

        
        public override IWeaponSettings Clone()
        {
            RangedWeaponSettings clone = new RangedWeaponSettings();
            clone.AimAngle = AimAngle;
            clone.Ammo = Ammo;
            // BulletSettings is copied by reference, so every clone shares one BulletSettings
            // object, and a change to it shows in all of them.
            clone.BulletSettings = BulletSettings;
            clone.BulletsPerShoot = BulletsPerShoot;
            clone.ReloadTime = ReloadTime;
            clone.ShootsPerSecond = ShootsPerSecond;
            clone.ReloadSoundID = ReloadSoundID;
            clone.FireSoundID = FireSoundID;
            clone.FireEffectID = FireEffectID;
            clone.FireEffectLocalRotation = FireEffectLocalRotation;
            clone.FireSocket = FireSocket;
            clone.IsFireEffectLooped = IsFireEffectLooped;
            SetIWeaponSettingsCommon(clone);
            return clone;
        }
    }

    public static class WeaponFactory
    {
        public static IWeaponSettings DeserializeWeapon(ContentItem item, Microsoft.Xna.Framework.Game game)
        {
            IWeaponSettings weaponSettings = null;

            // Subtype is matched by exact, case-sensitive comparison. Any other value, including
            // null, returns null without a log entry.
            if (item.Subtype == "Ranged")
            {
                // The file path joins Content.RootDirectory and item.Path; for example, a root of
                // Content and a path of Weapons/Gun.xml give Content/Weapons/Gun.xml.
                weaponSettings = IGameSerializable<RangedWeaponSettings>.Deserialize(
                    System.IO.Path.Combine(game.Content.RootDirectory, item.Path));
            }
            else if (item.Subtype == "Melee")
            {
                weaponSettings = IGameSerializable<MeleeWeaponSettings>.Deserialize(
                   System.IO.Path.Combine(game.Content.RootDirectory, item.Path));
            }
            else if (item.Subtype == "Explosive")
            {
                weaponSettings = IGameSerializable<ExplosiveWeaponSettings>.Deserialize(
                   System.IO.Path.Combine(game.Content.RootDirectory, item.Path));
            }

            return weaponSettings;
        }
    }
}

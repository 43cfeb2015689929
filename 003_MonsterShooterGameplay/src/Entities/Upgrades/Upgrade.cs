/*
 * Defines the upgrade types loaded from XML: a base class holding cost data and the current level,
 * and subclasses that each turn CurrentLevel into a bonus. Each Affect method multiplies a
 * per-level amount by CurrentLevel and applies the total in one call, so it must run after the
 * level has been set and should run once per entity or value. Affect methods that take an entity
 * add to health and swap each weapon link's settings for a modified clone; the others return an
 * adjusted number or settings object for the caller to use.
 */
using System;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Scene.Nodes;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Entities.Upgrades
{
    #region IUpgrade

    /// <summary>
    /// CurrentLevel is not read from XML, so it starts at 0 until set from outside.
    /// </summary>
    public abstract class IUpgrade
    {
        #region Serializable properties

        [XmlElement("DescriptionID")]
        public string DescriptionID { get; set; }

        [XmlElement("InitialCost")]
        public int InitialCost { get; set; }

        [XmlElement("MaxLevel")]
        public int MaxLevel { get; set; }

        #endregion

        #region Serializing properties

        [XmlIgnore]
        public int CurrentLevel { get; set; }

        [XmlIgnore]
        public int Cost
        {
            get
            {
                // Costs follow a Fibonacci-style series scaled by InitialCost: with InitialCost
                // 100, levels 0 to 4 cost 100, 200, 300, 500 and 800. A negative CurrentLevel
                // skips the loop and returns InitialCost.
                int currentCost = 0;
                int lastCost = InitialCost;
                for (int i = 0; i < CurrentLevel; i++)
                {
                    int temp = currentCost + lastCost;
                    currentCost = lastCost;
                    lastCost = temp;
                }
                return currentCost + lastCost;
            }
        }

        #endregion
    }

    #endregion

    #region UnitUpgrade

    /// <summary>
    /// Unit upgrade that adds health, weapon damage and produce count per level, and grants grenade
    /// weapons at configured level thresholds.
    /// </summary>
    public class UnitUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("EntitySettingsID")]        
        public string EntitySettingsID { get; set; }

        [XmlElement("HealthAdd")]        
        public int HealthAdd { get; set; }

        [XmlElement("DamageAdd")]        
        public int DamageAdd { get; set; }

        [XmlElement("InitialProduceCount")]        
        public int InitialProduceCount { get; set; }

        [XmlElement("ProduceCountAdd")]
        public int ProduceCountAdd { get; set; }

        // for soldier

        [XmlElement("NeedGrenadeUpgrade")]
        public bool NeedGrenadeUpgrade { get; set; }

        [XmlElement("GrenadeLevel1")]
        public int GrenadeLevel1 { get; set; }

        [XmlElement("GrenadeLevel1Settings")]
        public WeaponLinkSettings GrenadeLevel1Settings{ get; set; }

        [XmlElement("GrenadeLevel2")]
        public int GrenadeLevel2 { get; set; }

        [XmlElement("GrenadeLevel2Settings")]
        public WeaponLinkSettings GrenadeLevel2Settings { get; set; }

        [XmlElement("GrenadeLevel3")]
        public int GrenadeLevel3 { get; set; }

        [XmlElement("GrenadeLevel3Settings")]
        public WeaponLinkSettings GrenadeLevel3Settings { get; set; }

        #endregion

        #region Serializing properties

        [XmlIgnore]
        public int ProduceCount
        {
            // InitialProduceCount 2, ProduceCountAdd 1 and CurrentLevel 3 give 5.
            get { return InitialProduceCount + ProduceCountAdd * CurrentLevel; }
        }

        #endregion

        #region Methods


        public ExplosiveWeaponSettings Affect(EntityNode entity)
        {
            // The bonus adds to the entity's current health, and InitialHealth is then reset to
            // match.
            entity.Health += HealthAdd * CurrentLevel;
            entity.InitialHealth = entity.Health;

            
            foreach (WeaponLink link in entity.WeaponLinks)
            {
                // Damage is raised on a clone that then replaces the link's settings.
                IWeaponSettings settings = link.WeaponSettings.Clone();
                settings.Damage += DamageAdd * CurrentLevel;
                link.WeaponSettings = settings;
            }

            // Both early returns come after health and damage have already been applied.
            if (!NeedGrenadeUpgrade)
                return null;
            
            if (entity.CharacterController == null)
                return null;

            var weaponLink = new WeaponLink();
            // Thresholds are read as ascending: with GrenadeLevel1 2, GrenadeLevel2 4 and
            // GrenadeLevel3 6, level 1 gets no grenade, level 5 gets the level 2 settings and
            // level 6 or higher gets the level 3 settings.
            if (CurrentLevel < GrenadeLevel1)
            {
                weaponLink.LinkSettings = null;
            }
            else if (CurrentLevel < GrenadeLevel2)
            {
                weaponLink.LinkSettings= GrenadeLevel1Settings;
            }
            else if (CurrentLevel < GrenadeLevel3)
            {
                weaponLink.LinkSettings = GrenadeLevel2Settings;
            }
            else 
            {
                weaponLink.LinkSettings = GrenadeLevel3Settings;            
            }

            if (weaponLink.LinkSettings != null)
            {
                // The grenade link is added after the damage loop above, so DamageAdd is not
                // applied to it. The returned value is null if the link's settings are not
                // ExplosiveWeaponSettings.
                entity.CharacterController.GrenadeLinkName = weaponLink.LinkSettings.Name;
                weaponLink.Initialize(entity.SceneGraph.ResourceManager);
                entity.WeaponLinks.Add(weaponLink);
                return weaponLink.WeaponSettings as ExplosiveWeaponSettings;
            }
            else
            {
                return null;
            }
        }

        #endregion
    }
    #endregion

    #region SlotUpgrade

    /// <summary>
    /// Carries only its slot limit; this type defines no Affect.
    /// </summary>
    public class SlotUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("MaxLockedSlots")]
        public int MaxLockedSlots{ get; set; }

        #endregion
    }
    #endregion

    #region LevelGoldUpgrade

    public class LevelGoldUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("GoldAdd")]
        public int GoldAdd{ get; set; }

        #endregion

        #region Methods

        public int Affect(int gold)
        {
            // gold 100, GoldAdd 20 and CurrentLevel 3 give 160.
            return gold + GoldAdd * CurrentLevel;            
        }

        #endregion

    }
    #endregion

    #region TurretUpgrade

    public class TurretUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("HealthAdd")]        
        public int HealthAdd { get; set; }

        [XmlElement("DamageAdd")]
        public int DamageAdd { get; set; }

        [XmlElement("ShootsPerSecondAdd")]
        public int ShootsPerSecondAdd { get; set; }

        [XmlElement("WeaponsLevel1")]
        public int WeaponsLevel1{ get; set; }

        [XmlElement("WeaponsLevel2")]
        public int WeaponsLevel2 { get; set; }

        [XmlElement("WeaponsLevel3")]
        public int WeaponsLevel3 { get; set; }

        #endregion

        #region Methods

        public void Affect(EntityNode entity)
        {
            // Only Health is raised here; InitialHealth is left as it was.
            entity.Health += HealthAdd * CurrentLevel;

            foreach (var link in entity.WeaponLinks)
            {
                IWeaponSettings settings = link.WeaponSettings.Clone();
                settings.Damage += DamageAdd * CurrentLevel;

                // Fire rate changes only for ranged settings; other weapons get the damage bonus
                // alone.
                if (settings is RangedWeaponSettings)
                    (settings as RangedWeaponSettings).ShootsPerSecond +=
                        ShootsPerSecondAdd * CurrentLevel;
                link.WeaponSettings = settings;
            }
        }

        #endregion
    }
    #endregion

    #region CoolTimeUpgrade

    public class CoolTimeUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("ReducePercent")]
        public int ReducePercent{get; set; }

        #endregion

        public float Affect(float coolTime)
        {
            // coolTime 10, ReducePercent 10 and CurrentLevel 3 give 10 * 70 / 100 = 7. When
            // ReducePercent * CurrentLevel reaches 100 the result is 0, and past that it turns
            // negative.
            return coolTime * (100 - ReducePercent * CurrentLevel) / 100;            
        }
    }
    #endregion

    #region AirstrikeUpgrade

    public class AirstrikeUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("AirstrikeWeaponID")]
        public string AirstrikeWeaponID { get; set; }

        [XmlElement("RocketsAdd")]
        public int RocketsAdd { get; set; }

        [XmlElement("DamageRadiusAdd")]
        public int DamageRadiusAdd { get; set; }

        #endregion

        #region Methods

        public RangedWeaponSettings Affect(ResourceManager resourceManager)
        {
            // A missing id or an object of another type makes the as-cast yield null, and the
            // method returns null.
            var weaponSettings = resourceManager.GetObject(
                AirstrikeWeaponID, "WeaponSettings") as RangedWeaponSettings;

            if (weaponSettings == null)
                return null;

            // Bonuses go onto the clone, not onto the object from the resource manager:
            // DamageRadiusAdd 2 and RocketsAdd 1 at level 3 add 6 to the radius and 3 to Ammo.
            RangedWeaponSettings ret = weaponSettings.Clone() as RangedWeaponSettings;

            ret.DamageRadius += DamageRadiusAdd * CurrentLevel;
            ret.Ammo += RocketsAdd * CurrentLevel;

            return ret;
            
            
        }

        #endregion
    }
    #endregion

    #region EnergyCellUpgrade

    public class EnergyCellUpgrade : IUpgrade
    {
        #region Serializable properties

        [XmlElement("CapacityAdd")]
        public int CapacityAdd { get; set; }

        #endregion

        #region Methods
        public int Affect(int health)
        {
            // health 100, CapacityAdd 25 and CurrentLevel 2 give 150.
            return health + CapacityAdd * CurrentLevel;
        }
        #endregion
    }
    #endregion

}

/*
 * Describes one shop entry loaded from XML by id fields, which Initialize then resolves into an
 * upgrade object, entity settings and a texture. Buy, Cost and the shop description methods all
 * read the resolved Upgrade, so they depend on Initialize having run first. Lock state is computed
 * on each read by comparing the current config's highest level index with UnlockLevel, and
 * AdditionalDescriptionForShop reads the grenade thresholds of a unit's upgrade to describe what
 * the next purchase unlocks.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Common;
using EngineCore.Common;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Entities
{
    public class UnitInfo
    {
        #region Initialized properties

        [XmlIgnore]
        public IUpgrade Upgrade { get; private set; }

        [XmlIgnore]
        public EntitySettings EntitySettings { get; private set; }

        [XmlIgnore]
        public Texture2D Image { get; private set; }

        #endregion

        #region Serializable properties

        [XmlElement("UpgradeID")]
        public int UpgradeID{ get; set;}

        [XmlElement("EntitySettingsID")]
        public string EntitySettignsID { get; set; }

        [XmlElement("TabNameID")]
        public string TabNameID { get; set; }

        [XmlElement("ImagePath")]
        public string ImagePath { get; set; }

        [XmlElement("UnitTitleID")]
        public string UnitTitleID { get; set; }
         
        [XmlElement("IsUnit")]
        public bool IsUnit { get; set; }

        [XmlElement("UnlockLevel")]
        public int UnlockLevel { get; set; }        

        #endregion

        #region Serializing properties

        [XmlIgnore]
        public bool IsLocked
        {
            get
            {
                // With no loaded config every entry reports itself locked.
                if (GameConfig.CurrentConfig == null)
                    return true;
                // MaxLevelIndex 3 and UnlockLevel 5 give locked; MaxLevelIndex 5 gives unlocked,
                // since the test is strictly less than.
                return GameConfig.CurrentConfig.MaxLevelIndex < UnlockLevel;
            }
        }

        [XmlIgnore]
        public bool IsNew { get; set; }

        #endregion

        #region Methods

        public void Initialize(Microsoft.Xna.Framework.Game game, ResourceManager resourceManager)
        {
            // Depends on GameConfig.CurrentConfig being set and on UpgradeID naming an upgrade it
            // knows.
            Upgrade = GameConfig.CurrentConfig.GetUpgradeByID(UpgradeID);
            EntitySettings = (EntitySettings)resourceManager.GetObject(EntitySettignsID, "EntitySettings");
            Image = EngineHelper.SafeLoadTexture(game, ImagePath);
        }

        public void Buy()
        {
            // The cost is read before CurrentLevel increments, so the price charged is the one
            // Cost() reported for the current level.
            GameConfig.CurrentConfig.Money -= Upgrade.Cost;
            Upgrade.CurrentLevel++;
        }

        public string DescriptionLevelForShop()
        {
            // Only exact equality with MaxLevel switches to the max-level text.
            if (Upgrade.CurrentLevel == Upgrade.MaxLevel)
                return EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                    "MaxLevelText"); 

            // Appends CurrentLevel + 2 to the localized prefix, so at CurrentLevel 0 the text ends
            // in 2.
            return EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                     "UnitLevelDescriptionText") + (Upgrade.CurrentLevel + 2).ToString();
        }
        public string DescriptionCostForShop()
        {
            // Same max-level test as DescriptionLevelForShop, so both texts switch together.
            if (Upgrade.CurrentLevel == Upgrade.MaxLevel)
                return EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                        "CostNA");

            return EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                      "CostUnitText") + Cost().ToString();
        }
        public string AdditionalDescriptionForShop()
        {
            // Stays empty for non-unit entries and when the next level matches no grenade
            // threshold.
            string ret = "";
            // The cast assumes every unit entry has a UnitUpgrade; any other upgrade type makes
            // unitUpgrade null.
            if (IsUnit)
            {
                var unitUpgrade = Upgrade as UnitUpgrade;

                if (unitUpgrade.NeedGrenadeUpgrade)
                {
                    // Compares the level after the next purchase: with GrenadeLevel1 2 and
                    // CurrentLevel 1 the level 1 grenade text is shown. This matches
                    // UnitUpgrade.Affect, which grants that grenade once CurrentLevel reaches
                    // GrenadeLevel1. If thresholds are equal, the later check overwrites ret.
                    if (unitUpgrade.CurrentLevel + 1 == unitUpgrade.GrenadeLevel1)
                        ret = EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                                          "GrenadeLevel1UpgradeDescription");

                    if (unitUpgrade.CurrentLevel + 1 == unitUpgrade.GrenadeLevel2)
                        ret = EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                                          "GrenadeLevel2UpgradeDescription");

                    if (unitUpgrade.CurrentLevel + 1 == unitUpgrade.GrenadeLevel3)
                        ret = EngineCore.Common.Localization.LocalizationManager.CurrentLocalization.GetStringById(
                                          "GrenadeLevel3UpgradeDescription");

                }


            }            

            return ret;
        }

        public int Cost()
        {
            return Upgrade.Cost;
        }

        #endregion
    }
}

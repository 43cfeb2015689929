/*
 * Keeps cumulative Steam stats for the player and unlocks achievements from them. UpdateStats
 * requests the stored stats, adds the finished level's counts to the running totals, writes
 * completion and minimum values, stores them and then calls Check. Check runs three groups in
 * turn: thresholds on the stored global stats, thresholds on the given level's own statistics, and
 * upgrade levels read from the current game config. Every unlock goes through
 * TryUnlockAchievement, which skips achievements already unlocked and stores each new one at once.
 */
using System;
using System.Collections.Generic;
using SteamWrapper;

using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Helpers
{
    public static class SteamAchievements
    {
        /// <summary>
        /// Level numbers here are 1-based, because they are compared with CurrentLevelIndex + 1;
        /// levels 19 and 21 never grant Mean.
        /// </summary>
        private static List<int> MeanExcludedLevelNumbers = new List<int> {19, 21};

        private const int BloodLustLevel = 100;
        private const int BloodbathLevel = 1000;

        private const int ArmadaLevel = 50;

        private const int NumericalSuperiorityLevel = 20;

        private const int FirstPlanetLevels = 7;
        private const int SecondPlanetLevels = 14;

        private const int AirSupplyLevel = 100;
        private const int FireInTheHoleLevel = 300;

        private const int PerfectionistLevel = 5;

        /// <summary>
        /// Extreme needs a win where GetPlayerBasePercent returns less than this value.
        /// </summary>
        private const float ExtremePercentThreshold = 0.5f;

        private const int MasterOfDefenseLevel = 4;
        private const int AirForceLevel = 6;

        private const int GreatCommanderLevel = 3;
        private const int SpecialistLevel = 9;

        private const int MeanCrystalCount = 1000;

        private const int ProfessionalLevel = 3;

        private const int PhantomWarriorLevel = 10;

        private const int EliteOnlyLevel = 5;

        private const int HellLevel = 20;

        /// <summary>
        /// Глобальная проверка всего что нужно
        /// </summary>
        public static void Check(GameLevel level)
        {
            // Global checks read the stats UpdateStats has just stored, including the current
            // result.
            ProcessGlobalAchievements();
            // Per-level statistics are checked before upgrade levels; neither group depends on the
            // other.
            ProcessStatisticsRelatedAchievements(level);
            ProcessConfigRelatedAchievements();
        }

        /// <summary>
        /// Попытка разблокировать достижение
        /// </summary>
        private static void TryUnlockAchievement(string name)
        {
            // Checking first means only a new unlock triggers a Store call; achievements already
            // held cost no write.
            if (SteamStats.IsAchievementUnlocked(name))
            {
                return;
            }
            SteamStats.UnlockAchievement(name);
            SteamStats.Store();
        }

        /// <summary>
        /// Обработка достижений, связанных с конфигом
        /// </summary>
        private static void ProcessConfigRelatedAchievements()
        {
            // With no loaded config there are no upgrades to read, so no config-related
            // achievement can be checked.
            if (GameConfig.CurrentConfig == null)
            {
                return;
            }
            TurretUpgrade turretUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<TurretUpgrade>();
            if (turretUpgrade != null && turretUpgrade.CurrentLevel >= MasterOfDefenseLevel)
            {
                TryUnlockAchievement("MasterOfDefense");
            }
            AirstrikeUpgrade airstrikeUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<AirstrikeUpgrade>();
            if (airstrikeUpgrade != null && airstrikeUpgrade.CurrentLevel >= AirForceLevel)
            {
                TryUnlockAchievement("AirForce");
            }
            // Min starts at int.MaxValue and max at -1, so if no unit has an upgrade,
            // GreatCommander is skipped by the int.MaxValue test and max stays below
            // SpecialistLevel. For unit levels 3, 5 and 9, min is 3 and max is 9, which unlocks
            // both.
            int min = int.MaxValue;
            int max = -1;
            foreach (var unitInfo in GameConfig.CurrentConfig.UnitsInfo)
            {
                if (unitInfo != null && unitInfo.IsUnit)
                {
                    UnitUpgrade unitUpgrade = GameConfig.CurrentConfig.GetUnitUpgrade(unitInfo.EntitySettignsID);
                    if (unitUpgrade != null)
                    {
                        min = Math.Min(min, unitUpgrade.CurrentLevel);
                        max = Math.Max(max, unitUpgrade.CurrentLevel);
                    }
                }
            }
            if (min != int.MaxValue && min >= GreatCommanderLevel)
            {
                TryUnlockAchievement("GreatCommander");
            }
            if (max >= SpecialistLevel)
            {
                TryUnlockAchievement("Specialist");
            }
        }

        /// <summary>
        /// Обработка достижений, не связанных с журналом или любыми событиями во время игры, отправка достижений
        /// </summary>
        private static void ProcessGlobalAchievements()
        {
            // The two kill thresholds are independent tests, so 1000 or more kills unlocks
            // Bloodbath and BloodLust in the same call.
            int aliensKilled = SteamStats.GetIntStat("TotalKilledAliens");
            if (aliensKilled >= BloodbathLevel)
            {
                TryUnlockAchievement("Bloodbath");
            }
            if (aliensKilled >= BloodLustLevel)
            {
                TryUnlockAchievement("BloodLust");
            }

            int unitsProduced = SteamStats.GetIntStat("TotalUnitsProduced");
            if (unitsProduced >= ArmadaLevel)
            {
                TryUnlockAchievement("Armada");
            }

            int airStrikesUsed = SteamStats.GetIntStat("TotalAirstrikesUsed");
            if (airStrikesUsed >= AirSupplyLevel)
            {
                TryUnlockAchievement("AirSupply");
            }

            int grenadesThrowed = SteamStats.GetIntStat("TotalGrenadesThrowed");
            if (grenadesThrowed >= FireInTheHoleLevel)
            {
                TryUnlockAchievement("FireInTheHole");
            }

            int levelsStars = SteamStats.GetIntStat("MinLevelsStars");
            // This is an exact match: Perfectionist unlocks only when the lowest gold-star count
            // over all profile levels equals 5.
            if (levelsStars == PerfectionistLevel)
            {
                TryUnlockAchievement("Perfectionist");
            }

            int completedLevels = SteamStats.GetIntStat("CompletedLevels");
            if (completedLevels >= FirstPlanetLevels)
            {
                TryUnlockAchievement("GoodStart");
            }

            // CompletedLevels is written from MaxLevelIndex in UpdateStats, and Liberator needs it
            // to reach the number of level descriptions in the config.
            bool hasLiberator = completedLevels >= GameConfig.CurrentConfig.GameLevelsDescriptions.Count;
            if (hasLiberator)
            {
                TryUnlockAchievement("Liberator");
            }

            int levelsDifficulty = SteamStats.GetIntStat("MinLevelsDifficulty");
            bool hasProfessional = levelsDifficulty >= ProfessionalLevel;
            // Professional needs both conditions: the Liberator condition, and a lowest maximum
            // difficulty of at least 3 over every level description.
            if (hasLiberator)
            {
                if (hasProfessional)
                {
                    TryUnlockAchievement("Professional");
                }
            }
        }

        private static void ProcessStatisticsRelatedAchievements(GameLevel level)
        {
            if (level == null)
            {
                return;
            }

            // These counts belong to the finished level only, unlike the running totals read in
            // the global checks.
            GameLevelStatistics stats = level.LevelStatistics;            
            if (stats.UnitsBuilt >= NumericalSuperiorityLevel)
            {
                TryUnlockAchievement("NumericalSuperiority");
            }

            if (stats.FlamethrowerMarinesBuilt >= HellLevel)
            {
                TryUnlockAchievement("Hell");
            }

            if (stats.LaserMarinesBuilt >= EliteOnlyLevel)
            {
                TryUnlockAchievement("EliteOnly");
            }

            if (level.Victory() && level.GetPlayerBasePercent() < ExtremePercentThreshold)
            {
                TryUnlockAchievement("Extreme");
            }

            // The zero-based index becomes a level number; index 18 gives level 19, which is
            // excluded from Mean.
            int currentLevel = GameConfig.CurrentConfig.CurrentLevelIndex + 1;
            bool hasEnoughCrystals = GameConfig.CurrentConfig.Crystals >= MeanCrystalCount;
            bool isExcludedLevel = MeanExcludedLevelNumbers.Exists(item => { return currentLevel == item; });

            if (hasEnoughCrystals && !isExcludedLevel)
            {
                TryUnlockAchievement("Mean");
            } 

            // Invincible counts only on levels after 14, which are indexes 14 and up, and only for
            // a win with no units lost.
            if (currentLevel > SecondPlanetLevels && level.Victory() && stats.UnitsLost == 0)
            {
                TryUnlockAchievement("Invincible");
            }

            int snipersNumber = 0;

            // Only spawned humans with exactly this settings ID are counted; ten or more unlock
            // PhantomWarrior.
            foreach (var node in level.SpawnedHumans)
            {
                if (node.EntitySettingsID == "ID_SniperRifleMarine")
                {
                    snipersNumber++;
                }
            }

            if (snipersNumber >= PhantomWarriorLevel)
            {
                TryUnlockAchievement("PhantomWarrior");
            }
        }

        /// <summary>
        /// Обновить статистику на бэкенде
        /// </summary>
        public static void UpdateStats(GameLevel level)
        {
            // Stats are requested before they are read, so each total below starts from the stored
            // value.
            SteamStats.Request();
            
            var stats = level.LevelStatistics;
            // Each total becomes the stored value plus this level's count; 150 stored kills and 20
            // this level give 170.
            int aliensKilled = SteamStats.GetIntStat("TotalKilledAliens");
            SteamStats.SetIntStat("TotalKilledAliens", aliensKilled + stats.AliensKilled);

            int airstrikesUsed = SteamStats.GetIntStat("TotalAirstrikesUsed");
            SteamStats.SetIntStat("TotalAirstrikesUsed", airstrikesUsed + stats.AirstrikesUsed);

            int grenadesThrowed = SteamStats.GetIntStat("TotalGrenadesThrowed");
            SteamStats.SetIntStat("TotalGrenadesThrowed", grenadesThrowed + stats.GrenadesThrowed);

            int unitsBuilt = SteamStats.GetIntStat("TotalUnitsProduced");
            SteamStats.SetIntStat("TotalUnitsProduced", unitsBuilt + stats.UnitsBuilt);

            GameConfig config = GameConfig.CurrentConfig;
            
            // CompletedLevels is overwritten with MaxLevelIndex, not added to, so replaying a
            // level does not raise it.
            SteamStats.SetIntStat("CompletedLevels", config.MaxLevelIndex);

            // This is the minimum over the profile's level statistics; if the profile has none,
            // int.MaxValue is stored.
            int minLevelsStars = int.MaxValue;
            foreach (var stat in config.CurrentProfile.LevelsStatistic)
            {
                minLevelsStars = Math.Min(minLevelsStars, stat.GoldStars);
            }
            SteamStats.SetIntStat("MinLevelsStars", minLevelsStars);

            // Taking the minimum means the Professional check passes only if every level's
            // MaxDifficultyLevel is at least 3.
            int minLevelsDifficulty = int.MaxValue;
            foreach (var desc in config.GameLevelsDescriptions)
            {
                minLevelsDifficulty = Math.Min(minLevelsDifficulty, desc.MaxDifficultyLevel);
            }
            SteamStats.SetIntStat("MinLevelsDifficulty", minLevelsDifficulty);

            // The totals are stored before Check runs; each unlock made by Check then stores
            // again.
            SteamStats.Store();

            // Achievements are checked after this level's totals are added, so thresholds reached
            // now unlock at once.
            Check(level);
        }
    }
}

/*
 * Holds the game's settings read from XML, plus the runtime state built from them and from the
 * player's profile. Deserialize fills only the serialized properties. Initialize must then run
 * once to load upgrades, level descriptions, unit info, GUI prefabs, the toolbar, the HUD and the
 * profile manager, using paths under the content root. LoadProfile copies a profile's saved state
 * into these objects, and SaveProfile writes them back into that same profile and saves it. Units,
 * upgrades and level stats are matched to profile entries by title ID, by upgrade ID and by list
 * position.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EngineCore.Common;
using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Upgrades;
using TomShane.Neoforce.Controls;
using System;

namespace MonsterShooter.Gameplay.Common
{
	/// <summary>
	/// One entry of the Upgrades list: ID keys the loaded upgrade in the upgrade dictionary and in
	/// saved profile data, and Path is the upgrade file relative to the content root.
	/// </summary>
	public class UpgradeInfo
	{
		[XmlAttribute("ID")]
		public int ID { get; set; }

		[XmlAttribute("Path")]
		public string Path { get; set; }
	}

	public class GameConfig
	{
		/// <summary>
		/// Level description file paths; Initialize loads one description per entry, in the same
		/// order.
		/// </summary>
		private List<string> m_gameLevelsPaths = new List<string>();
		private List<GameLevelDescription> m_gameLevelsDescriptions = new List<GameLevelDescription>();
		/// <summary>
		/// Upgrades loaded in Initialize, keyed by UpgradeInfo.ID; Dictionary.Add throws on a
		/// repeated ID, which lands in the catch there and leads to every upgrade being cleared.
		/// </summary>
		private Dictionary<int, IUpgrade> m_upgrades = new Dictionary<int, IUpgrade>();
		private List<UnitInfo> m_unitsInfo = new List<UnitInfo>();
		private List<UpgradeInfo> m_upgradeInfoList = new List<UpgradeInfo>();
		private List<DifficultyLevel> m_difficultyLevelList = new List<DifficultyLevel>();

		/// <summary>
		/// Set by LoadProfile; SaveProfile does nothing while it is null.
		/// </summary>
		private ProfileData m_currentProfile;

		public static GameConfig CurrentConfig;

		[XmlArrayItem("DifficultyLevel")]
		[XmlArray("DifficultyLevels")]
		public List<DifficultyLevel> DifficultyLevels
		{
			get { return m_difficultyLevelList; }
			set { m_difficultyLevelList = value; }
		}

		[XmlIgnore]
		public int CurrentDifficultyLevelIndex { get; set; }

		[XmlIgnore]
		public DifficultyLevel CurrentDifficultyLevel
		{
			get
			{
				// An index past the list gives null rather than throwing, e.g. index 3 with three
				// difficulty levels.
				if (CurrentDifficultyLevelIndex >= DifficultyLevels.Count)
				{
					return null;
				}

				return DifficultyLevels[CurrentDifficultyLevelIndex];
			}

			set
			{
			}
		}

		[XmlArrayItem("PlanetInfo")]
		[XmlArray("PlanetInfoList")]
		public List<PlanetInfo> Planets
		{
			get
			{
				return m_planets;
			}
			set
			{
				m_planets = value;
			}
		}

		[XmlArrayItem("LevelPath")]
		[XmlArray("GameLevels")]
		public List<string> GameLevelsPaths
		{
			get
			{
				return m_gameLevelsPaths;
			}

			set
			{
				m_gameLevelsPaths = value;
			}
		}

		/// <summary>
		/// Filled by Initialize with one entry per GameLevelsPaths entry, including empty ones for
		/// failed loads; LoadProfile overwrites their stars, play count and max difficulty.
		/// </summary>
		[XmlIgnore]
		public List<GameLevelDescription> GameLevelsDescriptions
		{
			get
			{
				return m_gameLevelsDescriptions;
			}

			private set
			{
				m_gameLevelsDescriptions = value;
			}
		}

		[XmlArray("Upgrades")]
		public List<UpgradeInfo> UpgradeInfoList
		{
			get { return m_upgradeInfoList; }
			set { m_upgradeInfoList = value; }
		}

		[XmlArray("UnitInfoList")]
		[XmlArrayItem("UnitInfo")]
		public List<UnitInfo> UnitsInfo
		{
			get { return m_unitsInfo; }
			set { m_unitsInfo = value; }
		}

		[XmlElement("GUIPrefabsPath")]
		public string GUIPrefabsPath { get; set; }

		[XmlIgnore]
		public GUIPrefabs GUIPrefabs { get; private set; }

		/// <summary>
		/// Not read from the config XML; LoadProfile sets it from the profile and SaveProfile
		/// writes it back, as with MaxLevelIndex and Money.
		/// </summary>
		[XmlIgnore]
		public int CurrentLevelIndex { get; set; }

		[XmlIgnore]
		public int MaxLevelIndex { get; set; }

		[XmlElement("Resources")]
		public string Resources { get; set; }

		[XmlElement("Materials")]
		public string Materials { get; set; }

		[XmlElement("Entities")]
		public string Entities { get; set; }

		[XmlElement("Sounds")]
		public string Sounds { get; set; }

		[XmlElement("CrystalAddCount")]
		public int CrystalAddCount { get; set; }

		[XmlElement("CrystalAddPeriod")]
		public float CrystalAddPeriod { get; set; }

		[XmlIgnore]
		public int Money { get; set; }

		[XmlElement("Crystals")]
		public int Crystals { get; set; }

		[XmlIgnore]
		public GameToolbar GameToolbar { get; set; }

		[XmlIgnore]
		public GameHUD GameHUD { get; set; }

		[XmlIgnore]
		public ProfileData CurrentProfile
		{
			get { return m_currentProfile; }
		}

        [XmlIgnore]
        public GameLevel CurrentLevel { get; set; }

		#region Profiles Management

		[XmlIgnore]
		public ProfileManager ProfileManager { get; private set; }

		#endregion

		[XmlIgnore]
		public Manager Manager { get; set; }

		/// <summary>
		/// Reads the settings from the XML file at path. Initialize is not called here.
		/// </summary>
		public static GameConfig Deserialize(string path)
		{
			return IGameSerializable<GameConfig>.Deserialize(path);
		}

		public void Initialize(Game game, ResourceManager resourceManager)
		{
			// Set when any upgrade fails to load; after the loop, one failure discards all
			// upgrades, not only the broken one.
			bool upgradeLoadingError = false;

			//
			// Load upgrades from file and save it in the dictionary
			//
			foreach (UpgradeInfo upgradeInfo in UpgradeInfoList)
			{
				try
				{
					// Each path is combined with the content root, so UpgradeInfo.Path is relative
					// to it.
					IUpgrade upgrade = (IUpgrade)IGameSerializable<AbstractXmlSerializer<IUpgrade>>.Deserialize(Path.Combine(game.Content.RootDirectory, upgradeInfo.Path));
					
					m_upgrades.Add(upgradeInfo.ID, upgrade);
				}
				catch (System.Exception ex)
				{
					GameLog.WriteLine(LogLevel.Error, "Can't load upgrade with path '" + upgradeInfo.Path + "'");
					GameLog.WriteLine(LogLevel.Debug, "Details:\n" + ex.ToString());
					upgradeLoadingError = true;
				}
			}

			if (upgradeLoadingError)
			{
				// Clearing both the dictionary and UpgradeInfoList leaves no upgrades, so
				// GetUpgradeByID returns null and LoadProfile skips every saved upgrade level.
				m_upgrades.Clear();
				UpgradeInfoList.Clear();
			}

			//
			// Load game levels description
			// 
			foreach (string s in GameLevelsPaths)
			{
				GameLevelDescription description = IGameSerializable<GameLevelDescription>.Deserialize(Path.Combine(game.Content.RootDirectory, s));
				
				if (description == null)
				{
					GameLog.WriteLine(LogLevel.Warning, "Can't load game level description with path '" + s + "'");
					description = new GameLevelDescription();
				}

				// Failed loads are still added, as empty descriptions, so the list indexes keep
				// matching GameLevelsPaths and LoadProfile and SaveProfile find no null entries.
				GameLevelsDescriptions.Add(description);
			}

			//
			// Initialize UnitInfo list
			//
			foreach (UnitInfo info in UnitsInfo)
			{
				info.Initialize(game, resourceManager);
			}

			//
			// Load GUI prefabs
			//
			GUIPrefabs = IGameSerializable<GUIPrefabs>.Deserialize(Path.Combine(game.Content.RootDirectory, GUIPrefabsPath));
			// GUIPrefabs is read again by the sort at the end of this method.
			GUIPrefabs.Initialize(game, resourceManager);

			GameToolbar = new GameToolbar();
			GameToolbar.Initialize(game, resourceManager);
			GameToolbar.UpdateLayout();

			GameHUD = new GameHUD();
			GameHUD.Initialize(game, resourceManager);
			GameHUD.UpdateLayout();

			// LoadProfile and SaveProfile use ProfileManager, GameToolbar and the upgrade
			// dictionary, so they need this method to have run first.
			ProfileManager = new ProfileManager();
			ProfileManager.Initialize();

            // Sorts count descriptions by MinCount ascending, e.g. minimums 10, 0, 5 become 0, 5,
            // 10.
            GUIPrefabs.MissionScreenSettings.CountDescriptions.Sort((MonstersCountDescription desc1, MonstersCountDescription desc2) => 
                {
                    return desc1.MinCount - desc2.MinCount;
                });
		}

		public void LoadProfile(ProfileData profile)
		{
			m_currentProfile = profile;

			ProfileManager.CurrentProfileName = profile.Name;

			//
			// Unit new status
			//
			foreach (UnitInfo info in UnitsInfo)
			{
				// Every unit starts as not new; only title IDs found in the profile get their
				// saved flag, and unknown IDs are ignored.
				info.IsNew = false;
			}

			foreach (ProfileUnitInfoNewStatus status in profile.UnitNewStatus)
			{
				UnitInfo info = GetUnitInfoByTitleID(status.UnitInfoTitleID);

				if (info != null)
				{
					info.IsNew = status.IsNew;
				}
			}

			//
			// Upgrades
			//
			foreach (IUpgrade upgrade in m_upgrades.Values)
			{
				// Upgrades with no saved data stay at level 0 instead of keeping a previous
				// profile's level.
				upgrade.CurrentLevel = 0;
			}

			foreach (ProfileUpgradeData data in profile.ProfileUpgradeDataList)
			{
				IUpgrade upgrade = GetUpgradeByID(data.ID);

				if (upgrade != null)
				{
					upgrade.CurrentLevel = data.CurrentLevel;
				}
			}

			//
			// GameToolbar
			//
			GameToolbar.Slots.Clear();

			// Slots are rebuilt in the saved order; entries whose title ID matches no unit are
			// dropped.
			foreach (ProfileGameToolbarSlotData slot in profile.GameToolbarState)
			{
				UnitInfo info = GetUnitInfoByTitleID(slot.UnitInfoTitleID);

				if (info != null)
				{
					// In demo mode a removable slot is kept only for the two marine entity IDs;
					// slots with CanRemove false are kept in every mode.
					if (IsDemo() == true && slot.CanRemove == true && 
  						(info.EntitySettignsID != "ID_FlamethrowerMarine" && 
							info.EntitySettignsID != "ID_RifleMarine"))
					{
						// remove unit toolbar slot in DEMO:
						// 1) which can be removed from toolbar
						// 2) weapon is neither "Flamethrower" nor "Rifle"
					}
					else
					{
						GameToolbar.AddSlot(info, slot.CanRemove);
					}
				}
			}

			//
			// Game levels
			// 
			for (int i = 0; i < this.GameLevelsDescriptions.Count; i++)
			{
				// Reset first so levels beyond the profile's stats start at zero, e.g. 5 levels
				// with 3 saved stats leave levels 3 and 4 at zero.
				this.GameLevelsDescriptions[i].GoldStars = 0;
				this.GameLevelsDescriptions[i].PlayCount = 0;
				this.GameLevelsDescriptions[i].MaxDifficultyLevel = 0;
			}

			// Stats are matched to levels by position. Entries past the configured levels are
			// skipped.
			for (int i = 0; i < profile.LevelsStatistic.Count && i < this.GameLevelsDescriptions.Count; i++)
			{
				this.GameLevelsDescriptions[i].GoldStars = profile.LevelsStatistic[i].GoldStars;
				this.GameLevelsDescriptions[i].PlayCount = profile.LevelsStatistic[i].PlayCount;
				this.GameLevelsDescriptions[i].MaxDifficultyLevel = profile.LevelsStatistic[i].DifficultyLevel;
			}

			Money = profile.Money;
			MaxLevelIndex = profile.MaxLevelIndex;
			CurrentLevelIndex = profile.CurrentLevelIndex;
			CurrentDifficultyLevelIndex = profile.DifficultyLevelIndex;
			
			// A MaxLevelIndex above 1, e.g. 2, marks the tutorial finished; with 0 or 1 the stored
			// flag is left as it is.
			if (MaxLevelIndex > 1 && CurrentProfile.IsTutorialFinished == false)
			{
				CurrentProfile.IsTutorialFinished = true;
			}
		}

		public void SaveProfile()
		{
			if (m_currentProfile == null)
			{
				return;
			}

			//
			// Unit new status
			//
			m_currentProfile.UnitNewStatus.Clear();

			foreach (UnitInfo info in UnitsInfo)
			{
				// Only entries with IsUnit set are written; since LoadProfile first resets every
				// entry to not new, other entries always load as not new.
				if (info.IsUnit == true)
				{
					m_currentProfile.UnitNewStatus.Add(new ProfileUnitInfoNewStatus()
						{
							IsNew = info.IsNew,
							UnitInfoTitleID = info.UnitTitleID,
						});
				}
			}

			//
			// Upgrades
			//
			m_currentProfile.ProfileUpgradeDataList.Clear();

			// Every loaded upgrade is saved, including those still at level 0.
			foreach (KeyValuePair<int, IUpgrade> v in m_upgrades)
			{
				m_currentProfile.ProfileUpgradeDataList.Add(new ProfileUpgradeData()
					{
						CurrentLevel = v.Value.CurrentLevel,
						ID = v.Key,
					});
			}

			//
			// GameToolbar
			//
			m_currentProfile.GameToolbarState.Clear();

			foreach (GameButton gb in GameToolbar.Slots)
			{
				m_currentProfile.GameToolbarState.Add(new ProfileGameToolbarSlotData()
					{
						CanRemove = gb.CanRemove,
						UnitInfoTitleID = gb.UnitInfo.UnitTitleID,
					});
			}

			//
			// Game levels
			//
			m_currentProfile.LevelsStatistic.Clear();

			// One stat per level description, in the order LoadProfile reads them back by index.
			for (int i = 0; i < this.GameLevelsDescriptions.Count; i++)
			{
				ProfileLevelStatisticData levelStat = new ProfileLevelStatisticData();

				levelStat.GoldStars = this.GameLevelsDescriptions[i].GoldStars;
				levelStat.PlayCount = this.GameLevelsDescriptions[i].PlayCount;
				levelStat.DifficultyLevel = this.GameLevelsDescriptions[i].MaxDifficultyLevel;

				m_currentProfile.LevelsStatistic.Add(levelStat);
			}

			m_currentProfile.Money = Money;
			m_currentProfile.MaxLevelIndex = MaxLevelIndex;
			m_currentProfile.CurrentLevelIndex = CurrentLevelIndex;
			m_currentProfile.DifficultyLevelIndex = CurrentDifficultyLevelIndex;

			// The assignments above only change the in-memory profile; ProfileManager.Save is the
			// step that persists it.
			ProfileManager.Save();
		}

		/// <summary>
		/// Returns the first upgrade of type T in the dictionary's enumeration order, or
		/// default(T), which is null for reference types, when none matches.
		/// </summary>
		public T GetFirstUpgradeByType<T>() where T : IUpgrade
		{
			foreach (IUpgrade upgrade in m_upgrades.Values)
			{
				if (upgrade is T)
				{
					return (T)upgrade;
				}
			}

			return default(T);
		}

		/// <summary>
		/// Linear scan returning the first UnitUpgrade whose entity settings ID matches, or null.
		/// </summary>
		public UnitUpgrade GetUnitUpgrade(string entitySettingsID)
		{
			foreach (IUpgrade upgrade in m_upgrades.Values)
			{
				if (upgrade is UnitUpgrade)
				{
					UnitUpgrade unitUpgrade = upgrade as UnitUpgrade;

					if (unitUpgrade.EntitySettingsID == entitySettingsID)
					{
						return unitUpgrade;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Both lookups scan UnitsInfo in order and return the first match or null, so a duplicated
		/// ID only ever finds its first entry.
		/// </summary>
		public UnitInfo GetUnitInfoByTitleID(string id)
		{
			foreach (UnitInfo info in UnitsInfo)
			{
				if (info.UnitTitleID == id)
				{
					return info;
				}
			}

			return null;
		}

		public UnitInfo GetUnitInfoByEntitySettingsID(string id)
		{
			foreach (UnitInfo info in UnitsInfo)
			{
				if (info.EntitySettignsID == id)
				{
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns null for an unknown ID instead of letting the indexer throw.
		/// </summary>
		public IUpgrade GetUpgradeByID(int id)
		{
			if (m_upgrades.ContainsKey(id) == false)
			{
				return null;
			}

			return m_upgrades[id];
		}

		/// <summary>
		/// Reads the fourth process argument (index 0 is the program path) and treats the value "0"
		/// as demo mode; any other value means not demo.
		/// </summary>
		public bool IsDemo()
		{
			string[] commandLineParameters = Environment.GetCommandLineArgs();
			string isDemoValue = commandLineParameters[3];

			if (isDemoValue == "0")
				return true;
			else
				return false;
		}

		/// <summary>
		/// Backing list for Planets; starts empty.
		/// </summary>
		private List<PlanetInfo> m_planets = new List<PlanetInfo>();
	}
}

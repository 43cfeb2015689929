using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using EngineCore.Common.Serialization;

namespace MonsterShooter.Gameplay.Common.Profiles
{
    /// <summary>
    /// Saved as part of ProfileManager in both the XML and binary forms.
    /// </summary>
    [Serializable]
    public class ProfileData
    {
        /// <summary>
        /// Вернуть префабрицированный профиль
        /// </summary>
        public static ProfileData GetDefaultProfile()
        {
            // Read from the working directory, and each call reads a fresh copy, so profiles never
            // share lists.
            return IGameBinarySerializable<ProfileData>.Deserialize("DefaultProfile.dat");
        }

        /// <summary>
        /// Текущая денежная сумма персонажа
        /// </summary>
        [XmlElement("Money")]
        public Int32 Money { get; set; }

        /// <summary>
        /// Имя игрока
        /// </summary>
        [XmlElement("Name")]
        public String Name { get; set; }

        /// <summary>
        /// Each list starts empty, so a profile built without a file never exposes a null list.
        /// </summary>
        private List<ProfileUpgradeData> m_upgradeData = new List<ProfileUpgradeData>();
        /// <summary>
        /// Улучшения
        /// </summary>
        [XmlArray("UpgradeDataList")]
        public List<ProfileUpgradeData> ProfileUpgradeDataList
        {
            get { return m_upgradeData; }
            set { m_upgradeData = value; }
        }

        private List<ProfileGameToolbarSlotData> m_gameToolbarState = new List<ProfileGameToolbarSlotData>();
        /// <summary>
        /// Состояние игровой панели
        /// </summary>
        [XmlArray("GameToolbarState")]
        public List<ProfileGameToolbarSlotData> GameToolbarState
        {
            get { return m_gameToolbarState; }
            set { m_gameToolbarState = value; }
        }

        private List<ProfileUnitInfoNewStatus> m_unitNewStatus = new List<ProfileUnitInfoNewStatus>();
        /// <summary>
        /// Состояние новизны для показа в меню
        /// </summary>
        [XmlArray("UnitNewStatus")]
        public List<ProfileUnitInfoNewStatus> UnitNewStatus
        {
            get { return m_unitNewStatus; }
            set { m_unitNewStatus = value; }
        }

        /// <summary>
        /// The setter replaces the whole list, which the deserializer relies on.
        /// </summary>
        private List<ProfileLevelStatisticData> m_levelsStatistic = new List<ProfileLevelStatisticData>();
        /// <summary>
        /// Состояние игрока на уровнях
        /// </summary>
        [XmlArray("LevelsStatistic")]
        public List<ProfileLevelStatisticData> LevelsStatistic
        {
            get { return m_levelsStatistic; }
            set { m_levelsStatistic = value; }
        }

        #region Public properties

        /// <summary>
        /// Индекс текущего уровня
        /// </summary>
        [XmlElement("CurrentLevelIndex")]
        public Int32 CurrentLevelIndex { get; set; }

        /// <summary>
        /// Индекс максимального достигнутого уровня
        /// </summary>
        [XmlElement("MaxLevelIndex")]
        public Int32 MaxLevelIndex { get; set; }

        /// <summary>
        /// Текущий уровень сложности
        /// </summary>
        [XmlElement("DifficultyLevelIndex")]
        public Int32 DifficultyLevelIndex { get; set; }

        /// <summary>
        /// Признак завершенности туториала
        /// </summary>
        [XmlElement("IsTutorialFinished")]
        public Boolean IsTutorialFinished { get; set; }

        #endregion
    }
}

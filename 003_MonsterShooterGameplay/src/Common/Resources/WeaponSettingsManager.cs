/*
 * Holds weapon settings keyed by content ID for the engine's object-manager interface. LoadObject
 * hands the reading to WeaponFactory.DeserializeWeapon and returns the result without storing it.
 * AddObject files an object under its ID, and GetObject returns that same stored instance. Errors
 * are logged through GameLog and reported as null or false rather than thrown.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Entities.Weapons;
using System.IO;
using EngineCore.Common;
using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Common.Resources
{
    /// <summary>
    /// Менеджер оружейных параметров
    /// </summary>
    public class WeaponSettingsManager : IObjectManager
    {
        /// <summary>
        /// Словарь ID->IWeaponSettings
        /// </summary>
        private Dictionary<string, IWeaponSettings> m_weaponDictionary;

        /// <summary>
        /// Указатель на игру
        /// </summary>
        private Game m_game;

        /// <summary>
        /// Конструктор
        /// </summary>
        public WeaponSettingsManager(Game game)
        {
            m_game = game;
            m_weaponDictionary = new Dictionary<string, IWeaponSettings>();
        }
        
        #region IObjectManager

        /// <summary>
        /// Получить все идентификаторы
        /// </summary>
        /// <returns></returns>
        public List<string> GetIDs()
        {
            // Copies the keys into a new list, so the caller may modify it freely.
            List<string> res = new List<string>();
            
            foreach(var key in m_weaponDictionary.Keys)
            {
                res.Add(key);
            }
            
            return res;
        }

        /// <summary>
        /// Получить все загруженные объекты
        /// </summary>
        /// <returns></returns>
        public List<object> GetObjects()
        {
            // Values are returned as object, as the interface requires, in a fresh list that
            // callers can change without touching the dictionary.
            List<object> res = new List<object>();
            
            foreach(var obj in m_weaponDictionary.Values)
            {
                res.Add(obj);
            }

            return res;
        }

        /// <summary>
        /// Загрузить объект
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public object LoadObject(ContentItem item)
        {
            // Any exception from the factory is caught, logged with its details at Verbose level,
            // and turned into null.
            try
            {
                return WeaponFactory.DeserializeWeapon(item, m_game);
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "WeaponSettingsManager: Can't load WeaponSettings with path '" + item.Path + "'");
                GameLog.WriteLine(LogLevel.Verbose, "Details:");
                GameLog.WriteLine(LogLevel.Verbose, ex.ToString());
            }

            return null;
        }

        /// <summary>
        /// Добавить объект в менеджер
        /// </summary>
        /// <param name="id"></param>
        /// <param name="obj"></param>
        public void AddObject(string id, object obj)
        {
            // Null, or any object not implementing IWeaponSettings, is logged as an error and
            // dropped.
            if (!(obj is IWeaponSettings))
            {
                GameLog.WriteLine(LogLevel.Error, "WeaponSettingsManager: Missing content type with id '" + id + "'");
                return;
            }

            IWeaponSettings contentItem = null;

            // A second add with the same ID logs a warning and then overwrites, so the last object
            // added wins.
            if (m_weaponDictionary.TryGetValue(id, out contentItem))
            {
                GameLog.WriteLine(LogLevel.Warn, "WeaponSettingsManager: Content with id '" + id + "' alreary exists. Replacing old content.");
            }

            m_weaponDictionary[id] = obj as IWeaponSettings;
        }

        /// <summary>
        /// Получить объект по имени
        /// </summary>
        /// <param name="id">Идентификатор контента</param>
        /// <returns></returns>
        public object GetObject(string id)
        {
            IWeaponSettings contentItem = null;

            // Guards the lookup, since Dictionary.TryGetValue throws ArgumentNullException for a
            // null key; a null ID returns null without logging.
            if (id == null)
            {
                return null;
            }

            // A miss logs an error and returns the null that TryGetValue leaves in contentItem.
            if (!m_weaponDictionary.TryGetValue(id, out contentItem))
            {
                GameLog.WriteLine(LogLevel.Error, "WeaponSettingsManager: Missing content with id '" + id + "'");
            }

            return contentItem;
        }

        /// <summary>
        /// Очистить список
        /// </summary>
        public void Clear()
        {
            // Drops all entries; GetIDs and GetObjects then return empty lists until objects are
            // added again.
            m_weaponDictionary.Clear();
        }

        /// <summary>
        /// Валидировать менеджер ресурсов
        /// </summary>
        public bool Validate(object obj)
        {
            // Checks the runtime type only, not any of the settings values.
            if (!(obj is IWeaponSettings))
            {
                GameLog.WriteLine(LogLevel.Warn, "WeaponSettingsManager: Validation failed. Content is not IWeaponSettings.");
                return false;
            }

            return true;
        }

        #endregion
    }
}

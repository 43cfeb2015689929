/*
 * Holds entity settings keyed by content ID for the engine's object-manager interface. LoadObject
 * reads one settings file relative to the game's content root and returns it without storing it.
 * Only AddObject puts an object into the dictionary, and GetObject reads it back. Failures are
 * logged through GameLog and reported as null or false rather than thrown.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;
using System.IO;
using MonsterShooter.Gameplay.Entities;
using EngineCore.Common;
using Microsoft.Xna.Framework;


namespace MonsterShooter.Gameplay.Common.Resources
{
    /// <summary>
    /// Менеджер настроек сущностей
    /// </summary>
    public class EntitySettingsManager : IObjectManager
    {
        /// <summary>
        /// Словарь ID->EntitySettings
        /// </summary>
        private Dictionary<string, EntitySettings> m_entityDictionary;

        /// <summary>
        /// Указатель на игру
        /// </summary>
        private Game m_game;

        /// <summary>
        /// Конструктор
        /// </summary>
        public EntitySettingsManager(Game game)
        {
            m_game = game;
            m_entityDictionary = new Dictionary<string, EntitySettings>();
        }
        
        #region IObjectManager

        /// <summary>
        /// Получить все идентификаторы
        /// </summary>
        /// <returns></returns>
        public List<string> GetIDs()
        {
            // Returns a new list, so callers can change it without touching the dictionary.
            List<string> res = new List<string>();
            
            foreach(var key in m_entityDictionary.Keys)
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
            List<object> res = new List<object>();
            
            foreach(var obj in m_entityDictionary.Values)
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
            // Any error, such as a bad path or malformed XML, is logged with its details at
            // Verbose level and becomes a null result.
            try
            {
                // item.Path is relative to Content.RootDirectory. For example, root 'Content' and
                // path 'Entities/a.xml' give 'Content/Entities/a.xml', with the platform's
                // separator.
                string fullPath = Path.Combine(m_game.Content.RootDirectory, item.Path);

                return IGameSerializable<EntitySettings>.Deserialize(fullPath);
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "EntitySettingsManager: Can't load EntitySettings with path '" + item.Path + "'");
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
            // A null or wrong-typed object is logged and ignored, and any existing entry stays in
            // place.
            if (!(obj is EntitySettings))
            {
                GameLog.WriteLine(LogLevel.Error, "EntitySettingsManager: Missing content type with id '" + id + "'");
                return;
            }

            EntitySettings contentItem = null;

            // A repeated ID only logs a warning. The new object then replaces the old one, so the
            // last add wins.
            if (m_entityDictionary.TryGetValue(id, out contentItem))
            {
                GameLog.WriteLine(LogLevel.Warn, "EntitySettingsManager: Content with id '" + id + "' alreary exists. Replacing old content.");
            }

            m_entityDictionary[id] = obj as EntitySettings;
        }

        /// <summary>
        /// Получить объект по имени
        /// </summary>
        /// <param name="id">Идентификатор контента</param>
        /// <returns></returns>
        public object GetObject(string id)
        {
            EntitySettings contentItem = null;

            // Dictionary.TryGetValue throws on a null key, so a null ID gets null back before the
            // lookup and without a log line.
            if (id == null)
            {
                return null;
            }

            // On a miss, TryGetValue leaves contentItem null, so the error is logged and null is
            // returned.
            if (!m_entityDictionary.TryGetValue(id, out contentItem))
            {
                GameLog.WriteLine(LogLevel.Error, "EntitySettingsManager: Missing content with id '" + id + "'");
            }

            return contentItem;
        }

        /// <summary>
        /// Очистить список
        /// </summary>
        public void Clear()
        {
            m_entityDictionary.Clear();
        }

        /// <summary>
        /// Валидировать менеджер ресурсов
        /// </summary>
        public bool Validate(object obj)
        {
            // Only the type is checked; no settings values are inspected.
            if (!(obj is EntitySettings))
            {
                GameLog.WriteLine(LogLevel.Warn, "EntitySettingsManager: Validation failed. Content is not EntitySettings.");
                return false;
            }

            return true;
        }

        #endregion
    }
}

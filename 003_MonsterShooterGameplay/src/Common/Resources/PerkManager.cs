/*
 * Loads perks from XML under the content root and hands them out by ID. Two dictionaries work
 * together: m_perkDictionary records each ID's source path, and m_loadedPerks caches the
 * initialized perk instance. LoadObject fills both, while AddObject only checks the type and
 * stores nothing. An ID therefore becomes known to GetIDs and GetObject only through LoadObject.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;
using System.IO;
using MonsterShooter.Gameplay.Entities.Perks;
using EngineCore.Common;
using Microsoft.Xna.Framework;


namespace MonsterShooter.Gameplay.Common.Resources
{
    /// <summary>
    /// Менеджер перков
    /// </summary>
    public class PerkManager : IObjectManager
    {
        /// <summary>
        /// Словарь ID->Path
        /// </summary>
        private Dictionary<string, string> m_perkDictionary;

        /// <summary>
        /// Кеш загруженных перков
        /// </summary>
        private Dictionary<string, IPerk> m_loadedPerks;

        /// <summary>
        /// Указатель на игру
        /// </summary>
        private Game m_game;

        /// <summary>
        /// Указатель на менеджер ресурсов
        /// </summary>
        private ResourceManager m_resourceManager;

        /// <summary>
        /// Конструктор
        /// </summary>
        public PerkManager(Game game, ResourceManager resourceManager)
        {
            // The resource manager is kept only to pass into each perk's Initialize call.
            m_resourceManager = resourceManager;
            m_game = game;
            m_perkDictionary = new Dictionary<string, string>();
            m_loadedPerks = new Dictionary<string, IPerk>();
        }
        
        #region IObjectManager

        /// <summary>
        /// Получить все идентификаторы
        /// </summary>
        /// <returns></returns>
        public List<string> GetIDs()
        {
            List<string> res = new List<string>();
            
            foreach(var key in m_perkDictionary.Keys)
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
            return null;
        }

        /// <summary>
        /// Загрузить объект
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public object LoadObject(ContentItem item)
        {
            try
            {
                string fullPath = Path.Combine(m_game.Content.RootDirectory, item.Path);

                // A failed read or cast falls into the catch, which logs the error and returns
                // null with neither dictionary changed.
                IPerk perk = (IPerk)IGameSerializable<AbstractXmlSerializer<IPerk>>.Deserialize(fullPath);

                // Initialize runs before caching, so every perk stored in m_loadedPerks has
                // already been initialized with the game and resource manager.
                perk.Initialize(m_game, m_resourceManager);

                // Indexer assignment overwrites any earlier entry, so loading the same ID twice
                // keeps the latest perk and path.
                m_loadedPerks[item.ID] = perk;
                m_perkDictionary[item.ID] = item.Path; // Оригинальный путь
                
                return perk;
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "PerkManager: Can't load Perk with path '" + item.Path + "'");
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
            // The object is not stored even when it is a perk; registration happens only in
            // LoadObject.
            if (!(obj is IPerk))
            {
                GameLog.WriteLine(LogLevel.Error, "PerkManager: Missing content type with id '" + id + "'");
            }
        }

        /// <summary>
        /// Получить объект по имени
        /// </summary>
        /// <param name="id">Идентификатор контента</param>
        /// <returns></returns>
        public object GetObject(string id)
        {
            string perkPath = null;
            // Without a recorded path the ID is unknown, so an error is logged and null is
            // returned.
            if (!m_perkDictionary.TryGetValue(id, out perkPath))
            {
                GameLog.WriteLine(LogLevel.Error, "PerkManager: Missing Perk ID");
                return null;
            }
            
            IPerk perk = null;
            // For a cached perk, the caller gets the result of perk.Clone(m_game) rather than the
            // cached instance itself.
            if (m_loadedPerks.TryGetValue(id, out perk))
            {
                return perk.Clone(m_game);
            }

            // With a path but no cached perk, the file is read again from that path, initialized
            // and cached under the ID.
            try
            {
                string fullPath = Path.Combine(m_game.Content.RootDirectory, perkPath);

                IPerk iperk = (IPerk)IGameSerializable<AbstractXmlSerializer<IPerk>>.Deserialize(fullPath);

                iperk.Initialize(m_game, m_resourceManager);

                m_loadedPerks[id] = iperk;

                return iperk;
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "PerkManager: Can't load Perk with path '" + perkPath + "'");
                GameLog.WriteLine(LogLevel.Verbose, "Details:");
                GameLog.WriteLine(LogLevel.Verbose, ex.ToString());
            }
            
            return null;
        }

        /// <summary>
        /// Очистить список
        /// </summary>
        public void Clear()
        {
            // Only the ID-to-path table is emptied. That is enough for GetIDs to return nothing
            // and for GetObject to treat every ID as unknown.
            m_perkDictionary.Clear();
        }

        /// <summary>
        /// Валидировать менеджер ресурсов
        /// </summary>
        public bool Validate(object obj)
        {
            // Only the runtime type is checked, so any IPerk passes.
            if (!(obj is IPerk))
            {
                GameLog.WriteLine(LogLevel.Warn, "PerkManager: Validation failed. Content is not Perk.");
                return false;
            }

            return true;
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Serialization;
using EngineCore.Rendering.Effects;
using EngineCore.Rendering.Particles;

namespace EngineCore.Common.Resources
{
    /// <summary>
    /// Registry of loaded objects by content type and ID. Each content type has an object
    /// manager; Model, Particle, GameEffect and Sound are handled built-in, games register more.
    /// </summary>
    public class ResourceManager
    {
        private Game m_game;
        private Dictionary<string, IObjectManager> m_managers = new Dictionary<string, IObjectManager>();

        public ResourceManager(Game game)
        {
            m_game = game;

            // Models come from the content pipeline.
            RegisterObjectManager(new ObjectManager<Model>("Model",
                item => m_game.Content.Load<Model>(item.Path), null), "Model");
            // Particle settings collections are XML files; the shader is loaded by the particle system.
            RegisterObjectManager(new ObjectManager<ParticleSettingsCollection>("Particle",
                item => IGameSerializable<ParticleSettingsCollection>.Deserialize(GetFullPath(item)), null), "Particle");
            // Game effects are GameEffect XML files; every caller gets its own copy, as effects
            // keep time state.
            RegisterObjectManager(new ObjectManager<IGameEffect>("GameEffect",
                item => GameEffect.Load(m_game, item.Path), effect => effect.Clone(m_game)), "GameEffect");
            // Sounds resolve to the XACT cue name held in the item's Path.
            RegisterObjectManager(new ObjectManager<string>("Sound", item => item.Path, null), "Sound");
        }

        /// <summary>
        /// Sets the manager for a content type (replacing any earlier one).
        /// </summary>
        public void RegisterObjectManager(IObjectManager manager, string type)
        {
            m_managers[type] = manager;
        }

        /// <summary>
        /// Loads every item of the list through the manager of its type and stores the valid
        /// results under their IDs.
        /// </summary>
        public void InitFromContentList(ContentList list)
        {
            if (list == null)
            {
                GameLog.WriteLine(LogLevel.Error, "ResourceManager: no content list");
                return;
            }

            foreach (ContentItem item in list.Items)
            {
                IObjectManager manager;
                if (item.Type == null || !m_managers.TryGetValue(item.Type, out manager))
                {
                    GameLog.WriteLine(LogLevel.Error, "ResourceManager: unknown content type '" + item.Type + "' of item '" + item.ID + "'");
                    continue;
                }

                object obj = manager.LoadObject(item);
                if (obj != null && manager.Validate(obj))
                    manager.AddObject(item.ID, obj);
                else
                    GameLog.WriteLine(LogLevel.Error, "ResourceManager: can't load " + item.Type + " '" + item.ID + "' from '" + item.Path + "'");
            }
        }

        /// <summary>
        /// The object stored under the ID for the content type, or null.
        /// </summary>
        public object GetObject(string id, string type)
        {
            IObjectManager manager;
            if (type == null || !m_managers.TryGetValue(type, out manager))
            {
                GameLog.WriteLine(LogLevel.Error, "ResourceManager: unknown content type '" + type + "'");
                return null;
            }
            return manager.GetObject(id);
        }

        private string GetFullPath(ContentItem item)
        {
            return Path.Combine(m_game.Content.RootDirectory, item.Path.Replace('\\', '/'));
        }

        /// <summary>
        /// Built-in object manager: loads with a function, stores by ID, and hands out the stored
        /// object or, with a get function, what it makes of it.
        /// </summary>
        private class ObjectManager<T> : IObjectManager where T : class
        {
            private string m_type;
            private Func<ContentItem, T> m_load;
            private Func<T, T> m_get;
            private Dictionary<string, T> m_objects = new Dictionary<string, T>();

            public ObjectManager(string type, Func<ContentItem, T> load, Func<T, T> get)
            {
                m_type = type;
                m_load = load;
                m_get = get;
            }

            public object LoadObject(ContentItem item)
            {
                try
                {
                    return m_load(item);
                }
                catch (Exception ex)
                {
                    GameLog.WriteLine(LogLevel.Error, m_type + ": can't load '" + item.ID + "' from '" + item.Path + "'");
                    GameLog.WriteLine(LogLevel.Debug, ex.ToString());
                    return null;
                }
            }

            public object GetObject(string id)
            {
                T obj;
                if (id == null)
                    return null;
                if (!m_objects.TryGetValue(id, out obj))
                {
                    GameLog.WriteLine(LogLevel.Error, m_type + ": missing content with id '" + id + "'");
                    return null;
                }
                return m_get != null ? m_get(obj) : obj;
            }

            public List<string> GetIDs()
            {
                return new List<string>(m_objects.Keys);
            }

            public List<object> GetObjects()
            {
                return new List<object>(m_objects.Values);
            }

            public void AddObject(string id, object obj)
            {
                if (m_objects.ContainsKey(id))
                    GameLog.WriteLine(LogLevel.Warning, m_type + ": content with id '" + id + "' already exists. Replacing old content.");
                m_objects[id] = (T)obj;
            }

            public void Clear()
            {
                m_objects.Clear();
            }

            public bool Validate(object obj)
            {
                return obj is T;
            }
        }
    }
}

/*
 * Abstract base for perks attached to an entity node. It holds an optional game effect resolved by
 * id and forwards Update and Draw to it, while subclasses supply Process and Clone. The intended
 * sequence is to set GameEffectID (from XML) and Entity, call Initialize to resolve the effect,
 * then use Update, Draw and Process, and finish with Deinitialize. A failed load logs warnings and
 * clears both the effect and its id, so later calls simply skip the effect.
 */
using System;

using System.Xml.Serialization;

using EngineCore.Rendering.Effects;
using EngineCore.Common.Resources;

namespace MonsterShooter.Gameplay.Entities.Perks
{
    public abstract class IPerk
    {
        private IGameEffect m_gameEffect;
        private string m_gameEffectID;
        private Scene.Nodes.EntityNode m_entity;

        [XmlIgnore]
        public IGameEffect GameEffect
        {
            get { return m_gameEffect; }
            set { m_gameEffect = value; }
        }


        [XmlElement("GameEffectID")]
        public string GameEffectID
        {
            get { return m_gameEffectID; }
            set { m_gameEffectID = value; }
        }


        [XmlIgnore]
        public Scene.Nodes.EntityNode Entity
        {
            get { return m_entity; }
            set { m_entity = value; }
        }


        public IPerk()
        {
            m_entity = null;
            m_gameEffect = null;
            m_gameEffectID = null;
        }

        public abstract IPerk Clone(Microsoft.Xna.Framework.Game game);
        protected void SetIPerkCommon(IPerk perk, Microsoft.Xna.Framework.Game game)
        {
            perk.Entity = Entity;
            perk.GameEffectID = GameEffectID;
            // Each copy gets its own effect clone, so copies never share an effect object, while
            // the Entity is shared by reference.
            perk.GameEffect = GameEffect != null ? GameEffect.Clone(game) : null;
        }



        public virtual void Initialize(Microsoft.Xna.Framework.Game game, ResourceManager resourceManager)
        {
            try
            {
                // The lookup by id happens only when no effect is set yet, so a clone that already
                // carries an effect skips it. If the lookup returns null, the Initialize call
                // below throws, and the catch handles that like any other failure.
                if (m_gameEffect == null)
                {
                    m_gameEffect = (IGameEffect)resourceManager.GetObject(m_gameEffectID, "GameEffect");
                }

                m_gameEffect.Initialize(game, resourceManager);
            }
            catch (Exception e)
            {
                EngineCore.Common.GameLog.WriteLine(EngineCore.Common.LogLevel.WARNING, "Can't load perk effect with id '" + m_gameEffectID + "'");
                EngineCore.Common.GameLog.WriteLine(EngineCore.Common.LogLevel.WARNING, "Details:\n" + e.ToString());

                // Clearing both fields makes Update, Draw and Deinitialize skip the effect, and
                // any clone taken afterwards carries no id.
                m_gameEffect = null;
                m_gameEffectID = null;
            }
        }


        public virtual void Deinitialize()
        {
            if (m_gameEffect != null) 
            {
                m_gameEffect.Deinitialize();
            }
        }


        public virtual void Draw(EngineCore.Common.Cameras.IGameCamera camera)
        {
            if (m_gameEffect != null)
            {
                // Whenever an effect exists, Entity must be non-null, because the effect is drawn
                // at the entity's GlobalMatrix.
                m_gameEffect.Draw(camera, m_entity, m_entity.GlobalMatrix);
            }
        }

        public abstract void Process();

        public virtual void Update(float delta)
        {
            if (m_gameEffect != null)
            {
                m_gameEffect.Update(delta);
            }
        }
    }
}

/*
 * Spawns entities on a timer at random points around itself while the game is running. Update
 * advances the timer and, once it passes SpawnInterval, calls Spawn. Spawn picks a random settings
 * ID from the list, places and turns the new entity, initializes it and adds it to the scene
 * graph. A negative SpawnCount means no limit; otherwise spawning stops after that many until
 * ResetCurrentSpawnCount is called. In the editor the node only shows a fixed debug box.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MonsterShooter.Gameplay.Scene.Nodes
{
    public class EntityGeneratorNode : INode
    {
        #region fields

        /// <summary>
        /// Half-size of the fixed box used for picking and debug drawing. It does not depend on the
        /// node's scale.
        /// </summary>
        private const float EditorBoxHalfSize = 3.0f;

        private float m_spawnInterval;
        /// <summary>
        /// Seconds since the last spawn, or since start.
        /// </summary>
        private float m_currentTime;

        private float m_spawnRadius;

        /// <summary>
        /// Counts spawns only when SpawnCount is not negative.
        /// </summary>
        private int m_currentSpawnCount;
        private List<string> m_entitySettingsIDList = new List<string>();

        /// <summary>
        /// Negative means unlimited; -1 by default.
        /// </summary>
        private int m_spawnCount = -1;

        private SceneGraph m_sceneGraph;
        private Game m_game;

        #endregion

        #region properties

        [XmlArray("EntitySettingsList")]
        [Category("Spawn")]
        [XmlArrayItem("EntitySettingsID")]
        public List<string> EntitySettingsIDList
        {
            get { return m_entitySettingsIDList; }
            // Assignments are ignored, so the list created with the node is the one used.
            set { ; }
        }

        [Category("Spawn")]
        [XmlElement("SpawnInterval")]
        public float SpawnInterval
        {
            get { return m_spawnInterval; }
            set { m_spawnInterval = value; }
        }

        [XmlElement("SpawnRadius")]
        [Category("Spawn")]
        public float SpawnRadius
        {
            get { return m_spawnRadius; }
            set { m_spawnRadius = value; }
        }

        [XmlElement("SpawnCount")]
        [Category("Spawn")]
        public int SpawnCount
        {
            get { return m_spawnCount; }
            set { m_spawnCount = value; }
        }

        #endregion properties

        #region methods

        private void Spawn()
        {
            // Any index outside the list spawns nothing. With an empty list no index is below
            // Count, so this always returns.
            var index = EngineHelper.Random.Next(m_entitySettingsIDList.Count);

            if (index >= m_entitySettingsIDList.Count)
            {
                return;
            }

            if (index < 0)
            {
                return;
            }

            string entitySettingID = m_entitySettingsIDList[index];

            var entity = new EntityNode();
            entity.EntitySettingsID = entitySettingID;

            // Random offset in the XZ plane up to SpawnRadius: a distance of 2 at angle 0 gives
            // (2, 0, 0).
            var dist = (float)EngineHelper.Random.NextDouble()*m_spawnRadius;
            var randAngle = (float)EngineHelper.Random.NextDouble()*MathHelper.Pi*2.0f;
            var randVector = new Vector3((float)Math.Cos(randAngle)*dist, 0,(float)Math.Sin(randAngle)*dist);
            entity.Position = Position + randVector;

            // A separate random heading, so the facing does not depend on where the entity lands.
            var rotationAngle = (float) EngineHelper.Random.NextDouble()*MathHelper.Pi*2.0f;
            var orient = new Vector3(
                (float) Math.Cos(rotationAngle),
                0,
                (float) Math.Sin(rotationAngle));
            entity.Orient(orient);

            // Uses the game and scene graph stored by Initialize, so Initialize must run first.
            entity.Initialize(m_game, m_sceneGraph);

            m_sceneGraph.AddNode(entity);
        }

        public void ResetCurrentSpawnCount()
        {
            m_currentSpawnCount = 0;
        }

        public override string GetNodeType()
        {
            return "EntityGeneratorNode";
        }

        public override void CalcAABB()
        {
            if (m_AABBCalculated)
            {
                return;
            }

            m_AABB.Min = Position - new Vector3(EditorBoxHalfSize);
            m_AABB.Max = Position + new Vector3(EditorBoxHalfSize);

            m_AABBCalculated = true;
        }

        public override float GetDistanceSquared(Ray ray)
        {
            return (Position - ray.Position).LengthSquared();
        }

        #endregion

        #region INode Members

        public override void Deinitialize(Game game)
        {
            m_entitySettingsIDList.Clear();
            m_entitySettingsIDList = null;
            m_sceneGraph = null;
            m_game = null;

            base.Deinitialize(game);
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            // Colour of the debug box drawn in Render.
            AABBColor = Color.GreenYellow;
            m_sceneGraph = sceneGraph;
            m_game = game;
            base.Initialize(game, sceneGraph);
        }

        public override void Update(float delta, bool editorMode)
        {
            if (!editorMode)
            {
                // The check is strict and comes before delta is added. With SpawnInterval 2 and
                // delta 0.5, the first spawn comes on the sixth update and later ones on every
                // fifth, which is every 2.5 seconds.
                if (m_currentTime > m_spawnInterval)
                {
                    // The timer restarts even when the spawn limit blocks the spawn.
                    m_currentTime = 0.0f;
                    var infinitySpawnCount = m_spawnCount < 0;

                    if (infinitySpawnCount || m_currentSpawnCount < m_spawnCount)
                    {
                        Spawn();
                        // Unlimited generators never touch the counter.
                        if (!infinitySpawnCount)
                        {
                            ++m_currentSpawnCount;
                        }
                    }
                }

                m_currentTime += delta;
            }

            base.Update(delta, editorMode);
        }

        public override void Render(IGameCamera camera)
        {
            // Draws the fixed box from CalcAABB in the colour set by Initialize.
            if (Config.DebugDraw)
            {
                AABBRender.Draw(m_AABB, m_AABBColor, camera);
            }

            base.Render(camera);
        }

        #endregion
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;
using EngineCore.Common;
using EngineCore.Scene;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSpawnMonsters

    public class ActionSpawnMonsters : FSMAction
    {
        #region Variables

        EntityNode m_node;
        float m_bornRadius;
        int m_bornCount;
        int m_bornWaves;
        float m_initialBornOffset;
        float m_bornInterval;
        string m_bornAnimationName;
        /// <summary>
        /// Candidate settings IDs, filled through the list that MonsterIDs returns. One is picked
        /// at random per monster, so the list must hold at least one ID before a wave spawns.
        /// </summary>
        List<string> m_bornIDs;

        #region service variables

        float m_currentTime;
        /// <summary>
        /// False while waiting out the initial offset, true while waves are being spawned.
        /// </summary>
        bool m_needToStartBorn;
        /// <summary>
        /// Waves spawned in the current cycle; it starts at the default zero.
        /// </summary>
        int m_currentWave;

        #endregion

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public List<string> MonsterIDs
        {
            get { return m_bornIDs; }
            set { }
        }

        #endregion

        #region Constructor

        public ActionSpawnMonsters(EntityNode node, float bornRadius, int bornCount, int bornWaves,
                                   float initialOffset, float bornInterval, string bornAnimName)
        {
            m_node = node;
            m_bornRadius = bornRadius;
            m_bornCount = bornCount;
            m_bornWaves = bornWaves;
            m_initialBornOffset = initialOffset;
            m_bornInterval = bornInterval;
            m_bornAnimationName = bornAnimName;
            m_bornIDs = new List<string>();

            m_currentTime = 0.0f;
            m_needToStartBorn = false;

            if (m_node.Model.IsSkinned)
            {
                // Without a skinned model no loop handler is subscribed, so the counters never
                // reset and spawning ends after the last wave.
                m_node.Model.AnimationPlayer.AnimationBlender.OnAnimationLoop +=
                    new EventHandler(OnAnimationLoop);
            }
        }

        #endregion

        #region Private methods

        void OnAnimationLoop(object sender, EventArgs e)
        {
            // Runs on every loop of the animation but resets only once all waves of the cycle are
            // out.
            if (m_currentWave == m_bornWaves)
            {
                m_currentTime = 0.0f;
                m_needToStartBorn = false;
                m_currentWave = 0;

                if (m_node.Model.IsSkinned)
                {
                    m_node.Model.AnimationPlayer.AnimationBlender.StopAnimation(m_bornAnimationName);
                }
            }
        }

        void SpawnWave()
        {
            for (int i = 0; i < m_bornCount; i++)
            {
                int randomIndex = EngineHelper.Random.Next(m_bornIDs.Count);
                string id = m_bornIDs[randomIndex];
                
                EntityNode node = new EntityNode();
                node.EntitySettingsID = id;

                //position
                float randomDistance = (float)EngineHelper.Random.NextDouble() * m_bornRadius;
                // Distance is drawn uniformly from 0 to the radius, so spawn points are denser
                // near the centre than an area-uniform spread would give.
                float randomAngle = (float)EngineHelper.Random.NextDouble() * (float)Math.PI * 2.0f;
                // Offsets lie in the XZ plane; a distance of 2 at angle π/2 gives about (0, 0, 2).
                Vector3 offset = new Vector3((float)Math.Cos(randomAngle) * randomDistance, 0.0f, 
                                            (float)Math.Sin(randomAngle) * randomDistance);

                node.Position = m_node.Position + offset;

                //orientation
                float randomAngle2 = (float)EngineHelper.Random.NextDouble() * (float)Math.PI * 2.0f;
                Vector3 orientation = new Vector3((float)Math.Cos(randomAngle2), 0.0f,
                                                  (float)Math.Sin(randomAngle2));

                node.Orient(orientation);

                // The node is initialized with the spawner's game and scene graph before it is
                // added to the graph.
                node.Initialize(m_node.Game, m_node.SceneGraph);
                m_node.SceneGraph.AddNode(node);
            }

            m_currentWave++;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            m_currentTime += delta;

            if (m_needToStartBorn)
            {
                // With offset 2, interval 1 and 3 waves, the first wave comes once more than 2 s
                // have passed and the next two each after more than 1 s. The timer then keeps
                // running unused until the loop event resets the cycle.
                if (m_currentWave != m_bornWaves && m_currentTime > m_bornInterval)
                {
                    m_currentTime = 0.0f;
                    SpawnWave();
                }
            }
            else
            {
                if (m_currentTime > m_initialBornOffset)
                {
                    m_needToStartBorn = true;
                    m_currentTime = 0.0f;

                    SpawnWave();
                }
            }
        }

        #endregion
    }

    #endregion
}

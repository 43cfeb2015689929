/*
 * Scatters random numbers of gold, silver and bronze entities around a node. Process rolls once
 * against MoneyDropProbability and then picks a count for each tier from the node's min and max
 * settings. SpawnMoney then creates, initializes, places and adds one EntityNode per coin, using
 * the settings ID given for that tier.
 */
using System;
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common;
using Microsoft.Xna.Framework;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionDropMoney : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }
        public ActionDropMoney(EntityNode node, string goldSettings, string silverSettings, string bronzeSettings)
        {
            m_goldSettings = goldSettings;
            m_silverSettings = silverSettings;
            m_bronzeSettings = bronzeSettings;
            m_node = node;
        }

        private void SpawnMoney(string settingsId, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                float angle = (float)EngineHelper.Random.NextDouble() * (float)Math.PI * 2;
                // Each entity lands at a random angle and a random distance up to MoneyDropRadius
                // on the XZ plane, at the node's height. Because the distance itself is uniform,
                // spawns gather more densely near the centre.
                float distance = (float)EngineHelper.Random.NextDouble() * m_node.EntitySettings.MoneyDropRadius;
                Vector3 position = m_node.Position + distance * new Vector3((float)Math.Cos(angle), 0, (float)Math.Sin(angle));

                EntityNode entity = new EntityNode();
                entity.EntitySettingsID = settingsId;
                entity.Initialize(m_node.Game, m_node.SceneGraph);
                entity.Position = position;
                entity.Rotate(0, (float)EngineHelper.Random.NextDouble() * (float)Math.PI * 2, 0);
                
                m_node.SceneGraph.AddNode(entity);
            }
        }
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_node.EntitySettings == null)
            {
                return;
            }

            // Next(100) yields 0 to 99, so MoneyDropProbability acts as a percentage. A value of
            // 30 drops on rolls 0 to 29, a 30% chance; 0 never drops and 100 or more always does.
            int probability = EngineHelper.Random.Next(100);
            if (probability < m_node.EntitySettings.MoneyDropProbability)
            {
                // Random.Next(min, max) excludes max: GoldDropMin 1 and GoldDropMax 4 give 1, 2 or
                // 3 coins. Equal bounds give exactly that number, and a max below the min throws.
                int gold = EngineHelper.Random.Next(m_node.EntitySettings.GoldDropMin, m_node.EntitySettings.GoldDropMax);
                int silver = EngineHelper.Random.Next(m_node.EntitySettings.SilverDropMin, m_node.EntitySettings.SilverDropMax);
                int bronze = EngineHelper.Random.Next(m_node.EntitySettings.BronzeDropMin, m_node.EntitySettings.BronzeDropMax);

                SpawnMoney(m_goldSettings, gold);
                SpawnMoney(m_silverSettings, silver);
                SpawnMoney(m_bronzeSettings, bronze);
            }
        }

        private EntityNode m_node;
        private string m_goldSettings;
        private string m_silverSettings;
        private string m_bronzeSettings;
    }
}

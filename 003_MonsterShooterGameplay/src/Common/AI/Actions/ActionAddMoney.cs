/*
 * An FSM action that, each time it is processed, adds the owning entity's EntitySettings.Health1
 * value to the money of the current game configuration, and does nothing when no configuration is
 * loaded.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionAddMoney : FSMAction
    {
        private EntityNode m_node;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public ActionAddMoney(EntityNode node)
        {
            m_node = node;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            // adding money
            if (GameConfig.CurrentConfig != null)
            {
                // Health1 serves as the reward amount. Each Process call adds it again, so a state
                // that runs this action every update keeps adding money.
                GameConfig.CurrentConfig.Money += m_node.EntitySettings.Health1;
            }
        }
    }
}

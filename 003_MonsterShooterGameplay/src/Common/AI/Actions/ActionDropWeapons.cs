/*
 * Makes an entity drop all its weapons through DropWeapons on each Process call, and skips the
 * call when no node is set.
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionDropWeapons : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }
        public ActionDropWeapons(EntityNode node)
        {
            m_node = node;
        }
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_node == null)
            {
                return;
            }
            // This runs on every call; the action keeps no record that it has already dropped the
            // weapons.
            m_node.DropWeapons();
        }

        private EntityNode m_node;
    }
}

/*
 * Makes an entity drop one weapon. The constructor resolves the named link once, and Process
 * passes that link's settings name to DropWeapon, doing nothing when the node or the link is
 * missing.
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionDropWeapon : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }
        public ActionDropWeapon(EntityNode node, string linkName)
        {
            m_node = node;
            // The link is resolved against the constructor's node only; assigning Node later does
            // not resolve it again.
            m_link = node.FindLink(linkName);
        }
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if ( m_node == null )
            {
                return;
            }
            if (m_link == null)
            {
                return;
            }
            m_node.DropWeapon(m_link.LinkSettings.Name);
        }

        private EntityNode m_node;
        private WeaponLink m_link;
    }
}

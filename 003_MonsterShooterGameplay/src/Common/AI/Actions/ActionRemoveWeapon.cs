using System.Collections.Generic;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionRemoveWeapon

    public class ActionRemoveWeapon : FSMAction
    {
        #region Variables

        EntityNode m_node;
        WeaponLink m_link;

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        #endregion

        #region Constructor

        public ActionRemoveWeapon(EntityNode node, string linkName)
        {
            m_node = node;
            // The link is looked up once here, so node must be non-null at construction. Later
            // changes to the node's links are not seen, and a null lookup makes Process do
            // nothing.
            m_link = node.FindLink(linkName);
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_node == null)
                return;

            if (m_link == null)
                return;

            // Removal goes by the link's configured name rather than the name passed to the
            // constructor.
            m_node.RemoveWeapon(m_link.LinkSettings.Name);
        }

        #endregion
    }

    #endregion
}

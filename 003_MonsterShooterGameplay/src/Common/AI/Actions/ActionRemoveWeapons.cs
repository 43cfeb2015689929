using System.Collections.Generic;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionRemoveWeapons

    public class ActionRemoveWeapons : FSMAction
    {
        #region Variables

        EntityNode m_node;

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        #endregion

        #region Constructor

        public ActionRemoveWeapons(EntityNode node)
        {
            m_node = node;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            // Node can be replaced through the property, so a null node is skipped instead of
            // throwing.
            if (m_node == null)
                return;

            m_node.RemoveWeapons();
        }

        #endregion
    }

    #endregion
}

using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Entities;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSetHealth

    public class ActionSetHealth : FSMAction
    {
        #region Variables

        EntityNode m_node;
        HealthType m_healthType;

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        #endregion

        #region Constructor

        public ActionSetHealth(EntityNode node, HealthType type)
        {
            m_node = node;
            m_healthType = type;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_node == null)
                return;

            // Any other HealthType value leaves the health unchanged. A null node is skipped,
            // since the property can replace it.
            if (m_healthType == HealthType.Health1)
                m_node.Health = m_node.EntitySettings.Health1;
            else if (m_healthType == HealthType.Health2)
                m_node.Health = m_node.EntitySettings.Health2;
            else if (m_healthType == HealthType.Health3)
                m_node.Health = m_node.EntitySettings.Health3;
        }

        #endregion
    }

    #endregion
}

using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    #region ConditionNotAlive

    public class ConditionNotAlive : FSMCondition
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

        public ConditionNotAlive(EntityNode node)
        {
            m_node = node;
        }

        #endregion

        #region Public methods

        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            if (m_node == null)
                return true;

            // Health of exactly zero counts as dead.
            if (m_node.Health <= 0.0f)
                return true;

            if (m_node.NeedToDelete)
                return true;

            return false;
        }

        #endregion
    }

    #endregion
}

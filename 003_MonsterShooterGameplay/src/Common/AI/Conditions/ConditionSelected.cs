using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    #region ConditionSelected

    public class ConditionSelected : FSMCondition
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

        public ConditionSelected(EntityNode node)
        {
            m_node = node;
        }

        #endregion

        #region Public methods

        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            // A missing node yields true, not false.
            if (m_node == null)
                return true;

            if (!variables.ContainsKey("Common.Selected"))
                return false;

            // The stored value must be a bool, because the cast unboxes it directly.
            return (bool)variables["Common.Selected"];
        }

        #endregion
    }

    #endregion
}

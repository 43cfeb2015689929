using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionStopMovement

    public class ActionStopMovement : FSMAction
    {
        #region Variables

        EntityNode m_follower;

        #endregion

        #region Properties

        public EntityNode Follower
        {
            get { return m_follower; }
            set { m_follower = value; }
        }

        #endregion

        #region Constructor

        public ActionStopMovement(EntityNode node)
        {
            m_follower = node;
        }
        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            // The follower must be non-null when this runs.
            m_follower.EndMove();
        }

        #endregion
    }

    #endregion
}

using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionTurnToTarget

    public class ActionTurnToTarget : FSMAction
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

        public ActionTurnToTarget(EntityNode node)
        {
            m_follower = node;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            object value = null;

            if (!variables.TryGetValue("Common.Target", out value))
                return;

            INode target = value as INode;

            if (target == null)
                return;

            Vector3 forward = Vector3.Zero;

            m_follower.GetDirection(out forward);

            Vector3 toTarget = target.Position - m_follower.Position;

            // orientation is the turn sign. The step is TurnSpeed times delta, for example 2 ×
            // 0.05 = 0.1 per call, applied only while the target lies outside the CosEps cone.
            int orientation = EngineHelper.GetOrientation(ref forward, ref toTarget);

            //if has space to turn
            if (!EngineHelper.CheckAngleInRange(ref forward, ref toTarget, EngineHelper.CosEps))
                m_follower.Rotate(0.0f, m_follower.EntitySettings.TurnSpeed * delta * orientation, 0.0f);
        }

        #endregion
    }

    #endregion
}

using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionMoveToTarget

    public class ActionMoveToTarget : FSMAction
    {
        #region Variables

        EntityNode m_follower;
        /// <summary>
        /// Passed to StartMove on every call; the single-argument constructor sets it to false.
        /// </summary>
        bool m_ignoreGravity;

        #endregion

        #region Properties

        public EntityNode Follower
        {
            get { return m_follower; }
            set { m_follower = value; }
        }

        #endregion

        #region Constructor

        public ActionMoveToTarget(EntityNode node)
        {
            m_follower = node;
            m_ignoreGravity = false;
        }

        public ActionMoveToTarget(EntityNode node, bool ignoreGravity)
        {
            m_follower = node;
            m_ignoreGravity = ignoreGravity;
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

            Vector3 toTarget = target.Position - m_follower.Position;

            // StartMove is called on every call, even while the entity still needs to turn.
            // ActionStopMovement makes the matching EndMove call.
            m_follower.StartMove(m_ignoreGravity);

            Vector3 forward = Vector3.Zero;

            m_follower.GetDirection(out forward);

            // orientation gives the turn sign. With TurnSpeed 3 and delta 0.02 the step is 0.06
            // per call, applied only while the target lies outside the CosEps cone.
            int orientation = EngineHelper.GetOrientation(ref forward, ref toTarget);

            //if has space to turn
            if (!EngineHelper.CheckAngleInRange(ref forward, ref toTarget, EngineHelper.CosEps))
                m_follower.Rotate(0.0f, m_follower.EntitySettings.TurnSpeed * delta * orientation, 0.0f);
        }

        #endregion
    }

    #endregion
}

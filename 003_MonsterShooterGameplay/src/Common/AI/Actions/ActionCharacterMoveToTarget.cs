/*
 * Steers a character controller along the horizontal line between the follower and
 * "Common.Target". On each update it skips when the two are within about 0.707 units. Otherwise it
 * sets the movement direction directly and moves the torso direction 20 percent of the way toward
 * it.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionCharacterMoveToTarget : FSMAction
    {
        private EntityNode m_follower;
        /// <summary>
        /// Smoothed torso direction kept between calls. The one-argument constructor leaves it at
        /// Vector3.Zero, while the two-argument one starts it at UnitX.
        /// </summary>
        private Vector3 m_currentTorso;

        public EntityNode Follower
        {
            get { return m_follower; }
            set { m_follower = value; }
        }

        private bool m_ignoreGravity;

        public ActionCharacterMoveToTarget(EntityNode node)
        {
            m_follower = node;
            m_ignoreGravity = false;
        }

        public ActionCharacterMoveToTarget(EntityNode node, bool ignoreGravity)
        {
            m_follower = node;
            m_ignoreGravity = ignoreGravity;
            m_currentTorso = Vector3.UnitX;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            Object o = null;
            if (!variables.TryGetValue("Common.Target", out o))
            {
                return;
            }

            if (m_follower.CharacterController == null)
            {
                return;
            }

            INode target = o as INode;
            if (target == null)
            {
                return;
            }

            Vector3 firstDirection = Vector3.Zero;
            m_follower.GetDirection(out firstDirection);

            Vector3 aimDirection = (m_follower.Position - target.Position);
            // A squared length under 0.5 means a distance under about 0.707. It is measured before
            // Y is removed, so a vertical gap still counts.
            if (aimDirection.LengthSquared() < 0.5f)
            {
                return;
            }
            aimDirection.Y = 0;
            aimDirection.Normalize();

            // Lerp by 0.2 moves a fifth of the way on each update, and the result is not
            // renormalized. Example: going from UnitX toward UnitZ gives (0.8, 0, 0.2).
            m_currentTorso = Vector3.Lerp(m_currentTorso, aimDirection, 0.2f);

            m_follower.CharacterController.SetTorsoDirection(m_currentTorso);
            // Movement uses the unsmoothed vector, which points from the target to the follower
            // just as the torso vector does.
            m_follower.CharacterController.SetDirection(aimDirection);
        }
    }
}

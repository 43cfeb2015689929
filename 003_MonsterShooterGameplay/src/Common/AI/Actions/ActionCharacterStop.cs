/*
 * Stops or redirects a character controller. With forceStop set it always halts movement.
 * Otherwise it asks the node's DoPotentialMethod for a direction, halts when that direction is
 * zero and steers along its normalized form when it is not.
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
    public class ActionCharacterStop : FSMAction
    {
        private EntityNode m_node;
        /// <summary>
        /// Stays false when the one-argument constructor is used.
        /// </summary>
        private bool m_forceStop;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public ActionCharacterStop(EntityNode node)
        {
            m_node = node;
            m_forceStop = false;
        }

        public ActionCharacterStop(EntityNode node, bool forceStop)
        {
            m_node = node;
            m_forceStop = forceStop;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (m_node.CharacterController == null)
            {
                return;
            }

            if (m_forceStop)
            {
                m_node.CharacterController.StopMove();
                return;
            }

            Vector3 dir = m_node.DoPotentialMethod();
            // An exact comparison with zero. A zero vector could not be normalized below either.
            if (dir == Vector3.Zero)
            {
                m_node.CharacterController.StopMove();
                return;
            }

            // SetDirection gets a unit vector, so the magnitude from DoPotentialMethod is dropped.
            dir.Normalize();
            m_node.CharacterController.SetDirection(dir);
        }
    }
}

/*
 * Makes a skinned entity with a character controller point its torso along the horizontal line
 * between itself and "Common.Target" and fire with the configured offset, every time it is
 * processed. Without a skinned model or a CharacterController it does nothing.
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
    public class ActionCharacterFireToTarget : FSMAction
    {
        private EntityNode m_attacker;
        /// <summary>
        /// Passed unchanged to CharacterController.Fire on every call.
        /// </summary>
        private float m_offset;

        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }

        public float Offset
        {
            get { return m_offset; }
            set { m_offset = value; }
        }

        public ActionCharacterFireToTarget(EntityNode node, float offset)
        {
            m_attacker = node;
            m_offset = offset;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (!m_attacker.Model.IsSkinned)
            {
                return;
            }

            if (m_attacker.CharacterController == null)
            {
                return;
            }

            Object o = null;
            if (!variables.TryGetValue("Common.Target", out o))
            {
                return;
            }

            INode target = o as INode;
            if (target == null)
            {
                return;
            }

            // The vector points from the target to the attacker, and SetTorsoDirection receives it
            // in that orientation.
            Vector3 aimDirection = (m_attacker.Position - target.Position);
            aimDirection.Y = 0;
            // Normalized after flattening. If the attacker and the target share X and Z, the
            // vector is zero and normalizing it yields NaN components.
            aimDirection.Normalize();

            m_attacker.CharacterController.SetTorsoDirection(aimDirection);
            m_attacker.CharacterController.Fire(m_offset);
        }
    }
}

/*
 * Coordinates a skinned bone and the whole body so that the bone faces "Common.Target". Process
 * compares three flattened directions: the bone's world direction, the node's facing and the
 * direction to the target. When no turn clip is playing and the bone is within the cosBoneAngle
 * cone of the body's facing, only the bone turns toward the target. Once the bone leaves that
 * cone, a left or right turn clip starts for the body. While a turn clip plays, the bone turns
 * back toward the body's facing and the node rotates toward the target.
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
    public class ActionControlBone : FSMAction
    {
        private EntityNode m_node;
        /// <summary>
        /// Given as a cosine, not in degrees. Example: 0.5 lets the bone swing about 60 degrees
        /// from the body's facing before the body turns.
        /// </summary>
        private float m_cosBoneAngle;
        private String m_boneName;
        private Vector3 m_boneLocalDirection;
        private String m_turnLeftAnim;
        private String m_turnRightAnim;
        /// <summary>
        /// Copied from EntitySettings.TurnSpeed and used for the bone. The node's rotation reads
        /// EntitySettings.TurnSpeed afresh on each update.
        /// </summary>
        private float m_turnSpeed;
        private float m_turnAnimSpeed;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public float CosBoneAngle
        {
            get { return m_cosBoneAngle; }
            set { m_cosBoneAngle = value; }
        }

        public String BoneName
        {
            get { return m_boneName; }
            set { m_boneName = value; }
        }

        public Vector3 BoneLocalDirection
        {
            get { return m_boneLocalDirection; }
            set { m_boneLocalDirection = value; }
        }

        public String TurnLeftAnim
        {
            get { return m_turnLeftAnim; }
            set { m_turnLeftAnim = value; }
        }

        public String TurnRightAnim
        {
            get { return m_turnRightAnim; }
            set { m_turnRightAnim = value; }
        }

        public float TurnAnimSpeed
        {
            get { return m_turnAnimSpeed; }
            set { m_turnAnimSpeed = value; }
        }

        public ActionControlBone(EntityNode node, String boneName, Vector3 boneLocalDirection, float turnAnimSpeed, String turnLeftAnim, String turnRightAnim, float cosBoneAngle)
        {
            m_node = node;
            m_boneLocalDirection = boneLocalDirection;
            m_cosBoneAngle = cosBoneAngle;
            m_boneName = boneName;
            m_turnLeftAnim = turnLeftAnim;
            m_turnRightAnim = turnRightAnim;
            m_turnSpeed = m_node.EntitySettings.TurnSpeed;
            m_turnAnimSpeed = turnAnimSpeed;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (m_node == null)
            {
                return;
            }

            if (!m_node.Model.IsSkinned)
            {
                return;
            }

            // updating bone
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

            AnimationPlayer player = m_node.Model.AnimationPlayer;

            Vector3 boneDirection = Vector3.Zero;
            // m_boneLocalDirection is the bone's local direction, turned into world space.
            player.GetWorldBoneDirection(m_boneName, ref boneDirection, ref m_boneLocalDirection);
            boneDirection.Y = 0;

            Vector3 currentDirection = Vector3.Zero;
            m_node.GetDirection(out currentDirection);
            currentDirection.Y = 0;

            Vector3 towardEnemy = target.Position - m_node.Position;
            towardEnemy.Y = 0;

            // turnToBack signs bone rotation toward the body's facing, turnToEnemy signs rotation
            // from the bone toward the target, and turnCharacterToEnemy picks the body's turn
            // clip.
            int turnToBack = EngineHelper.GetOrientation(ref boneDirection, ref currentDirection);
            int turnToEnemy = EngineHelper.GetOrientation(ref boneDirection, ref towardEnemy);
            int turnCharacterToEnemy = EngineHelper.GetOrientation(ref currentDirection, ref towardEnemy);

            // Both clips having ended means no body turn is under way.
            if (player.AnimationBlender.IsAnimEnded(m_turnLeftAnim) && player.AnimationBlender.IsAnimEnded(m_turnRightAnim))
            {
                // The bone is still within the allowed cone around the body's facing.
                if (EngineHelper.CheckAngleInRange(ref boneDirection, ref currentDirection, m_cosBoneAngle))
                {
                    // The bone alone tracks the target until it is within CosEps of it.
                    if (!EngineHelper.CheckAngleInRange(ref boneDirection, ref towardEnemy, EngineHelper.CosEps))
                    {
                        player.UpdateUserBoneWorldRotation(m_boneName, 0, m_turnSpeed * delta * turnToEnemy, 0);
                    }
                    return;
                }

                // Orientation 1 selects the left turn clip, and any other value selects the right
                // one.
                String anim = turnCharacterToEnemy == 1 ? m_turnLeftAnim : m_turnRightAnim;
                // Blends with weight 1.0 and DirectTransition, and the clip does not loop, so it
                // ends and the branch above can run again.
                player.StartBlendedAnimation(anim, 1.0f, m_turnAnimSpeed, LoopType.Stop, PlaybackType.kForward, BlendType.DirectTransition);
                return;
            }

            // While the body turns, the bone turns toward the body's facing and the node rotates
            // by the bone-to-target side, so the bone recenters as the body catches up.
            player.UpdateUserBoneWorldRotation(m_boneName, 0, m_turnSpeed * delta * turnToBack, 0);
            m_node.Rotate(0, m_node.EntitySettings.TurnSpeed * delta * turnToEnemy, 0);
        }
    }
}

/*
 * Turns one skinned bone step by step toward the target held in the FSM variable "Common.Target",
 * measuring from the direction of the linked weapon's socket in the horizontal plane. The
 * constructor reads the turn speed from the entity settings and turns the linked ranged weapon's
 * AimAngle into a cosine threshold. Process compares the socket's world direction with the
 * direction to the target. Outside that threshold it rotates the bone about the configured local
 * axis by turn speed times delta, signed by the side the target lies on.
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

using MonsterShooter.Gameplay.Entities.Weapons;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionAimBone : FSMAction
    {
        private EntityNode m_node;
        /// <summary>
        /// Cosine of the weapon's AimAngle, passed as the threshold to CheckAngleInRange. A larger
        /// cosine means a narrower cone.
        /// </summary>
        private float m_cosFireAngle;
        private String m_turnBoneName;
        /// <summary>
        /// Selects which of the three local rotation arguments receives the turn angle in Process.
        /// </summary>
        private AimAxis m_turnBoneAimAxis;
        /// <summary>
        /// Copied once from EntitySettings.TurnSpeed in the constructor, so later changes to the
        /// settings are not picked up.
        /// </summary>
        private float m_turnSpeed;
        /// <summary>
        /// Found by name in the constructor. Process reads its socket settings directly, so the
        /// action is only usable when the named link exists.
        /// </summary>
        private WeaponLink m_link;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public float CosFireAngle
        {
            get { return m_cosFireAngle; }
            set { m_cosFireAngle = value; }
        }

        public String TurnBoneName
        {
            get { return m_turnBoneName; }
            set { m_turnBoneName = value; }
        }

        public AimAxis AimAxis
        {
            get { return m_turnBoneAimAxis; }
            set { m_turnBoneAimAxis = value; }
        }

        public ActionAimBone(EntityNode node, string turnBoneName, AimAxis aimAxis, String linkName)
        {
            m_node = node;
            m_turnBoneAimAxis = aimAxis;
            m_turnBoneName = turnBoneName;
            m_turnSpeed = m_node.EntitySettings.TurnSpeed;

            m_link = node.FindLink(linkName);
            if (m_link != null && m_link.WeaponSettings is RangedWeaponSettings)
            {
                // update fireAngle
                RangedWeaponSettings weapon = (m_link.WeaponSettings as RangedWeaponSettings);
                // Example: an AimAngle of 60 degrees gives a cosine of 0.5.
                m_cosFireAngle = (float)Math.Cos(MathHelper.ToRadians(weapon.AimAngle));
            }
            else
            {
                // A cosine of 1 is a zero-degree cone, the tightest possible threshold.
                m_cosFireAngle = 1;
            }
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (m_node == null)
            {
                return;
            }

            // Bone rotation goes through the model's AnimationPlayer, which is only used here for
            // skinned models.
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

            // firePointDir is the socket's local direction, turned into world space in
            // currentDirection.
            Vector3 currentDirection = Vector3.Zero;
            Vector3 firePointDir = m_link.LinkSettings.SocketLocalDirection;
            m_node.Model.AnimationPlayer.GetWorldBoneDirection(m_link.LinkSettings.SocketName,
                                                               ref currentDirection, ref firePointDir);
            // Y is zeroed on both vectors so aiming happens only around the vertical axis and
            // ignores any height difference.
            currentDirection.Y = 0;
            Vector3 towardEnemy = target.Position - m_node.Position;
            towardEnemy.Y = 0;

            // Within the weapon's aim cone the bone is left still instead of jittering around the
            // target.
            if (EngineHelper.CheckAngleInRange(ref currentDirection, ref towardEnemy, m_cosFireAngle))
            {
                return;
            }

            // GetOrientation tells on which side of the current direction the target lies, and its
            // value signs the turn angle.
            int orientation = EngineHelper.GetOrientation(ref currentDirection, ref towardEnemy);
            // Example: TurnSpeed 2, delta 0.016 and orientation -1 give an angle of -0.032 for
            // this update.
            float angle = m_turnSpeed * delta * orientation;

            // Only the component that matches the configured axis is nonzero, and the rotation is
            // applied in the bone's local space.
            m_node.Model.AnimationPlayer.UpdateUserBoneLocalRotation(m_turnBoneName,
                                                                     m_turnBoneAimAxis == AimAxis.X ? angle : 0.0f,
                                                                     m_turnBoneAimAxis == AimAxis.Y ? angle : 0.0f,
                                                                     m_turnBoneAimAxis == AimAxis.Z ? angle : 0.0f);
        }



    }
}

/*
 * Decides, for an AI state machine, whether the shared target lies inside a ranged weapon's aim
 * cone. The constructor finds the weapon link by name and precomputes the cosine of its AimAngle.
 * Check reads the target from the FSM variables and takes the socket bone's world direction from
 * the skinned model's animation player. It then flattens that direction and the vector to the
 * target onto the horizontal plane and passes both, with the cosine, to
 * EngineHelper.CheckAngleInRange.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common;
using EngineCore.Common.AI;
using Microsoft.Xna.Framework;
using JigLibX;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    public class ConditionTargetInFireAngle : FSMCondition
    {
        EntityNode m_node;
        float m_cosFireAngle;
        WeaponLink m_link;

        public EntityNode Node { get { return m_node; } set { m_node = value; } }

        public ConditionTargetInFireAngle(EntityNode node, string linkName)
        {
            m_node = node;
            m_link = node.FindLink(linkName);
            if (m_link != null && m_link.WeaponSettings is RangedWeaponSettings)
            {
                RangedWeaponSettings rangedWeaponSettings = m_link.WeaponSettings as RangedWeaponSettings;
                // Storing the cosine lets each Check use a fixed threshold without recomputing
                // trigonometry; an AimAngle of 30 degrees gives about 0.866.
                m_cosFireAngle = (float)Math.Cos(MathHelper.ToRadians(rangedWeaponSettings.AimAngle));
            }
            else
            {
                // 1.0 is the cosine of a zero angle.
                m_cosFireAngle = 1.0f;
            }
        }
        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            if (m_link == null || !(m_link.WeaponSettings is RangedWeaponSettings))
                return false;
            // The fire direction comes from a bone of the animation player, so a model that is not
            // skinned never passes.
            if (!m_node.Model.IsSkinned)
                return false;
            object target = null;
            if (!variables.TryGetValue("Common.Target", out target))
                return false;
            EntityNode targetNode = target as EntityNode;
            if (targetNode == null)
                return false;
            Vector3 fireDirection = Vector3.Zero;
            // The socket's local direction is the starting value that GetWorldBoneDirection turns
            // into world space; fireDirection receives the bone's output.
            Vector3 localDirection = m_link.LinkSettings.SocketLocalDirection;

            m_node.Model.AnimationPlayer.GetWorldBoneDirection(m_link.LinkSettings.SocketName, ref fireDirection, ref localDirection);
            // Zeroing Y on both vectors makes the test ignore height differences between shooter
            // and target.
            fireDirection.Y = 0.0f;
            Vector3 targetDirection = targetNode.Position - m_node.Position;
            targetDirection.Y = 0.0f;

            if(EngineHelper.CheckAngleInRange(ref fireDirection, ref targetDirection, m_cosFireAngle))
            {
                return true;
            }
            return false;
        }
    }
}

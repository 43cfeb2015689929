/*
 * Fires a ranged weapon at the entity in "Common.Target" when the weapon's animated socket points
 * at it. A timer enforces the ShootsPerSecond rate. Once the timer elapses, the socket's world
 * direction is taken from the skinned model's animation player and compared, on the XZ plane, with
 * the direction to the target. FireFromRangedWeapon fires only when the two lie within AimAngle.
 */
using System;
using System.Collections.Generic;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Common;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionFireToTarget : EngineCore.Common.AI.FSMAction
    {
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
        public ActionFireToTarget(EntityNode node, string linkName, float offset)
        {
            m_attacker = node;
            m_offset = offset;
            m_currentTime = 0;
            m_link = node.FindLink(linkName);

            if (m_link != null && m_link.WeaponSettings is RangedWeaponSettings)
            {
                RangedWeaponSettings settings = m_link.WeaponSettings as RangedWeaponSettings;
                // The angle is stored as a cosine for the angle test: AimAngle 30 gives about
                // 0.866. Without ranged settings, the fire interval is float.MaxValue, so the wait
                // never ends.
                m_cosFireAngle = (float)Math.Cos(MathHelper.ToRadians(settings.AimAngle));
                if (settings.ShootsPerSecond == 0)
                {
                    m_fireTime = float.MaxValue;
                }
                else
                {
                    m_fireTime = 1.0f / settings.ShootsPerSecond;
                }
            }
            else
            {
                m_cosFireAngle = 1;
                m_fireTime = float.MaxValue;
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            // The socket direction comes from bone animation, so a model that is not skinned never
            // fires.
            if (!m_attacker.Model.IsSkinned)
            {
                return;
            }
            if (m_currentTime < m_fireTime)
            {
                m_currentTime += delta;
                return;
            }
            // The timer resets before the target and angle checks, so a missed alignment waits a
            // full interval again.
            m_currentTime = 0;
            object targetObject = null;
            if ( !variables.TryGetValue("Common.Target", out targetObject) )
            { 
                return;
            }
            INode target = targetObject as INode;
            if ( target == null )
            {
                return;
            }
            Vector3 fireDirection = Vector3.Zero;
            Vector3 localDirection = m_link.LinkSettings.SocketLocalDirection;
            m_attacker.Model.AnimationPlayer.GetWorldBoneDirection(m_link.LinkSettings.SocketName, ref fireDirection, ref localDirection);
            // Y is zeroed on both vectors, so only heading counts, not height differences or
            // socket pitch.
            fireDirection.Y = 0;
            Vector3 targetDirection = target.Position - m_attacker.Position;
            targetDirection.Y = 0;
            if (EngineHelper.CheckAngleInRange(ref fireDirection, ref targetDirection, m_cosFireAngle))
            {
                // Direction and origin are left to FireFromRangedWeapon; this action only decides
                // when to fire.
                m_attacker.FireFromRangedWeapon(m_link.LinkSettings.Name, m_offset);
            }
        }

        private EntityNode m_attacker;
        private float m_offset;
        private float m_cosFireAngle;
        private float m_fireTime;
        private float m_currentTime;
        private WeaponLink m_link;
    }
}

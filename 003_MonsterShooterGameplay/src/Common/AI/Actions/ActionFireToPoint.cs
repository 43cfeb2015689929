/*
 * Fires a ranged weapon at a world point read from the "Common.TargetPoint" variable, at the rate
 * set by ShootsPerSecond. Each shot's direction is randomly spread inside a cone around the line
 * to the point. The shot starts Offset units out along that spread direction, and then
 * EntityNode.Fire is called with the weapon settings.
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
    public class ActionFireToPoint : EngineCore.Common.AI.FSMAction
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
        public ActionFireToPoint(EntityNode node, string linkName, float offset)
        {
            m_attacker = node;
            m_offset = offset;
            m_currentTime = 0;
            m_link = node.FindLink(linkName);

            // The fire interval is 1/ShootsPerSecond: 4 shots per second gives 0.25 s. A zero
            // rate, or a link without ranged settings, gives float.MaxValue. The timer never
            // reaches that, so m_link is never dereferenced in Process.
            if (m_link != null && m_link.WeaponSettings is RangedWeaponSettings)
            {
                RangedWeaponSettings settings = m_link.WeaponSettings as RangedWeaponSettings;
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
                m_fireTime = float.MaxValue;
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            // Delta is only added while waiting, and the shot fires on the first call after the
            // interval is reached. With 0.25 and delta 0.1, the timer reads 0.1, 0.2, then 0.3,
            // and the fourth call fires.
            if (m_currentTime < m_fireTime)
            {
                m_currentTime += delta;
                return;
            }
            // The timer restarts before the target lookup, so a missing target point still costs a
            // full interval.
            m_currentTime = 0;
            object targetPoint = null;
            if ( !variables.TryGetValue("Common.TargetPoint", out targetPoint) )
            { 
                return;
            }
            Vector3 target = (Vector3)targetPoint;
            Vector3 direction = target - m_attacker.Position;
            direction.Normalize();
            RangedWeaponSettings settings = m_link.WeaponSettings as RangedWeaponSettings;
            
            // This blend maps spreadBlend 0..1 to an angle from +AimAngle to -AimAngle; AimAngle 10
            // gives a tilt of -10 to 10 degrees.
            float spreadBlend = (float)EngineHelper.Random.NextDouble();
            float rollAngle = (float)EngineHelper.Random.NextDouble() * (float)(Math.PI*2);
            float tiltAngle = MathHelper.ToRadians(-settings.AimAngle*spreadBlend + settings.AimAngle*(1-spreadBlend));
            Vector3 fireAxis = Vector3.Up;
            // A shot aimed (nearly) straight up or down swaps the tilt axis to Forward, so the tilt
            // is never around the aim line itself.
            if (1.0f - Math.Abs(Vector3.Dot(direction, fireAxis)) < 0.001f)
            {
                fireAxis = Vector3.Forward;
            }

            // XNA multiplies row vectors, so the random tilt about fireAxis applies first and the
            // uniform roll about the original aim line second. The roll keeps the tilted angle, so
            // the shot deviates by at most AimAngle in any direction around the aim.
            Matrix rotator = Matrix.CreateFromAxisAngle(direction, rollAngle);
            Matrix coneRotator = Matrix.CreateFromAxisAngle(fireAxis, tiltAngle) * rotator;
            direction = Vector3.Transform(direction, coneRotator);
            Vector3 fireOrigin = m_attacker.Position + direction * m_offset;
            m_attacker.Fire(ref direction, ref fireOrigin, settings);
        }

        private EntityNode m_attacker;
        private float m_offset;
        private float m_fireTime;
        private float m_currentTime;
        private WeaponLink m_link;
    }
}

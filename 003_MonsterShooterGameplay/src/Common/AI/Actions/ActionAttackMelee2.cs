/*
 * Performs a melee attack without animations against the FSM's "Common.Target". Process needs the
 * named link to hold MeleeWeaponSettings. When the target lies within the weapon's horizontal aim
 * cone, it adds delta to a timer, and each time DamageInterval has passed it plays the attack
 * sound and sends a TakeDamage event with the attacker and the damage. Outside the cone it returns
 * without turning and without counting time.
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
using MonsterShooter.Gameplay.Scene.Events;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionAttackMelee2 : FSMAction
    {
        private EntityNode m_attacker;
        private float m_cosAttackAngle;

        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }

        private WeaponLink m_link;
        /// <summary>
        /// Starts at float.MaxValue, so the first update that finds the target inside the cone hits
        /// at once.
        /// </summary>
        private float m_currentTime;

        public ActionAttackMelee2(EntityNode node, String linkName)
        {
            m_attacker = node;
            m_link = node.FindLink(linkName);
            m_currentTime = float.MaxValue;

            if (m_link != null && m_link.WeaponSettings is MeleeWeaponSettings)
            {
                // update fireAngle
                MeleeWeaponSettings weapon = (m_link.WeaponSettings as MeleeWeaponSettings);
                m_cosAttackAngle = (float)Math.Cos(MathHelper.ToRadians(weapon.AimAngle));
            }
            else
            {
                // -1 is the cosine of 180 degrees, so no direction is excluded. Process still
                // returns early when no melee weapon is linked.
                m_cosAttackAngle = -1;
            }
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            // The constructor accepts a missing link; without it there is nothing to attack with.
            if (m_link == null || !(m_link.WeaponSettings is MeleeWeaponSettings))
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

            // First, turn on target and attack it if it is in the aim angle
            Vector3 forward = Vector3.Zero;
            m_attacker.GetDirection(out forward);
            forward.Y = 0;
            Vector3 toTarget = target.Position - m_attacker.Position;
            toTarget.Y = 0;

            int orientation = EngineHelper.GetOrientation(ref forward, ref toTarget);
            if (!EngineHelper.CheckAngleInRange(ref forward, ref toTarget, m_cosAttackAngle))
            {
                // Outside the cone the timer is not advanced, so time spent facing away does not
                // count toward the next hit.
                return;
            }

            // Attack!!!
            MeleeWeaponSettings settings = (m_link.WeaponSettings as MeleeWeaponSettings);

            // do attack
            m_currentTime += delta;
            // Example: with DamageInterval 2 and delta 0.5, after a reset the timer reads 0.5,
            // 1.0, 1.5 and 2.0, so a hit lands on every fourth update inside the cone.
            if (m_currentTime < settings.DamageInterval)
            {
                return;
            }
            m_currentTime = 0;

            EngineHelper.Create3DSound(settings.AttackSoundID, m_attacker.Position, m_attacker.Game, m_attacker.SceneGraph);

            int damage = settings.Damage;

            // target/enemy process damage
            Dictionary<String, Object> customData = new Dictionary<string, object>();
            customData["Node"] = m_attacker;
            customData["Damage"] = damage;
            // The handler gets the attacker under "Node" and the integer damage under "Damage".
            target.OnEvent((int)MonsterShooterGameEvents.TakeDamage, customData);
        }
    }
}

/*
 * Drains crystals from a target using a melee weapon. Each call checks that the link holds melee
 * settings and that "Common.Target" lies within AimAngle of the attacker's horizontal facing; a
 * timer advances only while both hold. Every DamageInterval, the call adds to the configured
 * crystal total, plays the attack sound and sends a TakeDamage event to the target.
 */
using System;
using System.Collections.Generic;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Scene.Nodes;
using Microsoft.Xna.Framework;
using EngineCore.Scene.Nodes;
using EngineCore.Common;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionGrabCrystals : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }
        public ActionGrabCrystals(EntityNode node, string linkName)
        {
            m_attacker = node;
            m_link = node.FindLink(linkName);

            if (m_link != null && m_link.WeaponSettings is MeleeWeaponSettings)
            {
                MeleeWeaponSettings settings = m_link.WeaponSettings as MeleeWeaponSettings;
                m_cosAttackAngle = (float)Math.Cos(MathHelper.ToRadians(settings.AimAngle));
            }
            else
            {
                // The angle test never uses this fallback value, because Process returns first
                // whenever the weapon is not melee.
                m_cosAttackAngle = -1f;
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_link == null || !(m_link.WeaponSettings is MeleeWeaponSettings))
            {
                return;
            }

            object targetObject = null;

            if (!variables.TryGetValue("Common.Target", out targetObject))
            {
                return;
            }

            INode target = targetObject as INode;
            if (target == null)
            {
                return;
            }

            Vector3 attackDirection = Vector3.Zero;

            m_attacker.GetDirection(out attackDirection);
            attackDirection.Y = 0;
            Vector3 targetDirection = target.Position - m_attacker.Position;

            targetDirection.Y = 0;
            // The orientation is computed but not used, as in ActionAttackMelee2.
            EngineHelper.GetOrientation(ref attackDirection, ref targetDirection);
            if (!EngineHelper.CheckAngleInRange(ref attackDirection, ref targetDirection, m_cosAttackAngle))
            {
                return;
            }
            MeleeWeaponSettings settings = m_link.WeaponSettings as MeleeWeaponSettings;

            // The timer only advances while the target is inside the cone; turning away pauses it
            // without resetting it.
            m_currentTime += delta;
            if (m_currentTime < settings.DamageInterval)
            {
                return;
            }

            m_currentTime = 0;
            int damage = settings.Damage;

            EntityNode targetEntity = target as EntityNode;
            // Crystals gained are capped at the target's remaining health, read before the damage
            // event. Health 3 with damage 5 gives 3; health 10 gives 5.
            int crystals = (targetEntity.Health - damage < 0) ? (int)(targetEntity.Health) : damage;

            // With no current config the crystals are not recorded, but the sound and the damage
            // still happen.
            if (GameConfig.CurrentConfig != null)
            {
                GameConfig.CurrentConfig.Crystals += crystals;
            }

            EngineHelper.Create3DSound(settings.AttackSoundID, m_attacker.Position, m_attacker.Game, m_attacker.SceneGraph);

            Dictionary<string, Object> args = new Dictionary<string, Object>();
            args["Node"] = m_attacker;
            args["Damage"] = damage;

            target.OnEvent((int)Scene.Events.MonsterShooterGameEvents.TakeDamage, args);
        }

        private EntityNode m_attacker;
        private float m_cosAttackAngle;
        private WeaponLink m_link;
        private float m_currentTime;
    }
}

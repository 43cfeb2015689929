/*
 * Fires the ranged weapons of a skinned entity at the target that other actions leave in the FSM
 * variables. Process reads Common.Target and one or two weapon links, then routes to the single or
 * dual path. Both paths share one timer, which counts frame time up to the interval set by the
 * weapon's shots per second. FireFromLink fires only when the socket faces the target within the
 * weapon's aim angle.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionHumanTurretFire

    public class ActionHumanTurretFire : FSMAction
    {
        #region Variables

        EntityNode m_attacker;
        float m_bulletOffset;
        /// <summary>
        /// Seconds accumulated since the last firing attempt. The single and dual paths share it,
        /// so switching between them keeps the running count.
        /// </summary>
        float m_currentTime;

        #endregion

        #region Properties

        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }

        #endregion

        #region Constructor

        public ActionHumanTurretFire(EntityNode node, float bulletOffset)
        {
            m_attacker = node;
            m_bulletOffset = bulletOffset;
            m_currentTime = 0.0f;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Process to fire from dual turrets
        /// </summary>
        private void ProcessFireFromDualLinks(WeaponLink link1, WeaponLink link2,
                                        float delta, INode target)
        {
            if (link1 == null)
                return;

            if (link2 == null)
                return;

            RangedWeaponSettings ranged = link1.WeaponSettings as RangedWeaponSettings;

            if (ranged == null)
                return;

            // Both links fire together at link1's rate; link2's settings are not consulted for
            // timing. With ShootsPerSecond 4 the interval is 0.25 s: time accumulates until it
            // reaches 0.25, and the next call resets it and fires. A rate of 0 gives an infinite
            // float interval, so the weapon never fires.
            if (m_currentTime < 1.0f / ranged.ShootsPerSecond)
            {
                m_currentTime += delta;
            }
            else
            {
                // The timer resets before the angle check in FireFromLink, so a shot skipped
                // because the target is outside the aim cone waits a full new interval.
                m_currentTime = 0.0f;
                FireFromLink(link1, target);
                FireFromLink(link2, target);
            }
        }

        /// <summary>
        /// Process to fire from single turret
        /// </summary>
        private void ProcessFireFromLink(WeaponLink link, float delta, INode target)
        {
            if (link == null)
                return;

            RangedWeaponSettings ranged = link.WeaponSettings as RangedWeaponSettings;

            if (ranged == null)
                return;

            // Same timing rule as the dual path, using this link's own ShootsPerSecond.
            if (m_currentTime < 1.0f / ranged.ShootsPerSecond)
            {
                m_currentTime += delta; 
            }
            else
            {
                m_currentTime = 0.0f;
                FireFromLink(link, target); 
            }
        }

        /// <summary>
        /// Shoot from specified turret
        /// </summary>
        private void FireFromLink(WeaponLink link, INode target)
        {
            // Both callers have already checked that the settings are ranged before reaching this
            // point.
            RangedWeaponSettings ranged = link.WeaponSettings as RangedWeaponSettings;

            Vector3 fireDirection = Vector3.Zero;
            Vector3 localDirection = link.LinkSettings.SocketLocalDirection;

            // This call fills fireDirection from the socket bone. fireDirection then goes into the
            // angle check as the first vector, next to the flattened direction to the target.
            m_attacker.Model.AnimationPlayer.GetWorldBoneDirection(link.LinkSettings.SocketName, ref fireDirection, ref localDirection);

            // Both vectors are flattened onto the XZ plane so only horizontal facing is compared,
            // and height differences do not block a shot.
            fireDirection.Y = 0.0f;
            Vector3 targetDirection = target.Position - m_attacker.Position;

            targetDirection.Y = 0.0f;

            // An AimAngle of 30 degrees gives cosFireAngle = cos 30° ≈ 0.866. A wider angle lowers
            // cosFireAngle and loosens the test.
            float cosFireAngle = (float)Math.Cos(MathHelper.ToRadians(ranged.AimAngle));

            if (!EngineHelper.CheckAngleInRange(ref fireDirection, ref targetDirection, cosFireAngle))
                return;

            m_attacker.FireFromRangedWeapon(link.LinkSettings.Name, m_bulletOffset);
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            // FireFromLink reads the socket direction from the animation player, so a non-skinned
            // attacker never fires.
            if (!m_attacker.Model.IsSkinned)
                return;

            if (!variables.ContainsKey("Common.Target"))
                return;

            INode target = variables["Common.Target"] as INode;

            if (target == null)
                return;

            // Link 1 is required. Link 2 is optional and, when it holds a WeaponLink, switches to
            // the dual path.
            if (!variables.ContainsKey("Common.CurrentWeaponLink1"))
                return;

            // A value that is not a WeaponLink becomes null here, and ProcessFireFromLink then
            // returns without firing.
            WeaponLink link = variables["Common.CurrentWeaponLink1"] as WeaponLink;
            WeaponLink link2 = null;

            if (variables.ContainsKey("Common.CurrentWeaponLink2"))
                link2 = variables["Common.CurrentWeaponLink2"] as WeaponLink;

            if (link2 != null)
            {
                ProcessFireFromDualLinks(link, link2, delta, target);
                return;
            }

            ProcessFireFromLink(link, delta, target);
        }

        #endregion
    }

    #endregion
}

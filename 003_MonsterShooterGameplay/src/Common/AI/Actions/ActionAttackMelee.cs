/*
 * Drives a skinned melee attacker against the FSM's "Common.Target": first it faces the target,
 * then it deals damage at intervals with randomly chosen attack animations. When the target lies
 * outside the linked melee weapon's aim cone, Process starts a one-shot turn clip, and while a
 * turn clip is playing it rotates the node by its turn speed. Inside the cone it waits for the
 * last attack clip to end, keeps a looping stand animation running and adds up time until the
 * weapon's DamageInterval has passed. Then it crossfades to a random clip registered with
 * AddAttackAnim, plays the attack sound and sends the target a TakeDamage event. AddAttackAnim
 * must be called at least once before an attack can fire.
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
    public class ActionAttackMelee : FSMAction
    {
        private EntityNode m_attacker;
        private AnimationPlayer m_player;

        /// <summary>
        /// Parallel lists filled by AddAttackAnim: one index selects a clip's name, crossfade time
        /// and speed, and m_animationsCount matches their length.
        /// </summary>
        private List<float> m_animationSpeeds;
        private List<String> m_animationNames;
        private List<float> m_crossfadeTimes;
        private int m_animationsCount;

        private String m_turnLeftAnim;
        private String m_turnRightAnim;
        private float m_turnAnimSpeed;

        /// <summary>
        /// Cosine of the weapon AimAngle, or -1 when no melee weapon is linked. -1 is the cosine of
        /// 180 degrees, the widest possible cone.
        /// </summary>
        private float m_cosAttackAngle;

        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }

        /// <summary>
        /// Name of the last attack clip started. It is empty until the first attack.
        /// </summary>
        private String m_currentAnim;
        private WeaponLink m_link;
        /// <summary>
        /// Seconds counted toward DamageInterval. It starts at float.MaxValue, so the first update
        /// that reaches the timer check attacks at once instead of waiting.
        /// </summary>
        private float m_currentTime;
        private String m_standAnimationName;
        private float m_standAnimationSpeed;

        public ActionAttackMelee(EntityNode node, String linkName,
                                 float turnAnimSpeed, String turnLeftAnim, String turnRightAnim,
                                 String standAnim, float standAnimSpeed)
        {
            m_attacker = node;
            m_player = null;
            // Without a skinned model the player stays null and Process does nothing.
            if (node.Model.IsSkinned)
            {
                m_player = node.Model.AnimationPlayer;
            }
            m_animationSpeeds = new List<float>();
            m_animationNames = new List<string>();
            m_crossfadeTimes = new List<float>();
            m_animationsCount = 0;

            m_currentAnim = "";
            m_turnLeftAnim = turnLeftAnim;
            m_turnRightAnim = turnRightAnim;
            m_turnAnimSpeed = turnAnimSpeed;
            m_link = node.FindLink(linkName);
            m_standAnimationName = standAnim;
            m_standAnimationSpeed = standAnimSpeed;
            m_currentTime = float.MaxValue;

            if (m_link != null && m_link.WeaponSettings is MeleeWeaponSettings)
            {
                // update fireAngle
                MeleeWeaponSettings weapon = (m_link.WeaponSettings as MeleeWeaponSettings);
                m_cosAttackAngle = (float)Math.Cos(MathHelper.ToRadians(weapon.AimAngle));
            }
            else
            {
                m_cosAttackAngle = -1;
            }
        }

        /// <summary>
        /// Registers one attack clip. The three values stay aligned by index across the parallel
        /// lists that Process picks from.
        /// </summary>
        public void AddAttackAnim(String animationName, float crossfadeTime, float animationSpeed)
        {
            m_animationNames.Add(animationName);
            m_crossfadeTimes.Add(crossfadeTime);
            m_animationSpeeds.Add(animationSpeed);
            m_animationsCount++;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            // The constructor accepts a missing link; without it there is nothing to attack with.
            if (m_link == null || !(m_link.WeaponSettings is MeleeWeaponSettings))
            {
                return;
            }
            if (m_player == null)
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

            // The orientation is computed before the cone test because the turn branch needs it to
            // choose a side.
            int orientation = EngineHelper.GetOrientation(ref forward, ref toTarget);
            if (!EngineHelper.CheckAngleInRange(ref forward, ref toTarget, m_cosAttackAngle))
            {
                // need turn on target
                if (m_player.AnimationBlender.IsAnimEnded(m_turnLeftAnim) && m_player.AnimationBlender.IsAnimEnded(m_turnRightAnim))
                {
                    // Orientation 1 selects the left turn clip, and any other value selects the
                    // right one.
                    String turnAnim = orientation == 1 ? m_turnLeftAnim : m_turnRightAnim;
                    m_player.StartAnimation(turnAnim, m_turnAnimSpeed, LoopType.Stop, PlaybackType.kForward);

                    return;
                }

                // Rotation about Y, scaled by delta and signed by orientation, so the body turns
                // toward the target while the turn clip plays.
                m_attacker.Rotate(0, m_attacker.EntitySettings.TurnSpeed * delta * orientation, 0);

                return;
            }

            // Attack!!!
            MeleeWeaponSettings settings = (m_link.WeaponSettings as MeleeWeaponSettings);

            // An attack clip that is still playing blocks everything after this point, so hits do
            // not overlap their animation.
            if (!m_player.AnimationBlender.IsAnimEnded(m_currentAnim))
            {
                return;
            }

            // Restarts the looping stand animation whenever it is not running, for example after
            // an attack clip has stopped.
            if (m_player.AnimationBlender.IsAnimEnded(m_standAnimationName))
            {
                m_player.StartAnimation(m_standAnimationName, m_standAnimationSpeed, LoopType.RepeatMe, PlaybackType.kForward);
            }

            // do attack
            m_currentTime += delta;
            // Time is only added once the attack clip has ended, so the interval counts from the
            // end of the previous swing. Example: with DamageInterval 1.5 and steps of 0.5 s, the
            // timer reads 0.5, 1.0 and 1.5, and the attack fires on the third step.
            if (m_currentTime < settings.DamageInterval)
            {
                return;
            }
            // Reset before the attack starts, so the next hit waits a full interval.
            m_currentTime = 0;

            // Picks evenly from 0 to count-1. With no registered clips, Next returns 0 and
            // indexing the empty list throws.
            int randomAnim = EngineHelper.Random.Next(m_animationsCount);
            m_currentAnim = m_animationNames[randomAnim];
            // The crossfade does not loop, so IsAnimEnded on m_currentAnim later reports when the
            // swing is over.
            m_player.CrossfadeTo(m_animationNames[randomAnim], m_crossfadeTimes[randomAnim], m_animationSpeeds[randomAnim], LoopType.Stop, PlaybackType.kForward);
            EngineHelper.Create3DSound(settings.AttackSoundID, m_attacker.Position, m_attacker.Game, m_attacker.SceneGraph);

            int damage = settings.Damage;

            // target/enemy process damage
            Dictionary<String, Object> customData = new Dictionary<string, object>();
            customData["Node"] = m_attacker;
            customData["Damage"] = damage;
            // The target receives the attacker under "Node" and the integer damage under "Damage".
            // What it does with them depends on its OnEvent handling.
            target.OnEvent((int)MonsterShooterGameEvents.TakeDamage, customData);
        }
    }
}

/*
 * Fires several ranged weapons of one skinned entity, one at a time. AddWeaponLink must be called
 * after construction to register each weapon; it appends to parallel lists that share one index.
 * Each Process call adds the frame time to a single shared timer and lets ProcessWeapon handle the
 * current weapon. When that weapon completes a firing cycle, the next weapon index is picked at
 * random.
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
    public class ActionFireToTargetFromMultipleWeapons : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }
        public ActionFireToTargetFromMultipleWeapons(EntityNode node)
        {
            m_attacker = node;
            m_offsets = new List<float>();
            m_links = new List<WeaponLink>();
            m_cosFireAngles = new List<float>();
            m_fireTimes = new List<float>();
            m_animations = new List<string>();
            m_animationSpeeds = new List<float>();
            m_weaponCount = 0;
            m_currentTime = 0;
            m_currentIndex = 0;
        }

        /// <summary>
        /// Missing or non-ranged links are skipped, so m_weaponCount always equals the length of
        /// every list and the indices stay aligned.
        /// </summary>
        public void AddWeaponLink(string linkName, string animationName, float animationSpeed, float offset)
        {
            WeaponLink link = m_attacker.FindLink(linkName);

            if (link != null && link.WeaponSettings is RangedWeaponSettings)
            {
                RangedWeaponSettings settings = link.WeaponSettings as RangedWeaponSettings;

                m_links.Add(link);
                m_offsets.Add(offset);
                m_cosFireAngles.Add((float)Math.Cos(MathHelper.ToRadians(settings.AimAngle)));
                m_animationSpeeds.Add(animationSpeed);
                m_animations.Add(animationName);

                // ShootsPerSecond 2 gives 0.5 s. A rate of 0 gives float.MaxValue, so
                // ProcessWeapon keeps returning false while that weapon is current.
                if (settings.ShootsPerSecond == 0)
                {
                    m_fireTimes.Add(float.MaxValue);
                }
                else
                {
                    m_fireTimes.Add(1.0f / settings.ShootsPerSecond);
                }
                m_weaponCount++;
            }
        }

        /// <summary>
        /// Waits until this weapon's animation has ended and the shared timer has reached this
        /// weapon's interval. Returns true once a target is found, even if the aim check then
        /// declines to fire.
        /// </summary>
        private bool ProcessWeapon(int index, float delta, IDictionary<string, object> variables)
        {
            if (!m_attacker.Model.AnimationPlayer.AnimationBlender.IsAnimEnded(m_animations[index]))
            {
                return false;
            }

            if (m_currentTime < m_fireTimes[index])
            {
                return false;
            }

            // The animation restarts and the timer resets before the target lookup. Without a
            // target, the animation still plays and the same weapon stays current.
            m_attacker.Model.AnimationPlayer.StartBlendedAnimation(m_animations[index], 1, m_animationSpeeds[index],
                EngineCore.Skinning.LoopType.None, EngineCore.Skinning.PlaybackType.Forward, EngineCore.Skinning.BlendType.Replace);
                
            m_currentTime = 0;
            object targetObject = null;
            if (!variables.TryGetValue("Common.Target", out targetObject))
            {
                return false;
            }
            INode target = targetObject as INode;
            if (target == null)
            {
                return false;
            }
            Vector3 fireDirection = Vector3.Zero;
            Vector3 localDirection = m_links[index].LinkSettings.SocketLocalDirection;
            m_attacker.Model.AnimationPlayer.GetWorldBoneDirection(m_links[index].LinkSettings.SocketName, ref fireDirection, ref localDirection);
            fireDirection.Y = 0;
            Vector3 targetDirection = target.Position - m_attacker.Position;
            targetDirection.Y = 0;
            if (EngineHelper.CheckAngleInRange(ref fireDirection, ref targetDirection, m_cosFireAngles[index]))
            {
                m_attacker.FireFromRangedWeapon(m_links[index].LinkSettings.Name, m_offsets[index]);
            }

            return true;
        }
            
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (!m_attacker.Model.IsSkinned)
            {
                return;
            }
            if (m_weaponCount == 0)
            {
                return;
            }
           
            // The timer keeps counting while ProcessWeapon waits for the animation, so that wait
            // counts toward the interval.
            m_currentTime += delta;
            if (ProcessWeapon(m_currentIndex, delta, variables))
            {
                // Next(m_weaponCount) yields 0 to count-1 and may pick the same weapon again.
                m_currentIndex = EngineHelper.Random.Next(m_weaponCount);
            }
        }

        private EntityNode m_attacker = null;
        private List<float> m_offsets = null;
        private List<float> m_cosFireAngles = null;
        private List<float> m_fireTimes = null;
        private List<string> m_animations = null;
        private List<float> m_animationSpeeds = null;
        List<WeaponLink> m_links = null;
        private float m_currentTime = 0;
        private int m_weaponCount = 0;
        private int m_currentIndex = 0;
    }
}

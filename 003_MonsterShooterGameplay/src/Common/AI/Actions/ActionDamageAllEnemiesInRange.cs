/*
 * Deals repeated melee damage to every enemy around an entity. The constructor resolves the named
 * weapon link once and fixes the search radius from one of the attacker's three settings radii.
 * Each Process call adds the frame time to a timer. Once the link's melee DamageInterval is
 * reached, it resets the timer and sends a TakeDamage event to each entity in that radius that
 * belongs to another army and is attackable.
 */
using System;
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Events;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionDamageAllEnemiesInRange : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Attacker
        {
            get { return m_attacker; }
            set { m_attacker = value; }
        }
        public ActionDamageAllEnemiesInRange(EntityNode node, string linkName, RadiusType radiusType)
        {
            m_attacker = node;
            m_link = node.FindLink(linkName);
            m_currentTime = 0;

            // Any radius type other than SearchRadius1 or SearchRadius2 falls through to
            // SearchRadius3.
            if (radiusType == RadiusType.SearchRadius1)
            {
                m_radius = m_attacker.EntitySettings.SearchRadius1;
            }
            else if (radiusType == RadiusType.SearchRadius2)
            {
                m_radius = m_attacker.EntitySettings.SearchRadius2;
            }
            
            else
            {
                m_radius = m_attacker.EntitySettings.SearchRadius3;
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_link == null)
            {
                return;
            }

            // If the link's weapon is not melee, the action does nothing and the timer does not
            // advance.
            if (!( m_link.WeaponSettings is MeleeWeaponSettings))
            {
                return;
            }

            MeleeWeaponSettings settings = m_link.WeaponSettings as MeleeWeaponSettings;
            
            m_currentTime += delta;
            if (m_currentTime < settings.DamageInterval)
            {
                return;
            }
            // The timer restarts at zero and drops any overshoot: with DamageInterval 0.5 and
            // delta 0.2 it reads 0.2, 0.4, then 0.6, fires, and starts again from 0.
            m_currentTime = 0;

            int damage = settings.Damage;

            List<EngineCore.Scene.Nodes.INode> nodes = m_attacker.SceneGraph.FindInRadius(m_attacker, m_radius, "EntityNode");
            foreach (EngineCore.Scene.Nodes.INode node in nodes)
            {
                EntityNode entity = node as EntityNode;
                
                if ( entity == null )
                {
                    continue;
                }
                // If the search returns the attacker itself, this army check skips it.
                if ( entity.EntitySettings.Army == m_attacker.EntitySettings.Army)
                {
                    continue;
                }

                if (entity.EntitySettings.NoAttack)
                {
                    continue;
                }
                // Each target gets a new argument dictionary carrying the attacker as "Node" and
                // the shared damage value.
                Dictionary<string, Object> args = new Dictionary<string, Object>();
                args["Node"]=m_attacker;
                args["Damage"]=damage;
                
                entity.OnEvent((int)Scene.Events.MonsterShooterGameEvents.TakeDamage, args);
            }
        }

        private EntityNode m_attacker;
        private float m_radius;
        private WeaponLink m_link;
        private float m_currentTime;
    }
}

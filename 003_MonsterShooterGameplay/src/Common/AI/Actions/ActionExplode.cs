/*
 * Blows up an entity that carries an explosive weapon. The constructor copies damage, radius and
 * death push from the named link's weapon settings. If requested, Process sends TakeDamage to
 * every attackable entity of another army within the radius and stores the push value for each. It
 * then writes the push into the exploding node's own FSM variables, sets the node's health to 0,
 * and spawns a particle effect and a 3D sound at its position.
 */
using System;
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Weapons;
using EngineCore.Scene.Events;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionExplode : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        /// <summary>
        /// DamageRadius, Damage and DeathPush start from the weapon settings and can be overwritten
        /// before Process runs.
        /// </summary>
        public float DamageRadius
        {
            get { return m_damageRadius; }
            set { m_damageRadius = value; }
        }

        public int Damage
        {
            get { return m_damage; }
            set { m_damage = value; }
        }

        public float DeathPush
        {
            get { return m_deathPush; }
            set { m_deathPush = value; }
        }

        public ActionExplode(EntityNode node, string linkName, bool needToDamage)
        {
            m_node = node;
            m_needToDamage = needToDamage;
            WeaponLink link = node.FindLink(linkName);

            // Without a link or settings, every value is zeroed and the explosive reference is
            // null, so Process does nothing.
            if (link != null && link.WeaponSettings != null)
            {
                m_damageRadius = link.WeaponSettings.DamageRadius;
                m_damage = link.WeaponSettings.Damage;
                m_deathPush = link.WeaponSettings.DeathPush;
                // The values above are read from any weapon type, but only ExplosiveWeaponSettings
                // leaves this reference non-null and lets Process act.
                m_explosiveWeapon = link.WeaponSettings as ExplosiveWeaponSettings;
            }
            else
            {
                m_damage = 0;
                m_damageRadius = 0;
                m_deathPush = 0;
                m_explosiveWeapon = null;
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_explosiveWeapon == null)
            {
                return;
            }
            // With needToDamage false, the node still dies and shows its effect, but no other
            // entity is hurt.
            if (m_needToDamage)
            {
                List<INode> nodes = m_node.SceneGraph.FindInRadius(m_node, m_damageRadius, "EntityNode");
                int count = nodes.Count;
                for (int i = 0; i < count; ++i)
                {
                    EntityNode entity = nodes[i] as EntityNode;
                    if (entity.EntitySettings.Army == m_node.EntitySettings.Army)
                    {
                        continue;
                    }

                    if (entity.EntitySettings.NoAttack)
                    {
                        continue;
                    }
                    
                    Dictionary<string, Object> args = new Dictionary<string, Object>();
                    args["Node"]=m_node;
                    args["Damage"]=m_damage;
                    entity.OnEvent((int)Scene.Events.MonsterShooterGameEvents.TakeDamage, args);
                    // This is written after the damage event. ActionDeathPush reads this key
                    // together with "Common.DeathPushDirection" to knock the entity back.
                    entity.FSM.Variables["Common.DeathPush"] = m_deathPush;
                }
            }
            m_node.FSM.Variables["Common.DeathPush"] = m_deathPush;
            m_node.Health = 0;
            // The sound is created inside this branch, so a null effect ID also means no explosion
            // sound.
            if (m_explosiveWeapon.ExplosionEffectID != null)
            {
                EngineCore.Scene.Nodes.ParticleEmitterNode explosion = new EngineCore.Scene.Nodes.ParticleEmitterNode();
                explosion.ParticleSettingsID = m_explosiveWeapon.ExplosionEffectID;
                explosion.Position = m_node.Position;
                explosion.Initialize(m_node.Game, m_node.SceneGraph);
                m_node.SceneGraph.AddNode(explosion);
                EngineCore.Common.EngineHelper.Create3DSound(m_explosiveWeapon.ExplosionSoundID, m_node.Position, m_node.Game, m_node.SceneGraph);
            }
        }

        private EntityNode m_node;
        private float m_damageRadius;
        private int m_damage;
        private float m_deathPush;
        private ExplosiveWeaponSettings m_explosiveWeapon;
        private bool m_needToDamage;
    }
}

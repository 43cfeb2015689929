/*
 * Works like a plain radius check, but the radius is copied once at construction from one of the
 * entity settings' three search radii and can be widened by an epsilon. The FSM's "Common.Target"
 * entity passes when its squared distance is at most the squared sum of radius and epsilon.
 */
using System.Collections.Generic;
using EngineCore.Common;
using EngineCore.Common.AI;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;
using JigLibX;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    public class ConditionTargetInSearchRadius : FSMCondition
    {
        EntityNode m_node;
        float m_radius;
        float m_epsilon;
        public EntityNode Node { get { return m_node; } set { m_node = value; } }
        /// <summary>
        /// Assignments are discarded, so the radius only ever comes from the constructor.
        /// </summary>
        public float SearchRadius { get { return m_radius; } set { ; } }
        public float Epsilon { get { return m_epsilon; } set { m_epsilon = value; } }

        public ConditionTargetInSearchRadius(EntityNode node,RadiusType type)
        {
            m_node = node;
            // Any RadiusType other than SearchRadius1 or SearchRadius2 falls through to
            // SearchRadius3. Later changes to the settings are not seen, because the float is
            // copied here.
            if(type == RadiusType.SearchRadius1)
                m_radius = m_node.EntitySettings.SearchRadius1;
            else
                if(type == RadiusType.SearchRadius2)
                    m_radius = m_node.EntitySettings.SearchRadius2;
                else
                    m_radius = m_node.EntitySettings.SearchRadius3;
            m_epsilon = 0.0f;
        }
        public ConditionTargetInSearchRadius(EntityNode node,RadiusType type,float epsilon)
        {
            m_node = node;
            if (type == RadiusType.SearchRadius1)
                m_radius = m_node.EntitySettings.SearchRadius1;
            else
                if (type == RadiusType.SearchRadius2)
                    m_radius = m_node.EntitySettings.SearchRadius2;
                else
                    m_radius = m_node.EntitySettings.SearchRadius3;
            m_epsilon = epsilon;
        }
        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            object target = null;
            if (!variables.TryGetValue("Common.Target", out target))
                return false;
            EntityNode targetNode = target as EntityNode;
            if (targetNode == null)
                return false;
            float distanceSquared = (m_node.Position - targetNode.Position).LengthSquared();
            // Epsilon is added before squaring: radius 8 with epsilon 0.5 gives 72.25, so a target
            // 8.4 away (70.56) passes. Epsilon can be changed after construction and is read on
            // every call.
            float radiusSquared = (m_radius + m_epsilon)*(m_radius + m_epsilon);
            if (distanceSquared > radiusSquared)
                return false;
            return true;
        }
    }
}

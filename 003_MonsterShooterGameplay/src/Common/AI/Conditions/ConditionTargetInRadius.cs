/*
 * Reports whether the FSM's shared target, stored under "Common.Target" as an EntityNode, lies
 * within a fixed radius of the owning node; a missing target or one of another type fails.
 */
using System.Collections.Generic;
using EngineCore.Common;
using EngineCore.Common.AI;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Scene.Nodes;
using JigLibX;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;
using JigLibX.Math;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    public class ConditionTargetInRadius : FSMCondition
    {
        EntityNode m_node;
        float m_radius;

        public EntityNode Node { get { return m_node; } set { m_node = value; } }
        public float SearchRadius { get { return m_radius; } set { m_radius = value; } }

        public ConditionTargetInRadius(EntityNode node, float radius)
        {
            m_node = node;
            m_radius = radius;
        }
        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            object target = null;
            if (!variables.TryGetValue("Common.Target", out target))
                return false;
            EntityNode targetNode = target as EntityNode;
            if (targetNode == null)
                return false;
            // Squared lengths avoid a square root, and the bound is inclusive: with radius 10, a
            // target exactly 10 away gives 100, which is not greater than 100, so it passes.
            float len = (m_node.Position - targetNode.Position).LengthSquared();
            if (len > m_radius*m_radius)
                return false;
            return true;
        }
    }
}

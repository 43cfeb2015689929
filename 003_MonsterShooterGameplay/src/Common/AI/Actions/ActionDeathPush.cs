/*
 * Knocks an entity back horizontally using two FSM variables: "Common.DeathPush" as a float power
 * and "Common.DeathPushDirection" as a Vector3. If either one is missing, the call changes
 * nothing.
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using Microsoft.Xna.Framework;
using EngineCore.Scene.Controllers;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionDeathPush : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }
        public ActionDeathPush(EntityNode node)
        {
            m_node = node;
        }
        public override void Process(float delta, IDictionary<string, object> variables)
        {
            object dPush;
            if (!variables.TryGetValue("Common.DeathPush", out dPush))
            {
                return;
            }

            object dPushDirection;
            if (!variables.TryGetValue("Common.DeathPushDirection", out dPushDirection))
            {
                return;
            }

            Vector3 direction = (Vector3)dPushDirection;
            float power = (float)dPush;

            // The push goes opposite the stored direction: direction (1,0,0) with power 5 gives
            // velocity X of -5 and Z of 0.
            Vector3 velocity = -direction * power;
            // Only X and Z are replaced and the current vertical velocity is kept. The node's
            // controller must be a RigidBodyController.
            Vector3 currentVelocity = ((m_node.Controller as RigidBodyController)).RigidBody.Velocity;
            (m_node.Controller as RigidBodyController).RigidBody.Velocity = new Vector3(velocity.X, currentVelocity.Y, velocity.Z);
        }

        private EntityNode m_node;
    }
}

/*
 * Wraps a single JigLibX plane that passes through the node position, with its normal being world
 * Up rotated by the node orientation. Initialize lets the base create the skin, builds the plane,
 * adds it to the skin and registers the skin with the physics collision system. Update recomputes
 * normal and offset each frame, and scale plays no part.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// For Position (0,5,0) and identity orientation, the normal is (0,1,0) and D is -5, which is
    /// the plane y = 5.
    /// </summary>
    public class CollisionPlaneNode : ICollisionNode
    {
        public override Primitive GetPrimitive() { return m_collisionPlane; }
        
        public override string GetNodeType()
        {
            return "CollisionPlaneNode";
        }
        
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            if (criteria == NodeCriteria.Transparent) return true;
            return false;
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            base.Initialize(game, sceneGraph);
            m_collisionPlane = new JigLibX.Geometry.Plane();
            m_collisionPlane.Normal = Vector3.Transform(Vector3.Up, Orientation);
            // D is the negated projection of the position onto the normal, so Normal·X + D = 0
            // holds at the node position.
            m_collisionPlane.D = -Vector3.Dot(Position, m_collisionPlane.Normal);
            
            m_collisionSkin.AddPrimitive(m_collisionPlane, EngineHelper.DefaultMaterialProperties);
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(m_collisionSkin);
            // Later edits go to the plane stored in the skin at index 0, its only primitive.
            m_collisionPlane = (JigLibX.Geometry.Plane)m_collisionSkin.GetPrimitiveLocal(0);
        }

        public override void Deinitialize(Game game)
        {
            base.Deinitialize(game);
            m_collisionPlane = null;
        }

        public override void Update(float delta, bool editorMode)
        {
            // update position and AABB
            m_collisionPlane.Normal = Vector3.Transform(Vector3.Up, Orientation);
            // Recomputed every frame, so moving or rotating the node moves the collision plane.
            m_collisionPlane.D = - Vector3.Dot(Position, m_collisionPlane.Normal);

            base.Update(delta, editorMode);
        }

        private JigLibX.Geometry.Plane m_collisionPlane;
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Collision;
using JigLibX.Math;
using JigLibX.Physics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;
using EngineCore.Scene.Controllers;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Abstract class that wraps collision property for derived nodes - can only store single primitive!
    /// </summary>
    public abstract class ICollisionNode : INode
    {
        public abstract Primitive GetPrimitive();

        public override bool OnEvent(int type, object data)
        {
            if (base.OnEvent(type, data))
            {
                // handled
                return true;
            }
            return false;
        }

        /// <summary>
        /// Precise (Slow) ray distance method
        /// </summary>
        public override float GetDistanceSquared(Ray ray)
        {
            // no primitives? Return max possible distance.
            if (GetPrimitive() == null) return Single.MaxValue;

            // The direction is scaled to the near-to-far clip span, because the segment's length
            // is taken from its delta vector.
            Ray r = new Ray(ray.Position, ray.Direction * (Config.FarPlaneDistance - Config.NearPlaneDistance));
            var segment = new Segment(r.Position, r.Direction);
            Vector3 hitPosition, hitNormal;
            float dist;
            bool intersects = GetPrimitive().SegmentIntersect(out dist, out hitPosition, out hitNormal, segment);
            if (!intersects)
            {
                return Single.MaxValue;
            }
            // calculate squared distance
            return (segment.Origin - hitPosition).LengthSquared();
        }


        /// <summary>
        /// Calculate local AABB for further transformations by SceneGraph
        /// </summary>
        public override void CalcAABB()
        {
            if (m_AABBCalculated) return;
            // Requires GetPrimitive to be non-null, so this must run only after a derived
            // Initialize has created the primitive.
            AABox box = GetPrimitive().GetBoundingBox();

            m_AABB.Max = box.MaxPos;
            m_AABB.Min = box.MinPos;
            m_AABBCalculated = true;
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            // The skin has no physics body, so it takes part only in collision detection.
            m_collisionSkin = new JigLibX.Collision.CollisionSkin(null);
            m_collisionSkin.callbackFn += OnCollide;
            m_collisionSkin.Tag = this;
            
            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
            m_material = Config.ErrorModelMaterial;
        }

        public override void Render(IGameCamera camera)
        {
            if (Config.DebugDraw)
            {
                // The wireframe is rebuilt every debug frame.
                m_debugWireFrame = m_collisionSkin.GetLocalSkinWireframe();
                PhysicsRender.DrawShape(m_debugWireFrame);  
            }
            base.Render(camera);
        }

        public override void Deinitialize(Game game)
        {
            base.Deinitialize(game);
            
            // perform a cleanup; avoid double removal
            if (m_collisionSkin != null)
            {
                PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.RemoveCollisionSkin(m_collisionSkin);
                m_collisionSkin.RemoveAllPrimitives();
            }
            m_collisionSkin = null;
        }

        /// <summary>
        /// This function will be called if collision detected
        /// </summary>
        /// <param name="skin0">Our own skin. Will not be valid on second pass.</param>
        /// <param name="skin1">Other skin. Will not be valid on second pass.</param>
        /// <returns>True if we accept the collision or false if we want to ignore it. (on second pass return true to report response, false to skip it)</returns>
        public virtual bool OnCollide(JigLibX.Collision.CollisionSkin skin0, JigLibX.Collision.CollisionSkin skin1)
        {
            return true;
        }

        protected CollisionSkin m_collisionSkin = null;
        protected VertexPositionColor[] m_debugWireFrame = null;
    }
}

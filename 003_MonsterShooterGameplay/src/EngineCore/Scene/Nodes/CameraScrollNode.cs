/*
 * Marks a point in the scene that criteria searches never match. Its bounding box is Position plus
 * and minus ScaleVector and is drawn in debug mode. Ray distance is taken from the ray's origin to
 * Position.
 */
using System.Xml.Serialization;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;
using EngineCore.Scene.Events;
using Microsoft.Xna.Framework;

namespace EngineCore.Scene.Nodes
{
    public class CameraScrollNode : INode
    {
        public override string GetNodeType()
        {
            return "CameraScrollNode";
        }

        public override bool CheckCriteria(NodeCriteria criteria)
        {
            return false;
        }

        public override float GetDistanceSquared(Ray ray)
        {
            return (Position - ray.Position).LengthSquared();
        }

        public override void CalcAABB()
        {
            if (m_AABBCalculated)
            {
                return;
            }

            // With Position (5,0,0) and ScaleVector (1,2,1) the box runs from (4,-2,-1) to
            // (6,2,1). The flag below makes later calls return early, so the box is computed once.
            m_AABB.Min = Position - ScaleVector;
            m_AABB.Max = Position + ScaleVector;
            m_AABBCalculated = true;
        }

        public override void Render(IGameCamera camera)
        {
            if (Common.Config.DebugDraw)
            {
                AABBRender.Draw(m_AABB, m_AABBColor, camera);
            }

            base.Render(camera);
        }
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Cameras;

namespace EngineCore.Rendering.Debug
{
    /// <summary>
    /// Draws a debug shape with its own colours, solid or as a wireframe.
    /// </summary>
    public static class ShapeRender
    {
        private static BasicEffect m_effect;
        private static RasterizerState m_solid;
        private static RasterizerState m_wireFrame;

        public static void Init(GraphicsDevice device)
        {
            m_effect = new BasicEffect(device);
            m_effect.VertexColorEnabled = true;
            m_solid = new RasterizerState() { CullMode = CullMode.None, FillMode = FillMode.Solid };
            m_wireFrame = new RasterizerState() { CullMode = CullMode.None, FillMode = FillMode.WireFrame };
        }

        public static void Draw(DebugSphere shape, IGameCamera camera, FillMode fillMode)
        {
            GraphicsDevice device = m_effect.GraphicsDevice;
            m_effect.World = shape.World;
            m_effect.View = camera.View;
            m_effect.Projection = camera.Projection;
            device.RasterizerState = fillMode == FillMode.Solid ? m_solid : m_wireFrame;
            m_effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, shape.Vertices, 0, shape.Vertices.Length, shape.Indices, 0, shape.Indices.Length / 3);
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}

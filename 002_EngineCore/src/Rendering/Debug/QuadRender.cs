using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Cameras;

namespace EngineCore.Rendering.Debug
{
    /// <summary>
    /// Draws a textured, alpha-blended square lying on the ground (XZ plane), such as the
    /// air-strike crosshair.
    /// </summary>
    public static class QuadRender
    {
        private static BasicEffect m_effect;
        private static VertexPositionTexture[] m_vertices;

        public static void Init(GraphicsDevice device)
        {
            m_effect = new BasicEffect(device);
            m_effect.TextureEnabled = true;
            m_vertices = new VertexPositionTexture[]
            {
                new VertexPositionTexture(new Vector3(-0.5f, 0, -0.5f), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(0.5f, 0, -0.5f), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(-0.5f, 0, 0.5f), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(0.5f, 0, 0.5f), new Vector2(1, 1)),
            };
        }

        /// <summary>
        /// Square of side size centred at position; the texture keeps its straight alpha.
        /// </summary>
        public static void Draw(Vector3 position, float size, Texture2D texture, IGameCamera camera)
        {
            GraphicsDevice device = m_effect.GraphicsDevice;
            m_effect.World = Matrix.CreateScale(size) * Matrix.CreateTranslation(position);
            m_effect.View = camera.View;
            m_effect.Projection = camera.Projection;
            m_effect.Texture = texture;
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            device.RasterizerState = RasterizerState.CullNone;
            m_effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleStrip, m_vertices, 0, 2);
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
            device.RasterizerState = RasterizerState.CullCounterClockwise;
        }
    }
}

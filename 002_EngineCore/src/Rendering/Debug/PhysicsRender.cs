using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Cameras;

namespace EngineCore.Rendering.Debug
{
    /// <summary>
    /// Queues coloured line strips (collision skin wireframes, direction lines) and draws the
    /// queue at once.
    /// </summary>
    public static class PhysicsRender
    {
        private static BasicEffect m_effect;
        private static List<VertexPositionColor> m_lines = new List<VertexPositionColor>();

        public static void Init(GraphicsDevice device)
        {
            m_effect = new BasicEffect(device);
            m_effect.VertexColorEnabled = true;
        }

        /// <summary>
        /// Queues a line strip; strips stay apart (each segment is queued on its own).
        /// </summary>
        public static void DrawShape(VertexPositionColor[] lineStrip)
        {
            for (int i = 1; i < lineStrip.Length; i++)
            {
                m_lines.Add(lineStrip[i - 1]);
                m_lines.Add(lineStrip[i]);
            }
        }

        /// <summary>
        /// Draws everything queued since the last call and empties the queue.
        /// </summary>
        public static void Draw(IGameCamera camera)
        {
            if (m_lines.Count == 0)
            {
                return;
            }
            m_effect.World = Matrix.Identity;
            m_effect.View = camera.View;
            m_effect.Projection = camera.Projection;
            m_effect.CurrentTechnique.Passes[0].Apply();
            m_effect.GraphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, m_lines.ToArray(), 0, m_lines.Count / 2);
            m_lines.Clear();
        }
    }
}

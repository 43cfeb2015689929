using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Debug
{
    /// <summary>
    /// Unit-radius sphere mesh (stacks rings of slices vertices) drawn by ShapeRender at World.
    /// </summary>
    public class DebugSphere
    {
        public Matrix World = Matrix.Identity;

        internal VertexPositionColor[] Vertices;
        internal short[] Indices;

        public DebugSphere(int slices, int stacks)
        {
            Vertices = new VertexPositionColor[(stacks + 1) * (slices + 1)];
            for (int i = 0; i <= stacks; i++)
            {
                float phi = MathHelper.Pi * i / stacks;
                for (int j = 0; j <= slices; j++)
                {
                    float theta = MathHelper.TwoPi * j / slices;
                    Vector3 position = new Vector3((float)(Math.Sin(phi) * Math.Cos(theta)), (float)Math.Cos(phi), (float)(Math.Sin(phi) * Math.Sin(theta)));
                    Vertices[i * (slices + 1) + j] = new VertexPositionColor(position, Color.White);
                }
            }
            Indices = new short[stacks * slices * 6];
            int n = 0;
            for (int i = 0; i < stacks; i++)
            {
                for (int j = 0; j < slices; j++)
                {
                    short a = (short)(i * (slices + 1) + j);
                    short b = (short)(a + slices + 1);
                    Indices[n++] = a;
                    Indices[n++] = (short)(a + 1);
                    Indices[n++] = b;
                    Indices[n++] = (short)(a + 1);
                    Indices[n++] = (short)(b + 1);
                    Indices[n++] = b;
                }
            }
        }

        public void SetColor(Color color)
        {
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].Color = color;
            }
        }
    }
}

/*
 * Vertex layout for billboard quads: position, color, corner texture coordinate and a second
 * coordinate channel whose X carries the animation frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace EngineCore.Rendering.Particles.Billboards
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct BillboardVertex
    {
        /// <summary>
        /// 12 bytes of position, 4 of packed color and 8 each for the two Vector2 values make 32
        /// bytes, the same total as 8 floats.
        /// </summary>
        public const int SizeInBytes = 8 * 4;

        public Vector3 Position;
        public Color Color;
        public Vector2 TexCoords;
        public Vector2 Data;

        /// <summary>
        /// The offsets 0, 12, 16 and 24 follow the field order, which Sequential layout keeps in
        /// memory.
        /// </summary>
        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(sizeof(float) * 3, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(sizeof(float) * 4, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 1),
        };
    }
}

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Runtime.InteropServices;

namespace EngineCore.Rendering.Particles.Billboards
{
    /// <summary>
    /// Field order and layout must match VertexElements and SizeInBytes: 12 bytes position, 4
    /// colour, 8 texture coordinates, 8 data, 32 in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BillboardVertex
    {
        public const int SizeInBytes = 8 * 4;

        public Vector3 Position;
        public Color Color;
        public Vector2 TexCoords;
        public Vector2 Data;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, sizeof(float) * 3, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0),
            new VertexElement(0, sizeof(float) * 4, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(0, sizeof(float) * 6, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 1),
        };
    }
}

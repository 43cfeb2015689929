// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    /// <summary>
    /// An axis-aligned box given by its two extreme corners.
    /// </summary>
    public class AABox
    {
        /// <summary>
        /// Makes a box from its minimum and maximum corners.
        /// </summary>
        public AABox(Vector3 minPos, Vector3 maxPos)
        {
            this.MinPos = minPos;
            this.MaxPos = maxPos;
        }

        /// <summary>
        /// Corner with the smallest coordinates.
        /// </summary>
        public Vector3 MinPos { get; private set; }

        /// <summary>
        /// Corner with the largest coordinates.
        /// </summary>
        public Vector3 MaxPos { get; private set; }
    }
}

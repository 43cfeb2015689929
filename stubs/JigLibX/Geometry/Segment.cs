// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using Microsoft.Xna.Framework;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A line segment from Origin to Origin + Delta.
    /// </summary>
    public class Segment
    {
        /// <summary>
        /// Makes a segment from its start point and its full extent.
        /// </summary>
        public Segment(Vector3 origin, Vector3 delta)
        {
            this.Origin = origin;
            this.Delta = delta;
        }

        /// <summary>
        /// Start point.
        /// </summary>
        public Vector3 Origin { get; private set; }

        /// <summary>
        /// End point minus start point.
        /// </summary>
        public Vector3 Delta { get; private set; }
    }
}

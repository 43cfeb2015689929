// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using Microsoft.Xna.Framework;

namespace JigLibX.Math
{
    /// <summary>
    /// A position and an orientation (rotation matrix): a point p maps to Position + p × Orientation.
    /// </summary>
    public class Transform
    {
        /// <summary>
        /// Makes a transform from a translation and a rotation.
        /// </summary>
        public Transform(Vector3 position, Matrix orientation)
        {
            this.Position = position;
            this.Orientation = orientation;
        }

        /// <summary>
        /// Translation part.
        /// </summary>
        public Vector3 Position { get; private set; }

        /// <summary>
        /// Rotation part.
        /// </summary>
        public Matrix Orientation { get; private set; }
    }
}

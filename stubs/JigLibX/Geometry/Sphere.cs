// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A sphere given by its centre and radius.
    /// </summary>
    public class Sphere : Primitive
    {
        /// <summary>
        /// Models a sphere as the base position plus a radius: signed distance is distance from the
        /// centre minus the radius, with an Up normal at the centre, and bounds extend the radius
        /// per axis.
        /// </summary>
        private float m_radius;

        /// <summary>
        /// Makes a sphere.
        /// </summary>
        public Sphere(Vector3 pos, float radius)
        {
            this.m_position = pos;
            this.m_radius = radius;
        }

        /// <summary>
        /// Centre.
        /// </summary>
        public Vector3 Position
        {
            get { return this.m_position; }
            set { this.m_position = value; }
        }

        /// <summary>
        /// Radius.
        /// </summary>
        public float Radius
        {
            get { return this.m_radius; }
            set { this.m_radius = value; }
        }

        internal override Vector3 Centre
        {
            get { return this.m_position; }
        }

        internal override void Core(out Vector3 p0, out Vector3 p1, out float radius)
        {
            p0 = p1 = this.m_position;
            radius = this.m_radius;
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 d = point - this.m_position;
            float length = d.Length();
            normal = length > 1e-6f ? d / length : Vector3.Up;
            return length - this.m_radius;
        }

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            min = this.m_position - new Vector3(this.m_radius);
            max = this.m_position + new Vector3(this.m_radius);
        }

        internal override void Wireframe(List<VertexPositionColor> lines)
        {
            Circle(lines, this.m_position, Vector3.UnitX, Vector3.UnitY, this.m_radius);
            Circle(lines, this.m_position, Vector3.UnitY, Vector3.UnitZ, this.m_radius);
            Circle(lines, this.m_position, Vector3.UnitZ, Vector3.UnitX, this.m_radius);
        }
    }
}

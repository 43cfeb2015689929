// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A capsule: every point within Radius of its axis segment. Choice made for this stand-in
    /// (the callers do not settle it): the position is the centre of one end cap and the axis
    /// runs Length along the orientation's Up (+Y), so an identity orientation stands upright
    /// with its lower end centre at the position.
    /// </summary>
    public class Capsule : Primitive
    {
        private float m_radius;
        private float m_length;

        /// <summary>
        /// Makes a capsule.
        /// </summary>
        public Capsule(Vector3 pos, Matrix orient, float radius, float length)
        {
            this.m_position = pos;
            this.m_orientation = orient;
            this.m_radius = radius;
            this.m_length = length;
        }

        internal override Vector3 Centre
        {
            get { return this.m_position + this.m_orientation.Up * (this.m_length * 0.5f); }
        }

        internal override void Core(out Vector3 p0, out Vector3 p1, out float radius)
        {
            p0 = this.m_position;
            p1 = this.m_position + this.m_orientation.Up * this.m_length;
            radius = this.m_radius;
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 axis = this.m_orientation.Up;
            float t = MathHelper.Clamp(Vector3.Dot(point - this.m_position, axis), 0.0f, this.m_length);
            Vector3 d = point - (this.m_position + axis * t);
            float length = d.Length();
            normal = length > 1e-6f ? d / length : Vector3.Up;
            return length - this.m_radius;
        }

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            Vector3 p0, p1;
            float radius;
            this.Core(out p0, out p1, out radius);
            min = Vector3.Min(p0, p1) - new Vector3(radius);
            max = Vector3.Max(p0, p1) + new Vector3(radius);
        }

        internal override void Wireframe(List<VertexPositionColor> lines)
        {
            Vector3 p0, p1;
            float radius;
            this.Core(out p0, out p1, out radius);
            Vector3 u = this.m_orientation.Right, v = this.m_orientation.Backward, up = this.m_orientation.Up;
            Circle(lines, p0, u, v, radius);
            Circle(lines, p1, u, v, radius);
            Circle(lines, p0, u, -up, radius);
            Circle(lines, p1, u, up, radius);
            foreach (Vector3 side in new[] { u, -u, v, -v })
            {
                Line(lines, p0 + side * radius, p1 + side * radius);
            }
        }
    }
}

// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A plane Normal·p + D = 0. The half-space behind it (opposite the normal) is solid.
    /// </summary>
    public class Plane : Primitive
    {
        // Half size of the finite box reported around the plane.
        private const float Extent = 10000.0f;

        private Vector3 m_normal = Vector3.Up;
        private float m_d;

        /// <summary>
        /// Makes the plane y = 0 facing up.
        /// </summary>
        public Plane()
        {
        }

        /// <summary>
        /// Unit normal pointing out of the solid side.
        /// </summary>
        public Vector3 Normal
        {
            get { return this.m_normal; }
            set { this.m_normal = value; this.m_position = -this.m_d * value; }
        }

        /// <summary>
        /// Plane constant: minus the distance of the plane from the origin along Normal.
        /// </summary>
        public float D
        {
            get { return this.m_d; }
            set { this.m_d = value; this.m_position = -value * this.m_normal; }
        }

        internal override Vector3 Centre
        {
            get { return this.m_position; }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            normal = this.m_normal;
            return Vector3.Dot(this.m_normal, point) + this.m_d;
        }

        internal override float Separation(Primitive other, out Vector3 normal)
        {
            if (other is Plane)
            {
                normal = this.m_normal;
                return float.MaxValue;
            }
            float result = other.Separation(this, out normal);
            normal = -normal;
            return result;
        }

        internal override void ApplyTransform(Vector3 position, Matrix orientation)
        {
            Vector3 point = position + Vector3.Transform(this.m_position, orientation);
            this.m_normal = Vector3.TransformNormal(this.m_normal, orientation);
            this.D = -Vector3.Dot(this.m_normal, point);
            this.m_orientation = this.m_orientation * orientation;
        }

        public override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            float start = Vector3.Dot(this.m_normal, seg.Origin) + this.m_d, along = Vector3.Dot(this.m_normal, seg.Delta);
            frac = start <= 0.0f ? 0.0f : (along < 0.0f ? -start / along : 2.0f);
            pos = seg.Origin + seg.Delta * frac;
            normal = this.m_normal;
            return frac <= 1.0f;
        }

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            // Large but finite, thin along the dominant normal axes.
            Vector3 half = Extent * (Vector3.One - new Vector3(MathF.Abs(this.m_normal.X), MathF.Abs(this.m_normal.Y), MathF.Abs(this.m_normal.Z))) + new Vector3(0.01f);
            min = this.m_position - half;
            max = this.m_position + half;
        }

        internal override void Wireframe(List<VertexPositionColor> lines)
        {
            Vector3 u = Vector3.Cross(this.m_normal, MathF.Abs(this.m_normal.Y) < 0.9f ? Vector3.Up : Vector3.Right);
            u.Normalize();
            Vector3 v = Vector3.Cross(this.m_normal, u);
            const float size = 20.0f;
            Line(lines, this.m_position + (u + v) * size, this.m_position + (u - v) * size);
            Line(lines, this.m_position + (u - v) * size, this.m_position - (u + v) * size);
            Line(lines, this.m_position - (u + v) * size, this.m_position - (u - v) * size);
            Line(lines, this.m_position - (u - v) * size, this.m_position + (u + v) * size);
            Line(lines, this.m_position, this.m_position + this.m_normal * 2.0f);
        }
    }
}

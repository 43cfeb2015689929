// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Math;

namespace JigLibX.Geometry
{
    /// <summary>
    /// A convex collision shape placed by a position and an orientation. Shapes are described by
    /// their signed distance (negative inside), which drives contacts and segment picking.
    /// </summary>
    public abstract class Primitive
    {
        // Placement given to the constructor (moved by transforms).
        protected Vector3 m_position;
        protected Matrix m_orientation = Matrix.Identity;

        /// <summary>
        /// The placement the primitive was made with (for a Box, its corner).
        /// </summary>
        public Transform Transform
        {
            get
            {
                return new Transform(this.m_position, this.m_orientation);
            }
        }

        /// <summary>
        /// Finds where the segment first enters the shape.
        /// </summary>
        /// <param name="frac">Fraction of the segment at the hit (0 when it starts inside)</param>
        /// <param name="pos">Hit position</param>
        /// <param name="normal">Surface normal at the hit</param>
        /// <param name="seg">Segment to test</param>
        /// <returns>True on a hit</returns>
        public virtual bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            // Sphere tracing: step along the segment by the distance to the surface.
            float length = seg.Delta.Length();
            frac = 0.0f;
            pos = seg.Origin;
            normal = Vector3.Up;
            for (int i = 0; i < 128 && frac <= 1.0f; ++i)
            {
                pos = seg.Origin + seg.Delta * frac;
                float distance = this.Distance(pos, out normal);
                if (distance < 1e-3f)
                {
                    return true;
                }
                if (length <= 0.0f)
                {
                    break;
                }
                frac += distance / length;
            }
            return false;
        }

        /// <summary>
        /// Axis-aligned box around the shape, in the space the shape is stored in.
        /// </summary>
        public AABox GetBoundingBox()
        {
            Vector3 min, max;
            this.Bounds(out min, out max);
            return new AABox(min, max);
        }

        /// <summary>
        /// Signed distance from a point to the surface (negative inside) and the outward
        /// direction of steepest increase.
        /// </summary>
        internal abstract float Distance(Vector3 point, out Vector3 normal);

        /// <summary>
        /// Corners of the axis-aligned bounding box.
        /// </summary>
        internal abstract void Bounds(out Vector3 min, out Vector3 max);

        /// <summary>
        /// Adds the outline as line-list vertices.
        /// </summary>
        internal abstract void Wireframe(List<VertexPositionColor> lines);

        /// <summary>
        /// Centre of a uniform-density solid of this shape.
        /// </summary>
        internal abstract Vector3 Centre { get; }

        /// <summary>
        /// Separation of this shape from another (negative when they overlap) and the unit
        /// normal that moves this shape away from the other. This default suits round shapes:
        /// a core segment swept by a radius.
        /// </summary>
        internal virtual float Separation(Primitive other, out Vector3 normal)
        {
            Vector3 p0, p1;
            float radius;
            this.Core(out p0, out p1, out radius);
            // Signed distance to a convex shape is convex along a segment: ternary search.
            float lo = 0.0f, hi = 1.0f;
            if (p0 != p1)
            {
                for (int i = 0; i < 24; ++i)
                {
                    float t1 = lo + (hi - lo) / 3.0f, t2 = hi - (hi - lo) / 3.0f;
                    if (other.Distance(Vector3.Lerp(p0, p1, t1), out normal) < other.Distance(Vector3.Lerp(p0, p1, t2), out normal))
                    {
                        hi = t2;
                    }
                    else
                    {
                        lo = t1;
                    }
                }
            }
            return other.Distance(Vector3.Lerp(p0, p1, (lo + hi) * 0.5f), out normal) - radius;
        }

        /// <summary>
        /// Core segment and radius of a round shape (sphere: a point; capsule: its axis).
        /// </summary>
        internal virtual void Core(out Vector3 p0, out Vector3 p1, out float radius)
        {
            p0 = p1 = this.Centre;
            radius = 0.0f;
        }

        /// <summary>
        /// Moves the shape by a transform: position' = t.Position + position × t.Orientation.
        /// </summary>
        internal virtual void ApplyTransform(Vector3 position, Matrix orientation)
        {
            this.m_position = position + Vector3.Transform(this.m_position, orientation);
            this.m_orientation = this.m_orientation * orientation;
        }

        /// <summary>
        /// Copy of this primitive.
        /// </summary>
        internal Primitive Clone()
        {
            return (Primitive)this.MemberwiseClone();
        }

        /// <summary>
        /// Adds one line to a line list.
        /// </summary>
        protected static void Line(List<VertexPositionColor> lines, Vector3 a, Vector3 b)
        {
            lines.Add(new VertexPositionColor(a, Color.White));
            lines.Add(new VertexPositionColor(b, Color.White));
        }

        /// <summary>
        /// Adds a circle of the given radius spanned by the unit vectors u and v.
        /// </summary>
        protected static void Circle(List<VertexPositionColor> lines, Vector3 centre, Vector3 u, Vector3 v, float radius)
        {
            const int segments = 16;
            for (int i = 0; i < segments; ++i)
            {
                float a0 = MathHelper.TwoPi * i / segments, a1 = MathHelper.TwoPi * (i + 1) / segments;
                Line(lines, centre + radius * (u * MathF.Cos(a0) + v * MathF.Sin(a0)), centre + radius * (u * MathF.Cos(a1) + v * MathF.Sin(a1)));
            }
        }
    }
}

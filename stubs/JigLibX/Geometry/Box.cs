// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace JigLibX.Geometry
{
    /// <summary>
    /// An oriented box placed by its corner: it spans SideLengths along the orientation's
    /// +X, +Y and +Z from Position.
    /// </summary>
    public class Box : Primitive
    {
        private Vector3 m_sideLengths;

        /// <summary>
        /// Makes a box from its corner, orientation and side lengths.
        /// </summary>
        public Box(Vector3 pos, Matrix orient, Vector3 sideLengths)
        {
            this.m_position = pos;
            this.m_orientation = orient;
            this.m_sideLengths = sideLengths;
        }

        /// <summary>
        /// Corner the box grows from.
        /// </summary>
        public Vector3 Position
        {
            get { return this.m_position; }
            set { this.m_position = value; }
        }

        /// <summary>
        /// Rotation of the box.
        /// </summary>
        public Matrix Orientation
        {
            get { return this.m_orientation; }
            set { this.m_orientation = value; }
        }

        /// <summary>
        /// Lengths of the sides along the box axes.
        /// </summary>
        public Vector3 SideLengths
        {
            get { return this.m_sideLengths; }
            set { this.m_sideLengths = value; }
        }

        internal override Vector3 Centre
        {
            get { return this.m_position + Vector3.TransformNormal(this.m_sideLengths * 0.5f, this.m_orientation); }
        }

        /// <summary>
        /// Unit box axis 0, 1 or 2 in the containing space.
        /// </summary>
        private Vector3 Axis(int i)
        {
            return i == 0 ? this.m_orientation.Right : (i == 1 ? this.m_orientation.Up : this.m_orientation.Backward);
        }

        /// <summary>
        /// Point relative to the centre, in box axes.
        /// </summary>
        private Vector3 ToLocal(Vector3 point)
        {
            Vector3 d = point - this.Centre;
            return new Vector3(Vector3.Dot(d, this.Axis(0)), Vector3.Dot(d, this.Axis(1)), Vector3.Dot(d, this.Axis(2)));
        }

        private IEnumerable<Vector3> Corners()
        {
            Vector3 centre = this.Centre, h = this.m_sideLengths * 0.5f;
            for (int i = 0; i < 8; ++i)
            {
                yield return centre + this.Axis(0) * ((i & 1) == 0 ? -h.X : h.X) + this.Axis(1) * ((i & 2) == 0 ? -h.Y : h.Y) + this.Axis(2) * ((i & 4) == 0 ? -h.Z : h.Z);
            }
        }

        internal override float Distance(Vector3 point, out Vector3 normal)
        {
            Vector3 l = this.ToLocal(point), h = this.m_sideLengths * 0.5f;
            Vector3 q = new Vector3(MathF.Abs(l.X), MathF.Abs(l.Y), MathF.Abs(l.Z)) - h;
            Vector3 sign = new Vector3(MathF.Sign(l.X) >= 0 ? 1 : -1, MathF.Sign(l.Y) >= 0 ? 1 : -1, MathF.Sign(l.Z) >= 0 ? 1 : -1);
            Vector3 outside = Vector3.Max(q, Vector3.Zero);
            float distance;
            Vector3 local;
            if (outside != Vector3.Zero)
            {
                distance = outside.Length();
                local = outside * sign / distance;
            }
            else
            {
                // Inside: leave through the nearest face.
                distance = MathF.Max(q.X, MathF.Max(q.Y, q.Z));
                local = distance == q.X ? Vector3.UnitX * sign.X : (distance == q.Y ? Vector3.UnitY * sign.Y : Vector3.UnitZ * sign.Z);
            }
            normal = this.Axis(0) * local.X + this.Axis(1) * local.Y + this.Axis(2) * local.Z;
            return distance;
        }

        internal override float Separation(Primitive other, out Vector3 normal)
        {
            Box box = other as Box;
            if (box != null)
            {
                return this.BoxSeparation(box, out normal);
            }
            Plane plane = other as Plane;
            if (plane != null)
            {
                // Deepest corner below the plane.
                normal = plane.Normal;
                float separation = float.MaxValue;
                foreach (Vector3 corner in this.Corners())
                {
                    separation = MathF.Min(separation, Vector3.Dot(plane.Normal, corner) + plane.D);
                }
                return separation;
            }
            // Round shapes measure themselves against the box.
            float result = other.Separation(this, out normal);
            normal = -normal;
            return result;
        }

        /// <summary>
        /// Separating-axis test: the axis with the least overlap gives normal and separation.
        /// </summary>
        private float BoxSeparation(Box other, out Vector3 normal)
        {
            Vector3 offset = this.Centre - other.Centre, ha = this.m_sideLengths * 0.5f, hb = other.m_sideLengths * 0.5f;
            float best = float.MinValue;
            normal = Vector3.Up;
            for (int i = 0; i < 15; ++i)
            {
                Vector3 axis = i < 3 ? this.Axis(i) : (i < 6 ? other.Axis(i - 3) : Vector3.Cross(this.Axis((i - 6) / 3), other.Axis((i - 6) % 3)));
                if (axis.LengthSquared() < 1e-6f)
                {
                    continue;
                }
                axis.Normalize();
                float ra = ha.X * MathF.Abs(Vector3.Dot(axis, this.Axis(0))) + ha.Y * MathF.Abs(Vector3.Dot(axis, this.Axis(1))) + ha.Z * MathF.Abs(Vector3.Dot(axis, this.Axis(2)));
                float rb = hb.X * MathF.Abs(Vector3.Dot(axis, other.Axis(0))) + hb.Y * MathF.Abs(Vector3.Dot(axis, other.Axis(1))) + hb.Z * MathF.Abs(Vector3.Dot(axis, other.Axis(2)));
                float along = Vector3.Dot(axis, offset);
                float separation = MathF.Abs(along) - ra - rb;
                if (separation > best + 1e-4f)
                {
                    best = separation;
                    normal = along >= 0.0f ? axis : -axis;
                }
            }
            return best;
        }

        public override bool SegmentIntersect(out float frac, out Vector3 pos, out Vector3 normal, Segment seg)
        {
            // Slab test in box axes.
            Vector3 o = this.ToLocal(seg.Origin), h = this.m_sideLengths * 0.5f;
            Vector3 d = new Vector3(Vector3.Dot(seg.Delta, this.Axis(0)), Vector3.Dot(seg.Delta, this.Axis(1)), Vector3.Dot(seg.Delta, this.Axis(2)));
            float enter = 0.0f, leave = 1.0f;
            normal = -seg.Delta;
            for (int i = 0; i < 3; ++i)
            {
                float oi = i == 0 ? o.X : (i == 1 ? o.Y : o.Z), di = i == 0 ? d.X : (i == 1 ? d.Y : d.Z), hi = i == 0 ? h.X : (i == 1 ? h.Y : h.Z);
                if (MathF.Abs(di) < 1e-9f)
                {
                    if (MathF.Abs(oi) > hi)
                    {
                        enter = 2.0f;
                    }
                    continue;
                }
                float t0 = (-hi - oi) / di, t1 = (hi - oi) / di;
                if (t0 > t1)
                {
                    float swap = t0;
                    t0 = t1;
                    t1 = swap;
                }
                if (t0 > enter)
                {
                    enter = t0;
                    normal = this.Axis(i) * (di > 0 ? -1.0f : 1.0f);
                }
                leave = MathF.Min(leave, t1);
            }
            if (normal != Vector3.Zero)
            {
                normal.Normalize();
            }
            frac = enter;
            pos = seg.Origin + seg.Delta * enter;
            return enter <= leave;
        }

        internal override void Bounds(out Vector3 min, out Vector3 max)
        {
            min = new Vector3(float.MaxValue);
            max = new Vector3(float.MinValue);
            foreach (Vector3 corner in this.Corners())
            {
                min = Vector3.Min(min, corner);
                max = Vector3.Max(max, corner);
            }
        }

        internal override void Wireframe(List<VertexPositionColor> lines)
        {
            Vector3[] c = new List<Vector3>(this.Corners()).ToArray();
            for (int i = 0; i < 8; ++i)
            {
                for (int bit = 1; bit < 8; bit <<= 1)
                {
                    if ((i & bit) == 0)
                    {
                        Line(lines, c[i], c[i | bit]);
                    }
                }
            }
        }
    }
}

// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Holds the skins that collide: body skins (added by Body.EnableBody) and static skins.
    /// Finds touching pairs, asks the pair predicate and both skins' callbacks, and hands the
    /// accepted contacts to the physics system.
    /// </summary>
    public abstract class CollisionSystem
    {
        // Gap under which two skins count as touching.
        internal const float Margin = 0.02f;

        private readonly List<CollisionSkin> m_skins = new List<CollisionSkin>();

        /// <summary>
        /// A skin with its primitives in world space and its (grown) world bounds.
        /// </summary>
        internal class Entry
        {
            public CollisionSkin Skin;
            public Primitive[] World;
            public Vector3 Min = new Vector3(float.MaxValue), Max = new Vector3(float.MinValue);
        }

        /// <summary>
        /// Adds a skin (moving it here from any other system).
        /// </summary>
        public void AddCollisionSkin(CollisionSkin skin)
        {
            this.RemoveCollisionSkin(skin);
            this.m_skins.Add(skin);
            skin.m_collisionSystem = this;
        }

        /// <summary>
        /// Takes the skin out of the system that holds it; a skin held by none is left alone.
        /// </summary>
        /// <returns>True when the skin was held</returns>
        public bool RemoveCollisionSkin(CollisionSkin skin)
        {
            CollisionSystem holder = skin.m_collisionSystem;
            if (holder == null)
            {
                return false;
            }
            holder.m_skins.Remove(skin);
            skin.m_collisionSystem = null;
            return true;
        }

        /// <summary>
        /// Calls test for every pair of entries whose bounds overlap.
        /// </summary>
        internal abstract void FindPairs(List<Entry> entries, Action<Entry, Entry> test);

        /// <summary>
        /// Finds the contacts of one step of dt seconds. Works on a snapshot of the skins, so
        /// callbacks may add or remove skins and bodies.
        /// </summary>
        internal void DetectContacts(float dt, CollisionSkinPredicate2 predicate, List<Contact> contacts)
        {
            List<Entry> entries = new List<Entry>();
            foreach (CollisionSkin skin in this.m_skins.ToArray())
            {
                if (skin.PrimitiveCount == 0)
                {
                    continue;
                }
                Entry entry = new Entry { Skin = skin, World = new Primitive[skin.PrimitiveCount] };
                for (int i = 0; i < entry.World.Length; ++i)
                {
                    Vector3 min, max;
                    entry.World[i] = skin.GetPrimitiveWorld(i);
                    entry.World[i].Bounds(out min, out max);
                    if (entry.World[i] is JigLibX.Geometry.Plane)
                    {
                        // A plane's solid half-space is unbounded.
                        min = new Vector3(float.MinValue);
                        max = new Vector3(float.MaxValue);
                    }
                    entry.Min = Vector3.Min(entry.Min, min);
                    entry.Max = Vector3.Max(entry.Max, max);
                }
                if (skin.Owner != null)
                {
                    // Grow moving skins by the distance they can cover this step.
                    Vector3 grow = new Vector3(Margin + skin.Owner.Velocity.Length() * dt);
                    entry.Min -= grow;
                    entry.Max += grow;
                }
                entries.Add(entry);
            }
            this.FindPairs(entries, (a, b) => this.TestPair(a, b, dt, predicate, contacts));
        }

        /// <summary>
        /// Narrow phase of one pair: the deepest primitive pair decides.
        /// </summary>
        private void TestPair(Entry a, Entry b, float dt, CollisionSkinPredicate2 predicate, List<Contact> contacts)
        {
            if (a.Skin.Owner == null)
            {
                Entry swap = a;
                a = b;
                b = swap;
            }
            // Static pairs never collide, nor do two skins of one body.
            if (a.Skin.Owner == null || a.Skin.Owner == b.Skin.Owner)
            {
                return;
            }
            if (predicate != null && !predicate.ConsiderSkinPair(a.Skin, b.Skin))
            {
                return;
            }
            Contact contact = new Contact { SkinA = a.Skin, SkinB = b.Skin, Separation = float.MaxValue };
            for (int i = 0; i < a.World.Length; ++i)
            {
                for (int j = 0; j < b.World.Length; ++j)
                {
                    Vector3 normal;
                    float separation = a.World[i].Separation(b.World[j], out normal);
                    if (separation < contact.Separation)
                    {
                        MaterialProperties ma = a.Skin.GetMaterial(i), mb = b.Skin.GetMaterial(j);
                        contact.Separation = separation;
                        contact.Normal = normal;
                        contact.Elasticity = (ma.Elasticity + mb.Elasticity) * 0.5f;
                        contact.Roughness = (ma.Roughness + mb.Roughness) * 0.5f;
                    }
                }
            }
            // Touching now, or will touch within this step at the current closing speed.
            Vector3 otherVelocity = b.Skin.Owner != null ? b.Skin.Owner.Velocity : Vector3.Zero;
            float closing = -Vector3.Dot(a.Skin.Owner.Velocity - otherVelocity, contact.Normal);
            if (contact.Separation > Margin + MathF.Max(closing, 0.0f) * dt)
            {
                return;
            }
            // Both callbacks run; either one can cancel the response.
            bool acceptA = a.Skin.Accept(b.Skin);
            bool acceptB = b.Skin.Accept(a.Skin);
            if (acceptA && acceptB)
            {
                contacts.Add(contact);
            }
        }
    }

    /// <summary>
    /// Sweep and prune: entries sorted along X, each tested only against those whose X ranges
    /// overlap its own, then Y and Z ranges checked.
    /// </summary>
    public class CollisionSystemSAP : CollisionSystem
    {
        /// <summary>
        /// Makes an empty collision system.
        /// </summary>
        public CollisionSystemSAP()
        {
        }

        internal override void FindPairs(List<Entry> entries, Action<Entry, Entry> test)
        {
            entries.Sort((a, b) => a.Min.X.CompareTo(b.Min.X));
            for (int i = 0; i < entries.Count; ++i)
            {
                for (int j = i + 1; j < entries.Count && entries[j].Min.X <= entries[i].Max.X; ++j)
                {
                    Entry a = entries[i], b = entries[j];
                    if (a.Min.Y <= b.Max.Y && b.Min.Y <= a.Max.Y && a.Min.Z <= b.Max.Z && b.Min.Z <= a.Max.Z)
                    {
                        test(a, b);
                    }
                }
            }
        }
    }

    /// <summary>
    /// An accepted contact: SkinA belongs to a body; Normal moves SkinA away from SkinB;
    /// Separation is negative when they overlap.
    /// </summary>
    internal class Contact
    {
        public CollisionSkin SkinA, SkinB;
        public Vector3 Normal;
        public float Separation, Elasticity, Roughness;
    }
}

// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace JigLibX.Collision
{
    /// <summary>
    /// Called for each skin of a contact with the skin itself first. Returning false from
    /// either skin's callback cancels the contact's physical response.
    /// </summary>
    public delegate bool CollisionCallbackFn(CollisionSkin skin0, CollisionSkin skin1);

    /// <summary>
    /// The collision shape of a body (primitives in body space) or, without an owner, a static
    /// shape (primitives in world space).
    /// </summary>
    public class CollisionSkin
    {
        private readonly Body m_owner;
        private readonly List<Primitive> m_primitives = new List<Primitive>();
        private readonly List<MaterialProperties> m_materials = new List<MaterialProperties>();

        /// <summary>
        /// Collision system holding this skin, or null.
        /// </summary>
        internal CollisionSystem m_collisionSystem;

        /// <summary>
        /// Fired when this skin touches another; see CollisionCallbackFn.
        /// </summary>
        public event CollisionCallbackFn callbackFn;

        /// <summary>
        /// Makes a skin for a body, or a static skin when owner is null.
        /// </summary>
        public CollisionSkin(Body owner)
        {
            this.m_owner = owner;
        }

        /// <summary>
        /// Body this skin belongs to (null for static skins).
        /// </summary>
        internal Body Owner
        {
            get { return this.m_owner; }
        }

        /// <summary>
        /// User data, carried back to the callbacks and the pair predicate.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// Centre of the skin's primitives (each weighted by one), in skin space.
        /// </summary>
        public Vector3 CentreOfMass
        {
            get
            {
                Vector3 sum = Vector3.Zero;
                foreach (Primitive primitive in this.m_primitives)
                {
                    sum += primitive.Centre;
                }
                return this.m_primitives.Count > 0 ? sum / this.m_primitives.Count : Vector3.Zero;
            }
        }

        /// <summary>
        /// Adds a copy of the primitive; GetPrimitiveLocal returns that copy, which the skin uses.
        /// </summary>
        /// <returns>Index of the primitive</returns>
        public int AddPrimitive(Primitive prim, MaterialProperties matProps)
        {
            this.m_primitives.Add(prim.Clone());
            this.m_materials.Add(matProps ?? new MaterialProperties());
            return this.m_primitives.Count - 1;
        }

        /// <summary>
        /// The stored primitive at index, in skin space; changing it changes the skin.
        /// </summary>
        public Primitive GetPrimitiveLocal(int index)
        {
            return this.m_primitives[index];
        }

        /// <summary>
        /// Empties the skin; an empty skin collides with nothing.
        /// </summary>
        public void RemoveAllPrimitives()
        {
            this.m_primitives.Clear();
            this.m_materials.Clear();
        }

        /// <summary>
        /// Outline of every primitive as a line list, in skin space.
        /// </summary>
        public VertexPositionColor[] GetLocalSkinWireframe()
        {
            List<VertexPositionColor> lines = new List<VertexPositionColor>();
            foreach (Primitive primitive in this.m_primitives)
            {
                primitive.Wireframe(lines);
            }
            return lines.ToArray();
        }

        /// <summary>
        /// Moves every primitive in the skin by the transform.
        /// </summary>
        public void ApplyLocalTransform(Transform t)
        {
            foreach (Primitive primitive in this.m_primitives)
            {
                primitive.ApplyTransform(t.Position, t.Orientation);
            }
        }

        internal int PrimitiveCount
        {
            get { return this.m_primitives.Count; }
        }

        internal MaterialProperties GetMaterial(int index)
        {
            return this.m_materials[index];
        }

        /// <summary>
        /// Primitive in world space: a moved copy for body skins, the stored one for static skins.
        /// </summary>
        internal Primitive GetPrimitiveWorld(int index)
        {
            if (this.m_owner == null)
            {
                return this.m_primitives[index];
            }
            Primitive world = this.m_primitives[index].Clone();
            world.ApplyTransform(this.m_owner.Position, this.m_owner.Orientation);
            return world;
        }

        /// <summary>
        /// Runs this skin's callback for a contact with other; true when it accepts the contact.
        /// </summary>
        internal bool Accept(CollisionSkin other)
        {
            CollisionCallbackFn callback = this.callbackFn;
            return callback == null || callback(this, other);
        }
    }
}

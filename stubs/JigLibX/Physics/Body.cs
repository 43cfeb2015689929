// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    /// <summary>
    /// A rigid body: position, orientation and velocity moved by the physics system it is
    /// enabled in. Only linear motion is simulated; the orientation changes only when set.
    /// </summary>
    public class Body
    {
        private Matrix m_orientation = Matrix.Identity;
        private Vector3 m_invInertia = Vector3.One;
        private float m_mass = 1.0f;

        /// <summary>
        /// Physics system the body is enabled in, or null.
        /// </summary>
        internal PhysicsSystem m_physicsSystem;

        /// <summary>
        /// Makes a disabled body of mass 1 at the origin.
        /// </summary>
        public Body()
        {
            this.ApplyGravity = true;
        }

        /// <summary>
        /// World position of the body origin; setting it moves the body at once.
        /// </summary>
        public Vector3 Position { get; set; }

        /// <summary>
        /// World orientation (rotation matrix).
        /// </summary>
        public Matrix Orientation
        {
            get { return this.m_orientation; }
            set { this.m_orientation = value; }
        }

        /// <summary>
        /// Linear velocity in units per second.
        /// </summary>
        public Vector3 Velocity { get; set; }

        /// <summary>
        /// Whether the system's gravity accelerates the body (true by default).
        /// </summary>
        public bool ApplyGravity { get; set; }

        /// <summary>
        /// Whether the body is static: gravity, contacts and its velocity do not move it.
        /// </summary>
        public bool Immovable { get; set; }

        /// <summary>
        /// Mass; contacts share their push between bodies by inverse mass.
        /// </summary>
        public float Mass
        {
            get { return this.m_mass; }
            set { this.m_mass = value; }
        }

        /// <summary>
        /// Inverse mass (0 for an immovable body or a non-positive mass: the body is not pushed by
        /// contacts).
        /// </summary>
        internal float InverseMass
        {
            get { return !this.Immovable && this.m_mass > 0.0f ? 1.0f / this.m_mass : 0.0f; }
        }

        /// <summary>
        /// Collision shape, registered with the collision system while the body is enabled.
        /// </summary>
        public CollisionSkin CollisionSkin { get; set; }

        /// <summary>
        /// Sets the inverse inertia about the body axes. All zero means the body may never
        /// rotate, which this stand-in (no angular motion) always honours.
        /// </summary>
        public void SetBodyInvInertia(float xx, float yy, float zz)
        {
            this.m_invInertia = new Vector3(xx, yy, zz);
        }

        /// <summary>
        /// Adds the body to the current physics system and its skin to that system's collision
        /// system.
        /// </summary>
        public void EnableBody()
        {
            if (this.m_physicsSystem != null)
            {
                return;
            }
            this.m_physicsSystem = PhysicsSystem.CurrentPhysicsSystem;
            this.m_physicsSystem.AddBody(this);
            if (this.CollisionSkin != null && this.m_physicsSystem.CollisionSystem != null)
            {
                this.m_physicsSystem.CollisionSystem.AddCollisionSkin(this.CollisionSkin);
            }
        }

        /// <summary>
        /// Takes the body and its skin out of their systems; the body then stays where it is.
        /// </summary>
        public void DisableBody()
        {
            if (this.m_physicsSystem != null)
            {
                this.m_physicsSystem.RemoveBody(this);
                this.m_physicsSystem = null;
            }
            if (this.CollisionSkin != null && this.CollisionSkin.m_collisionSystem != null)
            {
                this.CollisionSkin.m_collisionSystem.RemoveCollisionSkin(this.CollisionSkin);
            }
        }

        /// <summary>
        /// Moves body-space line vertices into world space, in place.
        /// </summary>
        public void TransformWireframe(VertexPositionColor[] wireframe)
        {
            for (int i = 0; i < wireframe.Length; ++i)
            {
                wireframe[i].Position = this.Position + Vector3.Transform(wireframe[i].Position, this.m_orientation);
            }
        }
    }
}

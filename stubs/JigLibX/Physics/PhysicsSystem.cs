// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using JigLibX.Collision;

namespace JigLibX.Physics
{
    /// <summary>
    /// Steps the enabled bodies: gravity, contacts from the collision system (velocity
    /// impulses with friction and bounce, then pushing overlaps apart), and integration.
    /// A newly made system becomes the current one.
    /// </summary>
    public class PhysicsSystem
    {
        // Longest single step; longer intervals are split.
        private const float MaxStep = 1.0f / 30.0f;

        private readonly List<Body> m_bodies = new List<Body>();
        private readonly List<Contact> m_contacts = new List<Contact>();

        /// <summary>
        /// Makes a system with gravity (0, -9.81, 0) and makes it current.
        /// </summary>
        public PhysicsSystem()
        {
            this.Gravity = new Vector3(0.0f, -9.81f, 0.0f);
            this.NumContactIterations = 1;
            CurrentPhysicsSystem = this;
        }

        /// <summary>
        /// System that Body.EnableBody uses.
        /// </summary>
        public static PhysicsSystem CurrentPhysicsSystem { get; set; }

        /// <summary>
        /// Finds the contacts each step.
        /// </summary>
        public CollisionSystem CollisionSystem { get; set; }

        /// <summary>
        /// Acceleration given to bodies that apply gravity.
        /// </summary>
        public Vector3 Gravity { get; set; }

        /// <summary>
        /// Length of Gravity.
        /// </summary>
        public float GravityMagnitude
        {
            get { return this.Gravity.Length(); }
        }

        /// <summary>
        /// Pair filter: pairs it rejects are never tested.
        /// </summary>
        public CollisionSkinPredicate2 IgnoreCollisionsPredicate { get; set; }

        /// <summary>
        /// Accepted; contacts are detected once per step.
        /// </summary>
        public int NumCollisionIterations { get; set; }

        /// <summary>
        /// Passes of velocity impulses over the contacts per step.
        /// </summary>
        public int NumContactIterations { get; set; }

        /// <summary>
        /// Accepted; overlaps are pushed apart within the step that finds them.
        /// </summary>
        public int NumPenetrationRelaxtionTimesteps { get; set; }

        internal void AddBody(Body body)
        {
            this.m_bodies.Add(body);
        }

        internal void RemoveBody(Body body)
        {
            this.m_bodies.Remove(body);
        }

        /// <summary>
        /// Advances the simulation by dt seconds.
        /// </summary>
        public void Integrate(float dt)
        {
            int steps = (int)MathF.Ceiling(dt / MaxStep);
            for (int i = 0; i < steps; ++i)
            {
                this.Step(dt / steps);
            }
        }

        private void Step(float dt)
        {
            // Callbacks may enable or disable bodies: work on a snapshot.
            Body[] bodies = this.m_bodies.ToArray();
            foreach (Body body in bodies)
            {
                if (body.ApplyGravity && !body.Immovable)
                {
                    body.Velocity += this.Gravity * dt;
                }
            }
            this.m_contacts.Clear();
            if (this.CollisionSystem != null)
            {
                this.CollisionSystem.DetectContacts(dt, this.IgnoreCollisionsPredicate, this.m_contacts);
            }
            for (int pass = 0; pass < System.Math.Max(1, this.NumContactIterations); ++pass)
            {
                foreach (Contact contact in this.m_contacts)
                {
                    this.ApplyImpulse(contact, dt);
                }
            }
            foreach (Contact contact in this.m_contacts)
            {
                this.Separate(contact);
            }
            foreach (Body body in bodies)
            {
                if (!body.Immovable)
                {
                    body.Position += body.Velocity * dt;
                }
            }
        }

        /// <summary>
        /// Stops the approach along the normal (allowing the remaining gap to close this step,
        /// bouncing when already touching) and applies Coulomb friction.
        /// </summary>
        private void ApplyImpulse(Contact contact, float dt)
        {
            Body a = contact.SkinA.Owner, b = contact.SkinB.Owner;
            float wa = a.InverseMass, wb = b != null ? b.InverseMass : 0.0f;
            if (wa + wb <= 0.0f)
            {
                return;
            }
            Vector3 relative = a.Velocity - (b != null ? b.Velocity : Vector3.Zero);
            float normalSpeed = Vector3.Dot(relative, contact.Normal);
            float target = contact.Separation > 0.0f ? -contact.Separation / dt : -contact.Elasticity * MathF.Min(normalSpeed, 0.0f);
            if (normalSpeed >= target)
            {
                return;
            }
            float normalImpulse = (target - normalSpeed) / (wa + wb);
            Vector3 impulse = contact.Normal * normalImpulse;
            Vector3 tangent = relative - contact.Normal * normalSpeed;
            float tangentSpeed = tangent.Length();
            if (tangentSpeed > 1e-6f)
            {
                impulse -= tangent / tangentSpeed * MathF.Min(tangentSpeed / (wa + wb), contact.Roughness * normalImpulse);
            }
            a.Velocity += impulse * wa;
            if (b != null)
            {
                b.Velocity -= impulse * wb;
            }
        }

        /// <summary>
        /// Pushes overlapping skins apart, shared by inverse mass.
        /// </summary>
        private void Separate(Contact contact)
        {
            Body a = contact.SkinA.Owner, b = contact.SkinB.Owner;
            float wa = a.InverseMass, wb = b != null ? b.InverseMass : 0.0f;
            if (contact.Separation >= 0.0f || wa + wb <= 0.0f)
            {
                return;
            }
            Vector3 push = contact.Normal * (-contact.Separation / (wa + wb));
            a.Position += push * wa;
            if (b != null)
            {
                b.Position -= push * wb;
            }
        }
    }
}

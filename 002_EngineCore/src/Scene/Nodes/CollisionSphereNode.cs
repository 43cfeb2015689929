/*
 * Wraps a single JigLibX sphere centred on the node, with a serialized radius that defaults to 1.
 * Initialize lets the base create the skin, builds the sphere from Position and Radius, adds it to
 * the skin and registers the skin with the physics collision system. Update copies only the
 * position each frame; orientation and scale do not affect the sphere.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using EngineCore.Common;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Wraps JigLibX.Geometry.Sphere primitive
    /// </summary>
    public class CollisionSphereNode : ICollisionNode
    {
        /// <summary>
        /// Sphere radius
        /// </summary>
        [XmlElement("Radius"), Category("Collision")]
        public float Radius
        {
            get { return m_radius; }
            set 
            { 
                m_radius = value;
                // Before Initialize the sphere is null, so the value is only stored here and read
                // when the sphere is built.
                if (m_collisionSphere != null)
                {
                    m_collisionSphere.Radius = value;
                }
            }
        }
        
        public override Primitive GetPrimitive() { return m_collisionSphere; }

        public override string GetNodeType()
        {
            return "CollisionSphereNode";
        }
        
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            if (criteria == NodeCriteria.Transparent) return true;
            return false;
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            base.Initialize(game, sceneGraph);
            // Built from the Radius property, which holds the deserialized or edited value.
            m_collisionSphere = new Sphere(Position, Radius);
            m_collisionSkin.AddPrimitive(m_collisionSphere, EngineHelper.DefaultMaterialProperties);
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(m_collisionSkin);
            // From here on, Radius changes and Update act on the sphere the skin holds at index 0.
            m_collisionSphere = (Sphere)m_collisionSkin.GetPrimitiveLocal(0);
        }

        public override void Deinitialize(Game game)
        {
            base.Deinitialize(game);
            m_collisionSphere = null;
        }

        public override void Update(float delta, bool editorMode)
        {
            // Throws if called before Initialize or after Deinitialize, since the sphere reference
            // is null then.
            m_collisionSphere.Position = Position;
            base.Update(delta, editorMode);
        }

        private Sphere m_collisionSphere;
        /// <summary>
        /// Default radius, used when the scene file gives no Radius element.
        /// </summary>
        private float m_radius = 1f;
    }
}

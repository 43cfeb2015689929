using System;
using System.Xml.Serialization;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;

using EngineCore.Scene.Nodes;
using EngineCore.Skinning;
using EngineCore.Common;
using EngineCore.Rendering.Debug;
using EngineCore.Common.Serialization;
using EngineCore.Common.Cameras;

namespace EngineCore.Scene.Controllers
{
    /// <summary>
    /// Controller that implements a rigid body (physics).
    /// </summary>
    public class RigidBodyController : IController
    {
        // Whether the body can rotate or not
        private bool m_canRotate = true;
        // Offset position in object coordinates.
        private Vector3 m_offsetPosition = Vector3.Zero;
        // Mass of the body
        private float m_mass = 1.0f;
        // Physics rigid body
        private Body m_body = null;
        // Collision shape.
        private Primitive m_shape = null;
        // Wireframe shape used to debug Render.
        private VertexPositionColor[] m_debugWireFrame = null;
        /// <summary>
        /// Collision callback.
        /// NOTE: This property is not saved.
        /// </summary>
        [XmlIgnore]
        public CollisionCallbackFn CollisionCallback = null;

        #region Properties

        /// <summary>
        /// Set of commands to create an object (i.e. plane, sphere, box, etc.)
        /// </summary>
        [XmlIgnore]
        public Primitive CollisionShape
        {
            get
            {
                return this.m_shape;
            }
            set
            {
                this.m_shape = value;
            }
        }
        [XmlElement("Shape")]
        public AbstractXmlSerializer<Primitive> XmlShape { get { return this.m_shape; } set { this.m_shape = value; } }

        /// <summary>
        /// Object's mass
        /// </summary>
        [XmlElement("Mass")]
        public Single Mass
        {
            get
            {
                return this.m_mass;
            }
            set
            {
                this.m_mass = value;
            }
        }

        /// <summary>
        /// Offset position in object coordinates.
        /// </summary>
        [XmlElement("OffsetPosition")]
        public Vector3 OffsetPosition
        {
            get
            {
                return this.m_offsetPosition;
            }
            set
            {
                this.m_offsetPosition = value;
            }
        }

        /// <summary>
        /// Allow to rotate around the body's center of mass.
        /// </summary>
        [XmlElement("CanRotate")]
        public bool CanRotate
        {
            get
            {
                return this.m_canRotate;
            }
            set
            {
                this.m_canRotate = value;
            }
        }

        /// <summary>
        /// Makes the controller behave as a static body. Then the CanRotate and
        /// OffsetPosition properties are taken into account. 
        /// </summary>
        [XmlElement("Immovable")]
        public bool Immovable
        {
            get;
            set;
        }

        /// <summary>
        /// Rigid body to be used in the controller.
        /// NOTE: This property is not saved.
        /// </summary>
        [XmlIgnore]
        public Body RigidBody
        {
            get
            {
                return this.m_body;
            }
            set
            {
                this.m_body = value;
            }
        }

        #endregion

        /// <summary>
        /// Updates the orinetation and position of the node being controlled
        /// </summary>
        /// <param name="orientation">Node's orientation</param>
        /// <param name="position">Node's position</param>
        /// <param name="delta">Time interval in seconds</param>
        public override void Update(ref Matrix orientation, ref Vector3 position, float delta)
        {
            // Update graphics orientation.
            if(true == this.m_canRotate)
            {
                // With CanRotate false, the graphics orientation is left as the node set it, and
                // the body's inverse inertia is zero.
                orientation = this.m_body.Orientation;
            }

            // Update graphics position. 
            if(this.Immovable)
            {
                // An immovable body follows the node instead. The offset is rotated into world
                // space and subtracted so the body centre stays at the node position minus the
                // offset.
                this.m_body.Position = position - Vector3.Transform(this.m_offsetPosition, orientation);
            }
            else
            {
                // This is the inverse of the Immovable branch: body position plus the rotated
                // offset gives the node position. For example, an offset of (0, 1, 0) with
                // identity orientation places the node one unit above the body.
                position = this.m_body.Position + Vector3.Transform(this.m_offsetPosition, orientation);
            }            
        }

        /// <summary>
        /// Initializes the controller, should be called before Update is called.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Initialize(Game game, INode node)
        {
            // Create the rigid body.
            this.m_body = new Body();

            // Create collision skin.
            CollisionSkin skin = new CollisionSkin(this.m_body);
            // The callback is attached before shapes are added; Deinitialize detaches this same
            // delegate.
            skin.callbackFn += this.CollisionCallback;
            skin.AddPrimitive(this.m_shape, EngineHelper.DefaultMaterialProperties);
            // Tag holds the owning node so collision handlers can find it from the skin.
            skin.Tag = node;
            this.m_body.CollisionSkin = skin;

            // Set body properties - mass and inertia
            Vector3 com = EngineHelper.SetMass(this.m_mass, ref this.m_body);
            // SetMass returns the centre of mass. Shifting the skin by -com puts that centre at
            // the body origin, so rotation pivots about it.
            skin.ApplyLocalTransform(new Transform(-com, Matrix.Identity));

            // Disable rotations.
            if(false == this.m_canRotate)
            {
                // Set other Inertia elements to 0
                this.m_body.SetBodyInvInertia(0.0f, 0.0f, 0.0f);
            }
            // A static body is left alone by gravity and contacts.
            this.m_body.Immovable = this.Immovable;
            // The body is enabled before its pose is set; the pose is written right after, so the
            // first step uses node values.
            this.m_body.EnableBody();

            // Initial body orientation.
            if(true == this.m_canRotate)
            {
                // Position is computed after orientation so the offset is rotated by the final
                // node orientation.
                this.m_body.Orientation = node.Orientation;
            }

            // Initial body position.
            this.m_body.Position = node.Position - Vector3.Transform(this.m_offsetPosition, node.Orientation);           
        }

        /// <summary>
        /// Renders debug information using a geometric helper.
        /// </summary>
        /// <param name="camera">Current world's camera</param>
        public override void DebugDraw(IGameCamera camera)
        {
            // Before Initialize or after Deinitialize there is no body, so nothing is drawn.
            if(null == this.m_body)
            {
                return;
            }

            if(null == this.m_body.CollisionSkin)
            {
                return;
            }

            // Render geometry.
            this.m_debugWireFrame = this.m_body.CollisionSkin.GetLocalSkinWireframe();
            // The wireframe is in skin-local space and needs the body transform before drawing.
            // The array is rebuilt each call.
            this.m_body.TransformWireframe(this.m_debugWireFrame);
            PhysicsRender.DrawShape(this.m_debugWireFrame);
        }

        /// <summary>
        /// Deinitializes the controller, should be called when the controller
        /// is going to be released.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Deinitialize(Game game, INode node)
        {
            // The shape is dropped here, so calling Initialize again needs a new CollisionShape.
            this.m_shape = null;

            if(null != this.m_body)
            {
                // The callback is detached before the primitives are removed, matching the order
                // used in Initialize.
                this.m_body.CollisionSkin.callbackFn -= this.CollisionCallback;
                this.m_body.CollisionSkin.RemoveAllPrimitives();
                this.m_body.DisableBody();
            }

            this.m_body = null;
        }

        /// <summary>
        /// Callback that should be called when a node's orientation has changed,
        /// cannot be used directly.
        /// </summary>
        /// <param name="node">Node owning this controller</param>
        public override void OnOrientationChanged(INode node)
        {
            if(null == node)
            {
                return;
            }

            if(null == this.m_body)
            {
                return;
            }

            // Update rotation depending on CanRotate value.
            if(true == this.m_canRotate)
            {
                // Only the orientation is synced; the position callback handles the offset.
                this.m_body.Orientation = node.Orientation;
            }
        }

        /// <summary>
        /// Callback that should be called when a node's position has changed,
        /// cannot be used directly.
        /// </summary>
        /// <param name="node">Node owning this controller</param>
        public override void OnPositionChanged(INode node)
        {
            if(null == node)
            {
                return;
            }

            if(null == this.m_body)
            {
                return;
            }           
            
            // This is the same offset rule as Initialize: the body sits at the node position minus
            // the offset rotated by the node orientation.
            this.m_body.Position = node.Position - Vector3.Transform(this.m_offsetPosition, node.Orientation);
        }     
    }
}

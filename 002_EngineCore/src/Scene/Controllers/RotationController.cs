using System.Xml.Serialization;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using EngineCore.Scene.Nodes;
using EngineCore.Skinning;
using EngineCore.Common;
using EngineCore.Rendering.Debug;
using EngineCore.Common.Cameras;

namespace EngineCore.Scene.Controllers
{
    /// <summary>
    /// Controller that implements a rotation in an object around a vector. Rotation angle depends on timestep.
    /// </summary>
    public class RotationController : IController
    {
        // Axis to be used to rotate the object.
        private Vector3 m_rotationAxis = Vector3.Zero;
        // Rotation speed in radians per second
        private float m_angularSpeed = 0.0f;

        #region Properties
        
        /// <summary>
        /// Unit vector to be used as axis to rotate the controlled object.
        /// </summary>
        [XmlElement("RotationAxis")]
        public Vector3 RotationAxis
        {
            get
            {
                return this.m_rotationAxis;
            }
            set
            {
                this.m_rotationAxis = value;
            }
        }

        /// <summary>
        /// Rotation speed (in radians per second) around the axis.
        /// </summary>
        [XmlElement("AngularSpeed")]
        public float AngularSpeed
        {
            get
            {
                return this.m_angularSpeed;
            }
            set
            {
                this.m_angularSpeed = value;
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
            // The angle grows with frame time, so the spin rate does not depend on frame rate. For
            // example, 3.14 rad/s over 0.5 s gives 1.57 rad.
            float angle = this.m_angularSpeed * delta;
            // Post-multiplying applies the rotation about the world-space axis after the current
            // orientation. A zero axis, the default, makes CreateFromAxisAngle unusable, so
            // RotationAxis must be set to a unit vector.
            orientation = orientation * Matrix.CreateFromAxisAngle(this.m_rotationAxis, angle);
        }

        /// <summary>
        /// Initializes the controller, should be called before Update is called.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Initialize(Game game, INode node)
        {
        }

        /// <summary>
        /// Renders debug information using a geometric helper.
        /// </summary>
        /// <param name="camera">Current world's camera</param>
        public override void DebugDraw(IGameCamera camera)
        {
        }

        /// <summary>
        /// Deinitializes the controller, should be called when the controller
        /// is going to be released.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Deinitialize(Game game, INode node)
        {
        }

        /// <summary>
        /// Callback that should be called when a node's orientation has changed,
        /// cannot be used directly.
        /// </summary>
        /// <param name="node">Node owning this controller</param>
        public override void OnOrientationChanged(INode node)
        {
        }

        /// <summary>
        /// Callback that should be called when a node's position has changed,
        /// cannot be used directly.
        /// </summary>
        /// <param name="node">Node owning this controller</param>
        public override void OnPositionChanged(INode node)
        {
        }
    }
}

using System.Xml.Serialization;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using EngineCore.Scene.Nodes;
using EngineCore.Skinning;
using EngineCore.Common;
using EngineCore.Rendering.Debug;
using EngineCore.Common.Serialization;
using EngineCore.Common.Cameras;

namespace EngineCore.Scene.Controllers
{
    /// <summary>
    /// Controller that assigns the node being controlled orientation and position to a socket in a skinned model.
    /// </summary>
    public class LinkToSocketController : IController
    {
        // Rotation member.
        private Quaternion m_rotation = Quaternion.Identity;
        // Scale vector.
        private Vector3 m_scale = Vector3.One;
        // Translation vector.
        private Vector3 m_translation = Vector3.Zero;
        // Cache of this object's rotation matrix based on the Euler angles stored in 
        //  LocalRotation.
        private Matrix m_localRotationMatrix = Matrix.Identity;
        // Property storage
        private Vector3 m_localRotation = Vector3.Zero;

        #region Properties

        /// <summary>
        /// Name of the socket to be controlled.
        /// </summary>
        public string SocketName
        {
            get;
            set;
        }
        
        /// <summary>
        /// Model node which the socket belongs to.
        /// </summary>
        public ModelNode Node
        {
            get;
            set;
        }

        /// <summary>
        /// Roll, pitch and yaw angle, in degrees, to rotate the socket before applying the current orientation.
        /// </summary>
        public Vector3 LocalRotation
        {
            get
            {
                return m_localRotation;
            }
            set
            {
                // The cached matrix is rebuilt on every set, so Update never converts degrees at
                // run time.
                m_localRotation = value;
                UpdateLocalRotation();
            }
        }

        // Convenient method to compute rotation matrix.
        private void UpdateLocalRotation()
        {
            // X is used as pitch, Y as yaw and Z as roll, then converted from degrees to radians.
            // For example, (90, 0, 0) gives a pitch of about 1.5708 rad.
            float pitch = MathHelper.ToRadians(this.LocalRotation.X);
            float yaw = MathHelper.ToRadians(this.LocalRotation.Y);
            float roll = MathHelper.ToRadians(this.LocalRotation.Z);

            // XNA's argument order is yaw, pitch, roll, which differs from the X, Y, Z storage
            // order above.
            this.m_localRotationMatrix = Matrix.CreateFromYawPitchRoll(yaw, pitch, roll);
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
            // The socket transform already includes the model node's GlobalMatrix. Decomposing it
            // separates the scale so that only rotation and translation reach the node. The scale
            // is stored but never used.
            this.Node.Model.GetSocketWorldTransform(this.Node.GlobalMatrix, this.SocketName).
                Decompose(out this.m_scale, out this.m_rotation, out this.m_translation);


            position = this.m_translation;
            // The local rotation is applied first, in the socket's frame, and then the socket
            // rotation; XNA row vectors mean the left matrix is applied first.
            orientation = m_localRotationMatrix * Matrix.CreateFromQuaternion(this.m_rotation);
        }

        /// <summary>
        /// Initializes the controller, should be called before Update is called.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Initialize(Game game, INode node)
        {
            // A missing socket name yields the zero matrix, whose decomposition places the node at
            // the origin.
            this.Node.Model.GetSocketWorldTransform(this.Node.GlobalMatrix, this.SocketName).
                Decompose(out this.m_scale, out this.m_rotation, out this.m_translation);


            node.Position = this.m_translation;
            // This uses the same composition as Update, so the first frame matches later frames.
            node.Orientation = m_localRotationMatrix * Matrix.CreateFromQuaternion(m_rotation);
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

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
    /// Controller that assigns the node being controlled orientation and position to a bone in a skinned model.
    /// </summary>
    public class LinkToBoneController : IController
    {
        // Animation player instance that owns the bone.
        private AnimationPlayer m_player = null;
        // Bone name.
        private string m_boneName = null;
        // Save orientation flag.
        private bool m_saveOrientation = true;

        #region Properties

        /// <summary>
        /// Setting this property to true makes this controller also update the orinetation of the node, not
        /// just the position.
        /// </summary>
        [XmlIgnore]
        public bool SaveOrientation
        {
            get
            {
                return m_saveOrientation;
            }
            set
            {
                m_saveOrientation = value;
            }
        }

        /// <summary>
        /// Animation player instance that owns the bone assigned to this controller.
        /// This property cannot be serialized, so when an element is deserialized
        /// is the responsability of the deserializer to set it.
        /// </summary>
        [XmlIgnore]
        public AnimationPlayer Player
        {
            get
            {
                return m_player;
            }
            set
            {
                m_player = value;
            }
        }

        /// <summary>
        /// Name of the bone.
        /// </summary>
        [XmlIgnore]
        public string BoneName
        {
            get
            {
                return m_boneName;
            }
            set
            {
                m_boneName = value;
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
            // Starts from the zero matrix; if GetWorldTransform leaves it untouched, the node is
            // placed at the origin.
            Matrix matrix = EngineHelper.ZeroMatrix;
            this.m_player.GetWorldTransform(this.m_boneName, ref matrix);

            // Position is always taken from the bone, whatever SaveOrientation says.
            position = matrix.Translation;

            // When SaveOrientation is false, the node keeps its own orientation and only follows
            // the bone's position.
            if (true == this.m_saveOrientation)
            {
                // Clearing the translation leaves only the bone's rotation (and any scale) in the
                // matrix, so orientation holds no position term.
                matrix.Translation = Vector3.Zero;
                orientation = matrix;
            }
        }

        /// <summary>
        /// Initializes the controller, should be called before Update is called.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Initialize(Game game, INode node)
        {
            // Same steps as Update, but written to the node. Player and BoneName must be set
            // beforehand, because they are not deserialized.
            Matrix matrix = EngineHelper.ZeroMatrix;
            this.m_player.GetWorldTransform(this.m_boneName, ref matrix);
            // Position is always copied here; orientation is copied only when SaveOrientation is
            // set.
            node.Position = matrix.Translation;

            if (true == this.m_saveOrientation)
            {
                matrix.Translation = Vector3.Zero;
                node.Orientation = matrix;
            }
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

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
    /// Controller that assigns the node being controlled position and orientation to another node.
    /// </summary>
    public class LinkToNodeController : IController
    {
        #region Properties

        /// <summary>
        /// Node to be linked using this controller.
        /// </summary>
        [XmlIgnore]
        public INode NodeToLink
        {
            get;
            set;
        }

        /// <summary>
        /// Flag that indicates whether the controller should save orientation or not.
        /// </summary>
        [XmlIgnore]
        public bool SaveOrientation
        {
            get;
            set;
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
            // NodeToLink is never null-checked, so it must be set before Update or Initialize
            // runs.
            if (true == this.SaveOrientation)
            {
                // Orientation is copied only when SaveOrientation is true; otherwise the node
                // keeps its own.
                orientation = this.NodeToLink.Orientation;
            }
            // Position is always copied, so the node sits exactly on the linked node with no
            // offset.
            position = this.NodeToLink.Position;
        }

        /// <summary>
        /// Initializes the controller, should be called before Update is called.
        /// </summary>
        /// <param name="game">Game object to be used</param>
        /// <param name="node">Node to be controlled</param>
        public override void Initialize(Game game, INode node)
        {
            // Mirrors Update so the node starts in the linked pose before the first frame.
            if (true == this.SaveOrientation)
            {
                node.Orientation = this.NodeToLink.Orientation;
            }
            node.Position = this.NodeToLink.Position;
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

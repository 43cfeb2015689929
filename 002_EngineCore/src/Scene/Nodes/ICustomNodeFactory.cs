using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;

namespace EngineCore.Scene.Nodes {
    /// <summary>
    /// Lets a game create its own node types from content items or by copying an existing node.
    /// </summary>
    public interface ICustomNodeFactory {
        INode CreateNodeFromContentItem(ContentItem item, Game game, SceneGraph sceneGraph);
        INode CreateCopy(INode node, Game game, SceneGraph sceneGraph);
    }
}

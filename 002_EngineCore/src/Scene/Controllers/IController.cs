/*
 * Abstract base for node controllers: Initialize and Deinitialize receive the game and node,
 * Update edits orientation and position in place through ref, and the two callbacks report node
 * changes.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using JigLibX.Physics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Scene.Nodes;
namespace EngineCore.Scene.Controllers
{
    public abstract class IController
    {
        public abstract void Update(ref Matrix orientation, ref Vector3 position, float delta);
        public abstract void Initialize(Game game, INode node);
        public abstract void Deinitialize(Game game, INode node);
        public abstract void DebugDraw(IGameCamera camera);
        public abstract void OnOrientationChanged(INode node);
        public abstract void OnPositionChanged(INode node);

    }
}

using Microsoft.Xna.Framework;
using EngineCore.Common.Cameras;
using EngineCore.Common.Resources;
using EngineCore.Scene.Nodes;

namespace EngineCore.Rendering.Effects
{
    /// <summary>
    /// Base for custom-shader effects placed in the scene (EffectNode) or carried by perks.
    /// ResourceManager hands out one copy per request, so each owner keeps its own state.
    /// </summary>
    public abstract class IGameEffect
    {
        /// <summary>
        /// True when the effect has finished and its owner can go.
        /// </summary>
        public virtual bool NeedToDelete
        {
            get { return false; }
        }

        public abstract IGameEffect Clone(Game game);

        public virtual void Initialize(Game game, ResourceManager resourceManager)
        {
        }

        public virtual void Deinitialize()
        {
        }

        public virtual void Update(float delta)
        {
        }

        /// <summary>
        /// Draws the effect at world; owner is the node carrying it, or null.
        /// </summary>
        public abstract void Draw(IGameCamera camera, INode owner, Matrix world);
    }
}

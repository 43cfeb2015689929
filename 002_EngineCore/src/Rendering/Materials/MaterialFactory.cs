/*
 * Maps a MaterialType to a new material instance and initializes it with the given game and
 * material manager before returning it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Materials
{
    public static class MaterialFactory
    {
        public static IMaterial CreateMaterial(MaterialType type, Game game, MaterialManager materialManager)
        {
            
            IMaterial material = null;
            if (type == MaterialType.Basic)
                material = new BasicMaterial();
            if (type == MaterialType.Transparent)
                material = new TransparentMaterial();
            if (type == MaterialType.Composite)
                material = new CompositeMaterial();
            if (type == MaterialType.Glow)
                material = new GlowMaterial();
            if (type == MaterialType.Effect)
                material = new EffectMaterial();
            if (type == MaterialType.Animated)
                material = new AnimatedMaterial();

            // Types not listed above leave material null, and null is returned without any
            // Initialize call.
            if (material != null)
                material.Initialize(game, materialManager);

            return material;
        }
    }
}

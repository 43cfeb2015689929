/*
 * Enumerates the kinds of material, ending with an Unknown value.
 */
namespace EngineCore.Rendering.Materials {
    public enum MaterialType {
        Basic,
        Transparent,
        Composite,
        Glow,
        Effect,
        Animated,
        Unknown
    }
}

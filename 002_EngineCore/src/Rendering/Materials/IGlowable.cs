/*
 * Lets a material switch its glow technique on or off.
 */
namespace EngineCore.Rendering.Materials {
    public interface IGlowable {
        void EnableGlowTechnique();
        void DisableGlowTechnique();
    }
}

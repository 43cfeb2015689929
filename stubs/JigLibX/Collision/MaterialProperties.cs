// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
namespace JigLibX.Collision
{
    /// <summary>
    /// Surface properties of a primitive in a skin, used by the contact response.
    /// </summary>
    public class MaterialProperties
    {
        /// <summary>
        /// Bounciness, 0 (none) to 1 (keeps all the approach speed).
        /// </summary>
        public float Elasticity { get; set; } = 0.1f;

        /// <summary>
        /// Friction coefficient: tangential impulse is at most Roughness times the normal one.
        /// </summary>
        public float Roughness { get; set; } = 0.5f;
    }
}

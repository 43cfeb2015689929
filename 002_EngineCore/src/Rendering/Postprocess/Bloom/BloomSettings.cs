namespace EngineCore.Rendering.Postprocess.Bloom
{
    /// <summary>
    /// Tunable values of the bloom post-process and a table of named presets.
    /// </summary>
    public class BloomSettings
    {
        public readonly string Name;

        /// <summary>
        /// Brightness (0 to 1) above which a pixel blooms.
        /// </summary>
        public readonly float BloomThreshold;

        /// <summary>
        /// Deviation of the gaussian blur; must be above zero.
        /// </summary>
        public readonly float BlurAmount;

        public readonly float BloomIntensity;
        public readonly float BaseIntensity;
        public readonly float BloomSaturation;
        public readonly float BaseSaturation;

        public BloomSettings(string name, float bloomThreshold, float blurAmount,
                             float bloomIntensity, float baseIntensity,
                             float bloomSaturation, float baseSaturation)
        {
            Name = name;
            BloomThreshold = bloomThreshold;
            BlurAmount = blurAmount;
            BloomIntensity = bloomIntensity;
            BaseIntensity = baseIntensity;
            BloomSaturation = bloomSaturation;
            BaseSaturation = baseSaturation;
        }

        /// <summary>
        /// Entry 0 is the one the game uses.
        /// </summary>
        public static BloomSettings[] PresetSettings =
        {
            //                Name           Thresh  Blur  Bloom  Base  BloomSat  BaseSat
            new BloomSettings("Default",     0.25f,  4,    1.25f, 1,    1,        1),
        };
    }
}

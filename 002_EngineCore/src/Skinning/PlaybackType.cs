namespace EngineCore.Skinning {
    /// <summary>
    /// Direction of playback; Manual means time is not advanced automatically.
    /// </summary>
    public enum PlaybackType {
        Forward,
        Backward,
        Manual,
        // Other names the code uses for the same playback types
        Normal = Forward, kForward = Forward, Pause = Manual
    }
}

namespace EngineCore.Skinning {
    /// <summary>
    /// Direction of playback; Manual means time is not advanced automatically.
    /// </summary>
    public enum PlaybackType {
        Forward,
        Backward,
        Manual
    }
}

namespace EngineCore.Skinning {
    /// <summary>
    /// How playback goes on past the end of a clip.
    /// </summary>
    public enum LoopType {
        None,
        Cycle,
        PingPong
    }
}

namespace EngineCore.Skinning {
    /// <summary>
    /// How playback goes on past the end of a clip.
    /// </summary>
    public enum LoopType {
        None,
        Cycle,
        PingPong,
        // Other names the code uses for the same loop types
        NoLoop = None, Stop = None, LoopCyclic = Cycle, RepeatMe = Cycle
    }
}

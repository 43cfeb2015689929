namespace EngineCore.Scene.Nodes {
    /// <summary>
    /// Properties used to group scene nodes, mirroring MaterialCriteria.
    /// </summary>
    public enum NodeCriteria {
        Transparent,
        Glow
    }
}

namespace EngineCore.Scene.Nodes {
    /// <summary>
    /// Properties used to group scene nodes, mirroring MaterialCriteria.
    /// </summary>
    public enum NodeCriteria {
        Transparent,
        Glow,
        // Plain nodes drawn outside the glow and transparency filters (particles)
        Normal,
        // Other name the code uses for Transparent
        Solid = Transparent
    }
}

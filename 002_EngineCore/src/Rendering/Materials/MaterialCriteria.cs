namespace EngineCore.Rendering.Materials {
    /// <summary>
    /// Properties used to select materials for a given render pass.
    /// </summary>
    public enum MaterialCriteria {
        Transparent,
        Glow,
        // Matched by materials meant for every pass
        None,
        // Other name the code uses for Transparent
        Alpha = Transparent
    }
}

namespace EngineCore.Rendering.Materials {
    /// <summary>
    /// Properties used to select materials for a given render pass.
    /// </summary>
    public enum MaterialCriteria {
        Transparent,
        Glow
    }
}

namespace EngineCore.Skinning {
    /// <summary>
    /// Weighted blends absolute poses, while Additive pairs with the relative output of
    /// GetInterpolatedAdditiveTransform.
    /// </summary>
    public enum BlendType {
        Weighted,
        Additive,
        // Overrides the bones the clip animates, by its blend weight (partial-skeleton clips)
        Absolute,
        // Other names the code uses for Absolute
        Replace = Absolute, DirectTransition = Absolute
    }
}

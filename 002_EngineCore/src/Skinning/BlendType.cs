namespace EngineCore.Skinning {
    /// <summary>
    /// Weighted blends absolute poses, while Additive pairs with the relative output of
    /// GetInterpolatedAdditiveTransform.
    /// </summary>
    public enum BlendType {
        Weighted,
        Additive
    }
}

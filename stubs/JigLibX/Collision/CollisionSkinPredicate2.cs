// Part of the stand-in for the JigLibX physics library, written from this repo's calls only.
namespace JigLibX.Collision
{
    /// <summary>
    /// Filter over pairs of skins: the collision system tests a pair only when
    /// ConsiderSkinPair returns true.
    /// </summary>
    public abstract class CollisionSkinPredicate2
    {
        /// <summary>
        /// True when the two skins may collide.
        /// </summary>
        public abstract bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1);
    }
}

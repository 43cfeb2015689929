/*
 * Names the three axes, X, Y and Z, as enum values.
 */
namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    //---------------------------------------------------
    public enum AimAxis
    {
        X,
        Y,
        Z,
    }
}

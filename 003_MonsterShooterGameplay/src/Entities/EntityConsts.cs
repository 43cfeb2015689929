/*
 * Declares three enums with three members each, for change state, health tier and search-radius
 * tier, numbered from zero in declaration order.
 */
namespace MonsterShooter.Gameplay.Entities
{
    //---------------------------------------------------
    public enum ChangeState
    {
        None,
        InChange,
        ReturnBack,
    }

    public enum HealthType
    {
        Health1,
        Health2,
        Health3,
    }
    public enum RadiusType
    {
        SearchRadius1,
        SearchRadius2,
        SearchRadius3        
    }
}

/*
 * Game event IDs that nodes receive as int in OnEvent; TakeDamage is 128.
 */
namespace MonsterShooter.Gameplay.Scene.Events
{
    //---------------------------------------------------
    public enum MonsterShooterGameEvents
    {
        TakeDamage = 128,
    }
}

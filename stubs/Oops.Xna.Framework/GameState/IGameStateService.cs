// Stand-in for the game-state service of the Oops.Xna.Framework library, written from this repo's
// calls only.
namespace Oops.Xna.Framework.GameState
{
    /// <summary>
    /// What a screen sees of the screen manager.
    /// </summary>
    public interface IGameStateService
    {
        /// <summary>
        /// The screen that is asked for transitions.
        /// </summary>
        GameScreen CurrentScreen { get; }

        /// <summary>
        /// Every registered screen, in registration order.
        /// </summary>
        GameScreenCollection Screens { get; }
    }
}

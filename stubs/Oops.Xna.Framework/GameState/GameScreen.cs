// Stand-in for Oops.Xna.Framework.GameState.GameScreen (Oops.Xna.Framework library), written from
// this repo's calls only.
using Microsoft.Xna.Framework;
using Oops.Xna.Framework.Input;

namespace Oops.Xna.Framework.GameState
{
    /// <summary>
    /// A named screen run by the <see cref="GameStateComponent"/>. It starts disabled and hidden;
    /// the screen itself switches Enabled and Visible on when it is entered.
    /// </summary>
    public class GameScreen : DrawableGameComponent
    {
        private readonly string m_name;
        private readonly IInputService m_inputService;
        private readonly IGameStateService m_gameStateService;

        /// <summary>
        /// Creates a screen. The input and game-state services are taken from the game's services,
        /// where InputComponent and GameStateComponent register themselves when built.
        /// </summary>
        public GameScreen(Game game, string name)
            : base(game)
        {
            m_name = name;
            m_inputService = (IInputService)game.Services.GetService(typeof(IInputService));
            m_gameStateService = (IGameStateService)game.Services.GetService(typeof(IGameStateService));
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// The name the screen is looked up by in <see cref="GameScreenCollection"/>.
        /// </summary>
        public string Name
        {
            get { return m_name; }
        }

        /// <summary>
        /// Keyboard and mouse state of the current frame.
        /// </summary>
        protected IInputService InputService
        {
            get { return m_inputService; }
        }

        /// <summary>
        /// The screen manager this screen belongs to.
        /// </summary>
        protected IGameStateService GameStateService
        {
            get { return m_gameStateService; }
        }

        /// <summary>
        /// Called when this screen becomes the current one; previousScreen is the screen left.
        /// </summary>
        public virtual void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
        }

        /// <summary>
        /// Called once a frame while this screen is current. Setting newScreen to another screen
        /// asks for a change to it; returning false cancels the change.
        /// </summary>
        public virtual bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            return true;
        }
    }
}

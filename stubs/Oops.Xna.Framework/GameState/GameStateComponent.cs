// Stand-in for Oops.Xna.Framework.GameState.GameStateComponent (Oops.Xna.Framework library),
// written from this repo's calls only.
using Microsoft.Xna.Framework;

namespace Oops.Xna.Framework.GameState
{
    /// <summary>
    /// Screen manager. It initialises every registered screen, updates the enabled ones and draws
    /// the visible ones in registration order, and asks only the current screen for a transition,
    /// at most one per frame. The first current screen is the first one registered enabled and
    /// visible.
    /// </summary>
    public class GameStateComponent : DrawableGameComponent, IGameStateService
    {
        private readonly GameScreenCollection m_screens = new GameScreenCollection();
        private GameScreen m_currentScreen;

        /// <summary>
        /// Creates the component and registers it as the game's <see cref="IGameStateService"/>.
        /// </summary>
        public GameStateComponent(Game game)
            : base(game)
        {
            game.Services.AddService(typeof(IGameStateService), this);
        }

        /// <summary>
        /// Every registered screen, in registration order.
        /// </summary>
        public GameScreenCollection Screens
        {
            get { return m_screens; }
        }

        /// <summary>
        /// The screen that is asked for transitions.
        /// </summary>
        public GameScreen CurrentScreen
        {
            get { return m_currentScreen; }
        }

        /// <summary>
        /// Initialises every registered screen and picks the first current screen.
        /// </summary>
        public override void Initialize()
        {
            foreach (GameScreen screen in m_screens)
            {
                screen.Initialize();
                if (m_currentScreen == null && screen.Enabled && screen.Visible)
                {
                    m_currentScreen = screen;
                }
            }
            base.Initialize();
        }

        /// <summary>
        /// Asks the current screen for a transition and enters the screen it names, then updates
        /// every enabled screen.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (m_currentScreen != null)
            {
                GameScreen newScreen = null;
                if (m_currentScreen.GetTransition(gameTime, ref newScreen) && newScreen != null && newScreen != m_currentScreen)
                {
                    GameScreen previousScreen = m_currentScreen;
                    m_currentScreen = newScreen;
                    newScreen.Enter(gameTime, ref previousScreen);
                }
            }

            foreach (GameScreen screen in m_screens)
            {
                if (screen.Enabled)
                {
                    screen.Update(gameTime);
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws every visible screen in registration order.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            foreach (GameScreen screen in m_screens)
            {
                if (screen.Visible)
                {
                    screen.Draw(gameTime);
                }
            }
            base.Draw(gameTime);
        }

        /// <summary>
        /// Disposes the registered screens with the component.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                foreach (GameScreen screen in m_screens)
                {
                    screen.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }
}

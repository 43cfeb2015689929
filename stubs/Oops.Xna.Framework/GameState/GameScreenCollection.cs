// Stand-in for the screen collection of the Oops.Xna.Framework library, written from this repo's
// calls only.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Oops.Xna.Framework.GameState
{
    /// <summary>
    /// Registered screens, in registration order, also found by name.
    /// </summary>
    public class GameScreenCollection : Collection<GameScreen>
    {
        /// <summary>
        /// The screen with the given <see cref="GameScreen.Name"/>.
        /// </summary>
        /// <exception cref="KeyNotFoundException">No screen has that name.</exception>
        public GameScreen this[string name]
        {
            get
            {
                foreach (GameScreen screen in this)
                {
                    if (screen.Name == name)
                    {
                        return screen;
                    }
                }
                throw new KeyNotFoundException("No screen named '" + name + "'.");
            }
        }
    }
}

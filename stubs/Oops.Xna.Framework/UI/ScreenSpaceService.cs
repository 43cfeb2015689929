// Stand-in for Oops.Xna.Framework.UI.ScreenSpaceService (Oops.Xna.Framework library), written from
// this repo's calls only. The game builds it once and never reads it, so it holds nothing.
using Microsoft.Xna.Framework;

namespace Oops.Xna.Framework.UI
{
    /// <summary>
    /// Screen-space service; the game only constructs it.
    /// </summary>
    public class ScreenSpaceService
    {
        public ScreenSpaceService(Game game)
        {
        }
    }
}

// Stand-in for Oops.Xna.Framework.Input.IInputService (Oops.Xna.Framework library), written from
// this repo's calls only.
using Microsoft.Xna.Framework.Input;

namespace Oops.Xna.Framework.Input
{
    /// <summary>
    /// Keyboard and mouse state of the current frame. "Pressed" means down this frame and up the
    /// frame before; "down" means held.
    /// </summary>
    public interface IInputService
    {
        /// <summary>
        /// True in the frame the key goes down.
        /// </summary>
        bool IsKeyPressed(Keys key);

        /// <summary>
        /// True while the key is held.
        /// </summary>
        bool IsKeyDown(Keys key);

        /// <summary>
        /// True in the frame the button goes down.
        /// </summary>
        bool IsMouseButtonPressed(MouseButtons button);

        /// <summary>
        /// True while the button is held.
        /// </summary>
        bool IsMouseButtonDown(MouseButtons button);

        /// <summary>
        /// Mouse position in client-area pixels.
        /// </summary>
        int MouseX { get; }

        /// <summary>
        /// Mouse position in client-area pixels.
        /// </summary>
        int MouseY { get; }

        /// <summary>
        /// Pixels the mouse moved since the last frame.
        /// </summary>
        int MouseXDelta { get; }

        /// <summary>
        /// Pixels the mouse moved since the last frame.
        /// </summary>
        int MouseYDelta { get; }

        /// <summary>
        /// Change of the scroll wheel value since the last frame (120 per notch).
        /// </summary>
        int MouseWheelDelta { get; }
    }
}

// Stand-in for Oops.Xna.Framework.Input.InputComponent (Oops.Xna.Framework library), written from
// this repo's calls only.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Oops.Xna.Framework.Input
{
    /// <summary>
    /// Reads keyboard and mouse once a frame, before the other components, and keeps the previous
    /// frame's state for the "pressed" edges and the deltas.
    /// </summary>
    public class InputComponent : GameComponent, IInputService
    {
        private KeyboardState m_keyboard;
        private KeyboardState m_previousKeyboard;
        private MouseState m_mouse;
        private MouseState m_previousMouse;

        /// <summary>
        /// Creates the component and registers it as the game's <see cref="IInputService"/>.
        /// </summary>
        public InputComponent(Game game)
            : base(game)
        {
            UpdateOrder = -1;
            game.Services.AddService(typeof(IInputService), this);
        }

        /// <summary>
        /// Takes the first state, so the first frame reports no edges or deltas.
        /// </summary>
        public override void Initialize()
        {
            m_keyboard = m_previousKeyboard = Keyboard.GetState();
            m_mouse = m_previousMouse = Mouse.GetState();
            base.Initialize();
        }

        /// <summary>
        /// Reads this frame's state.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            m_previousKeyboard = m_keyboard;
            m_previousMouse = m_mouse;
            m_keyboard = Keyboard.GetState();
            m_mouse = Mouse.GetState();
            base.Update(gameTime);
        }

        public bool IsKeyPressed(Keys key)
        {
            return m_keyboard.IsKeyDown(key) && m_previousKeyboard.IsKeyUp(key);
        }

        public bool IsKeyDown(Keys key)
        {
            return m_keyboard.IsKeyDown(key);
        }

        public bool IsMouseButtonPressed(MouseButtons button)
        {
            return GetButton(m_mouse, button) == ButtonState.Pressed && GetButton(m_previousMouse, button) == ButtonState.Released;
        }

        public bool IsMouseButtonDown(MouseButtons button)
        {
            return GetButton(m_mouse, button) == ButtonState.Pressed;
        }

        public int MouseX
        {
            get { return m_mouse.X; }
        }

        public int MouseY
        {
            get { return m_mouse.Y; }
        }

        public int MouseXDelta
        {
            get { return m_mouse.X - m_previousMouse.X; }
        }

        public int MouseYDelta
        {
            get { return m_mouse.Y - m_previousMouse.Y; }
        }

        public int MouseWheelDelta
        {
            get { return m_mouse.ScrollWheelValue - m_previousMouse.ScrollWheelValue; }
        }

        private static ButtonState GetButton(MouseState state, MouseButtons button)
        {
            switch (button)
            {
                case MouseButtons.Left:
                    return state.LeftButton;
                case MouseButtons.Right:
                    return state.RightButton;
                default:
                    return state.MiddleButton;
            }
        }
    }
}

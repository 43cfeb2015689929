namespace MonsterShooter.Gameplay.Common.GUI
{
    using EngineCore.Common;
    using EngineCore.Common.Resources;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;

    /// <summary>
    /// Class representing a button GUI.
    /// </summary>
    public class GameButtonGUI
    {
        #region Delegates and Events

        public event GameButtonGUIClick OnClick;

        #endregion

        #region Fields

        /// <summary>
        /// The state
        /// </summary>
        private GameButtonGUIState state;

        private ResourceManager m_resourceManager;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the active state texture.
        /// </summary>
        public Texture2D ActiveTexture { get; set; }

        /// <summary>
        /// Gets the hovered state texture.
        /// </summary>
        public Texture2D HoveredTexture { get; set; }

        /// <summary>
        /// Gets the clicked state texture.
        /// </summary>
        public Texture2D ClickedTexture { get; set; }

        /// <summary>
        /// Gets the font.
        /// </summary>
        public SpriteFont Font { get; set; }

        /// <summary>
        /// Gets the rectangle.
        /// </summary>
        public Rectangle Rectangle { get; set; }

        /// <summary>
        /// Gets the font scale.
        /// </summary>
        public float FontScale { get; set; }

        /// <summary>
        /// Gets the text.
        /// </summary>
        public String Text { get; set; }

        /// <summary>
        /// Returns true if button is visible.
        /// </summary>
        public Boolean Visible { get; set; }

        public byte Alpha { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [hovered sound enabled].
        /// </summary>
        public Boolean HoveredSoundEnabled { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [clicked sound enabled].
        /// </summary>
        public Boolean ClickedSoundEnabled { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GameButtonGUI"/> class.
        /// </summary>
        public GameButtonGUI(ResourceManager resourceManager)
        {
            this.Visible = true;
            this.Alpha = 255;
            this.FontScale = 1.0f;
            m_resourceManager = resourceManager;
            this.HoveredSoundEnabled = false;
            this.ClickedSoundEnabled = true;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Draws the specified batch.
        /// </summary>
        /// <param name="batch">The batch.</param>
        public void Draw(SpriteBatch batch)
        {
            if (!this.Visible)
            {
                return;
            }

            // The tint stays white, so only transparency changes.
            Color color = Color.White;
            color.A = Alpha;

            // Until the first Update, state is Active, so ActiveTexture is drawn.
            switch (state)
            {
                case GameButtonGUIState.Active:
                    batch.Draw(ActiveTexture, Rectangle, color);
                    break;
                case GameButtonGUIState.Hovered:
                    batch.Draw(HoveredTexture, Rectangle, color);
                    break;
                case GameButtonGUIState.Clicked:
                    batch.Draw(ClickedTexture, Rectangle, color);
                    break;
            }

            if (!String.IsNullOrEmpty(Text) &&
                Font != null)
            {
                Vector2 pos = new Vector2();
                // This changes the shared SpriteFont, so every other user of this font also draws
                // with -5 spacing.
                Font.Spacing = -5;
                pos.X = Rectangle.X + (Rectangle.Width / 2);
                // The label is centred with a 3 pixel downward nudge, e.g. Rectangle
                // (100,50,200,40) gives pos (200,73). Integer division drops half a pixel on odd
                // sizes.
                pos.Y = Rectangle.Y + (Rectangle.Height / 2) + 3;
                // The origin is half the unscaled text size, so the label stays centred at any
                // FontScale. It is drawn in opaque white and ignores Alpha.
                batch.DrawString(
                    Font,
                    Text,
                    pos,
                    Color.White,
                    0,
                    Font.MeasureString(Text) / 2,
                    FontScale,
                    SpriteEffects.None,
                    0);
            }
        }

        /// <summary>
        /// Updates the specified x.
        /// </summary>
        /// <param name="x">The x.</param>
        /// <param name="y">The y.</param>
        /// <param name="mouseLeftDown">if set to <c>true</c> [mouse left down].</param>
        public void Update(Int32 x, Int32 y, Boolean mouseLeftDown)
        {
            // A hidden button keeps whatever state it had and ignores input until it is shown
            // again.
            if (!Visible)
            {
                return;
            }
            // A press sets Clicked and returns, so the click can only fire on a later update where
            // the button is released inside the rectangle. A press that starts outside and is
            // dragged in while held also counts.
            if (Rectangle.Inside(x, y))
            {
                if (mouseLeftDown)
                {
                    state = GameButtonGUIState.Clicked;
                    return;
                }
                else if (state == GameButtonGUIState.Clicked)
                {
                    if (ClickedSoundEnabled)
                    {
                        String sound = (String)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedButtonSoundID, "Sound");
                        EngineHelper.PlaySound(sound);
                    }
                    if (this.OnClick != null)
                    {
                        this.OnClick();
                    }
                }
                else if (state == GameButtonGUIState.Active)
                {
                    if (HoveredSoundEnabled)
                    {
                        String sound = (String)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.HoveredButtonSoundID, "Sound");
                        EngineHelper.PlaySound(sound);
                    }
                }

                // Any pointer inside without a press ends here, including right after a click, so
                // a single release raises OnClick only once.
                state = GameButtonGUIState.Hovered;

                return;
            }

            // Leaving the rectangle resets to Active. This cancels a pending click, and the next
            // entry plays the hover sound again.
            state = GameButtonGUIState.Active;
        }

        #endregion

        /// <summary>
        /// The game button GUI state
        /// </summary>
        private enum GameButtonGUIState
        {
            /// <summary>
            /// active
            /// </summary>
            Active,
            /// <summary>
            /// hovered
            /// </summary>
            Hovered,
            /// <summary>
            /// clicked
            /// </summary>
            Clicked
        }
    }
}

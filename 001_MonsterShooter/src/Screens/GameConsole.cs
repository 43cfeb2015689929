/*
 * Collects game log messages into a bounded, newest-first list and shows them in a panel that
 * slides up from the bottom of the title-safe area and back down. It registers itself with GameLog
 * when constructed, so messages arrive while it is hidden. Update advances a small state machine
 * (TransitionIn, Active, TransitionOut, Exit) from accumulated elapsed time, and each transition
 * step recomputes the panel rectangle from the maximum bounds set in Initialize. Pressing the
 * tilde key while active starts the slide-out. Once the state reaches Exit, GetTransition hides
 * the console, returns the screen it was entered from and rearms the slide-in for the next Enter.
 */
using EngineCore.Common;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Oops.Xna.Framework.GameState;
using System;
using System.Collections.Generic;

namespace MonsterShooter.Screens
{
    public class GameConsole : GameScreen, ILogReceiver
    {
        const int TextOffsetX = 10;
        /// <summary>
        /// Count that OnLog trims against; the list settles at BufferSize + 1 = 41 entries, and
        /// Initialize sizes the panel for that many lines.
        /// </summary>
        const int BufferSize = 40;

        private enum ConsoleState
        {
            TransitionIn,
            Active,
            TransitionOut,
            Exit
        }

        private static readonly TimeSpan TransitionInTime = TimeSpan.FromSeconds(0.4f);
        private static readonly TimeSpan TransitionOutTime = TimeSpan.FromSeconds(0.4f);

        private List<ConsoleItem> m_messages;

        /// <summary>
        /// The constructor replaces this initial Exit with TransitionIn, so the first Enter plays
        /// the slide-in.
        /// </summary>
        private ConsoleState m_state = ConsoleState.Exit;
        /// <summary>
        /// Time since the current state began. Every Update adds to it, and it is reset on Enter
        /// and when leaving Active.
        /// </summary>
        private TimeSpan m_elapsedTime = TimeSpan.Zero;

        private Rectangle m_currentBounds;
        private Rectangle m_maximumBounds;

        private SpriteBatch m_spriteBatch;
        private SpriteFont m_spriteFont;
        private Texture2D m_consoleTexture;

        private string m_texturePath;
        private string m_fontPath;

        private GameScreen m_previousScreen;

        public GameConsole(Game game, string texturePath, string fontPath) : base(game, "GameConsole")
        {
            m_fontPath = fontPath;
            m_texturePath = texturePath;
            m_messages = new List<ConsoleItem>();
            m_state = ConsoleState.TransitionIn;

            // Registered before anything is shown, so log lines are buffered even when the console
            // is not on screen.
            GameLog.Receivers.Add(this);

            HideAll();
        }

        private void ShowAll()
        {
            Visible = true;
        }

        private void HideAll()
        {
            Visible = false;
            Enabled = false;
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            Enabled = true;
            ShowAll();
            m_elapsedTime = TimeSpan.Zero;
            // Returned by GetTransition once the slide-out reaches Exit.
            m_previousScreen = previousScreen;

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // In every other state the console stays the current screen.
            if (m_state == ConsoleState.Exit)
            {
                HideAll();
                newScreen = m_previousScreen;

                // Will be re-enter as TransitionIn. Thanks previous screen.
                m_state = ConsoleState.TransitionIn;
            }

            return true;
        }

        protected override void LoadContent()
        {
            m_spriteBatch = new SpriteBatch(GraphicsDevice);

            m_spriteFont = Game.Content.Load<SpriteFont>(m_fontPath);

            m_consoleTexture = Texture2D.FromFile(GraphicsDevice, m_texturePath);

            base.LoadContent();
        }

        protected override void UnloadContent()
        {
            if (m_spriteBatch != null)
            {
                m_spriteBatch.Dispose();
            }

            // Loaded from a file, not through the content manager, so it is released here.
            if (m_consoleTexture != null)
            {
                m_consoleTexture.Dispose();
            }

            base.UnloadContent();
        }

        public override void Initialize()
        {
            // The font is read below, so it must already be loaded by the time base.Initialize
            // returns.
            base.Initialize();

            m_maximumBounds.Width = GraphicsDevice.Viewport.TitleSafeArea.Width;
            // Tall enough for BufferSize + 1 lines plus the font's spacing, matching the most
            // entries OnLog keeps.
            m_maximumBounds.Height = Convert.ToInt32((BufferSize + 1) * m_spriteFont.LineSpacing + m_spriteFont.Spacing);
            m_maximumBounds.X = GraphicsDevice.Viewport.TitleSafeArea.Left;
            // Anchors the panel's bottom edge to the bottom of the title-safe area.
            m_maximumBounds.Y = GraphicsDevice.Viewport.TitleSafeArea.Bottom - m_maximumBounds.Height;
        }

        private void ProcessActiveState()
        {
            // Only Active checks this key, so pressing it while sliding in or out does nothing.
            if (InputService.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.OemTilde))
            {
                m_state = ConsoleState.TransitionOut;
                m_elapsedTime = TimeSpan.Zero;
            }
        }

        private void ProcessTransitionInState()
        {
            // progress runs from 0 to 1 over the transition. Elapsed time past the duration is carried
            // over, not discarded.
            var progress = (float)m_elapsedTime.TotalSeconds / (float)TransitionInTime.TotalSeconds;

            if (progress >= 1.0f)
            {
                m_elapsedTime -= TransitionInTime;
                m_state = ConsoleState.Active;
            }

            // Clamping after the state check keeps an overshoot from moving the panel past its
            // resting place.
            progress = MathHelper.Clamp(progress, 0.001f, 1.0f);

            m_currentBounds = m_maximumBounds;
            // Slides up from below: at progress = 0 the top sits a full height lower, and at progress = 1 it
            // sits at m_maximumBounds.Y. For example, with a height of 400 and progress = 0.5 the top is
            // 200 below its resting place.
            m_currentBounds.Y = Convert.ToInt32(m_maximumBounds.Y + m_maximumBounds.Height * (1.0f - progress));
        }

        private void ProcessTransitionOutState()
        {
            var progress = (float)m_elapsedTime.TotalSeconds / (float)TransitionOutTime.TotalSeconds;

            if (progress >= 1.0f)
            {
                // As with the slide-in, time past the duration is carried into the next state.
                m_elapsedTime -= TransitionOutTime;
                m_state = ConsoleState.Exit;
            }

            progress = MathHelper.Clamp(progress, 0.001f, 1.0f);

            m_currentBounds = m_maximumBounds;
            // The mirror of the slide-in. The panel moves down by Height * progress until it is fully
            // below its resting place.
            m_currentBounds.Y = Convert.ToInt32(m_maximumBounds.Y + m_maximumBounds.Height * progress);
        }

        public override void Update(Microsoft.Xna.Framework.GameTime gameTime)
        {
            // Time accumulates in every state, Exit included.
            m_elapsedTime += gameTime.ElapsedGameTime;

            switch (m_state)
            {
                case ConsoleState.Active:
                    ProcessActiveState();
                    break;
                case ConsoleState.TransitionIn:
                    ProcessTransitionInState();
                    break;
                case ConsoleState.TransitionOut:
                    ProcessTransitionOutState();
                    break;
            }

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            // Begin and End still run in the Exit state, with nothing drawn between them.
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            if (m_state != ConsoleState.Exit)
            {
                m_spriteBatch.Draw(m_consoleTexture, m_currentBounds, Color.White);

                var messagePos = new Vector2();

                // The newest message sits one line above the panel bottom, and each older one is
                // drawn one LineSpacing higher; with 41 entries the oldest lands near the panel
                // top.
                messagePos.Y = m_currentBounds.Bottom - m_spriteFont.LineSpacing - m_spriteFont.Spacing;
                messagePos.X = m_currentBounds.Left + m_spriteFont.Spacing + TextOffsetX;

                for (var i = 0; i < m_messages.Count; ++i)
                {
                    var item = m_messages[i];

                    // Tabs and carriage returns are replaced with spaces before the text is drawn.
                    item.Text = item.Text.Replace('\t', ' ');
                    item.Text = item.Text.Replace('\r', ' ');

                    m_spriteBatch.DrawString(m_spriteFont, item.Text, messagePos, item.Color);

                    messagePos.Y -= m_spriteFont.LineSpacing;
                }
            }

            m_spriteBatch.End();

            base.Draw(gameTime);
        }

        private string GetLogLevelStr(LogLevel level)
        {
            // Information and any other unlisted level get no prefix.
            if (level == LogLevel.Debug)
            {
                return "[Debug]: ";
            }
            else if (level == LogLevel.Critical)
            {
                return "[Critical]: ";
            }
            else if (level == LogLevel.Error)
            {
                return "[Error]: ";
            }
            else if (level == LogLevel.Warning)
            {
                return "[Warning]: ";
            }
            else
            {
                return "";
            }
        }

        private Color GetColorByLogLevel(LogLevel level)
        {
            if (level == LogLevel.Critical)
            {
                return Color.OrangeRed;
            }
            else if (level == LogLevel.Error)
            {
                return Color.IndianRed;
            }
            else if (level == LogLevel.Information)
            {
                return Color.White;
            }
            else if (level == LogLevel.Debug)
            {
                return Color.Aquamarine;
            }
            else if (level == LogLevel.Warning)
            {
                return Color.Yellow;
            }
            else
            {
                // Any level not listed above is drawn in green.
                return Color.Green;
            }
        }

        public void OnLog(LogLevel level, string message)
        {
            var item = new ConsoleItem();
            item.Text = GetLogLevelStr(level) + message;
            item.Color = GetColorByLogLevel(level);

            // Trimming happens before the insert. At 40 entries nothing is removed and the list
            // grows to 41, and from then on each new message drops the oldest (the last) so the
            // count stays at 41.
            if (m_messages.Count > BufferSize)
            {
                m_messages.RemoveAt(m_messages.Count - 1);
            }

            // Index 0 holds the newest message, which Draw places at the bottom.
            m_messages.Insert(0, item);
        }
    }
}

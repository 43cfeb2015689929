/*
 * Draws the in-game HUD and tracks the hover state of the airstrike button. Initialize builds
 * three buttons from the current GameConfig GUI prefabs. UpdateLayout positions them against the
 * viewport. Update and ProcessClick feed pointer input to the buttons, and Draw renders everything
 * in one sprite batch. The lifebars are placed relative to the timer box, so Draw computes the
 * timer rectangle first. Drawing also records each lifebar rectangle in a public field.
 */
using System;

using MonsterShooter.Gameplay.Entities;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using EngineCore.Common.Resources;

namespace MonsterShooter.Gameplay.Common.GUI
{
	public static class XnaRectangleExtensions
	{
		/// <summary>
		/// Unlike Rectangle.Contains, every edge is inclusive, including Right and Bottom. For a
		/// rectangle with X=10 and Width=20, Right is 30, so x=30 still returns true.
		/// </summary>
		public static bool Inside(this Rectangle rectangle, int x, int y)
		{
			if (x < rectangle.Left)
			{
				return false;
			}

			if ( x > rectangle.Right)
			{
				return false;
			}

			if (y < rectangle.Top)
			{
				return false;
			}

			if (y > rectangle.Bottom)
			{
				return false;
			}

			return true;
		}
	}

    /// <summary>
    /// Init order matters: Initialize creates the buttons, UpdateLayout gives them rectangles, and
    /// only then are Update, ProcessClick and Draw called each frame.
    /// </summary>
    public class GameHUD
    {
        private GameButton   m_airstrikeButton = null;
        private GameButtonGUI m_pauseButton = null;
        private GameButtonGUI m_cameraButton = null;
        private GameHUDSettings m_gameHUDSettings = null;

        private Game m_game;

        /// <summary>
        /// Written by DrawPlayerLifebar on every Draw, so it holds the default empty rectangle
        /// until the first frame is drawn.
        /// </summary>
        public Rectangle PlayerHealthBarRect;

        /// <summary>
        /// Written by DrawEnemyLifebar on every Draw, and empty until the first frame is drawn.
        /// </summary>
        public Rectangle EnemyHealthBarRect;

        /// <summary>
        /// Chooses which highlight texture DrawButtons puts under the airstrike button. It changes
        /// only in Update.
        /// </summary>
        private AirStrikeButtonState m_airStrikeState;

        public GameButton AirstrikeButton
        {
            get { return m_airstrikeButton; }
        }

        public GameButtonGUI PauseButton
        {
            get { return m_pauseButton; }
        }

        public GameButtonGUI CameraButton
        {
            get { return m_cameraButton; }
        }

        public void Initialize(Game game, ResourceManager resourceManager)
        {
            m_game = game;
            m_gameHUDSettings = GameConfig.CurrentConfig.GUIPrefabs.GameHUDSettings;

            // The airstrike button is tied to a unit looked up by the title ID in the HUD
            // settings.
            UnitInfo unitInfo = GameConfig.CurrentConfig.GetUnitInfoByTitleID(m_gameHUDSettings.AirstrikeUnitInfoTitleID);

            // When no unit matches, the method returns before any button is created, so all three
            // button fields stay null.
            if (unitInfo == null)
            {
                return;
            }

            m_airstrikeButton = new GameButton
                {
                    UnitInfo = unitInfo,
                    IconTexture = unitInfo.Image,
                    ChargeTexture = GameConfig.CurrentConfig.GUIPrefabs.AirstrikeTextureCharge,
                };

            m_airstrikeButton.Initialize(resourceManager);
            // Set after the button's own Initialize, so this configured recharge time is the value
            // left in place.
            m_airstrikeButton.RechargeTime = m_gameHUDSettings.AirstrikeRechargeTime;

            m_pauseButton = new GameButtonGUI(resourceManager)
            {
                ActiveTexture = GameConfig.CurrentConfig.GUIPrefabs.PauseButtonActive,
                HoveredTexture = GameConfig.CurrentConfig.GUIPrefabs.PauseButtonHovered,
                ClickedTexture = GameConfig.CurrentConfig.GUIPrefabs.PauseButtonClicked,
            };

            m_cameraButton = new GameButtonGUI(resourceManager)
                {
                    ActiveTexture = GameConfig.CurrentConfig.GUIPrefabs.CameraButtonActive,
                    HoveredTexture = GameConfig.CurrentConfig.GUIPrefabs.CameraButtonHovered,
                    ClickedTexture = GameConfig.CurrentConfig.GUIPrefabs.CameraButtonClicked,
                };
        }

        /// <summary>
        /// The pause and camera buttons are drawn at 70% of their texture size. The pause button
        /// sits in the top-right corner. The camera button sits to its left with half a spacing gap
        /// between them. For example, with a 1024-wide screen, spacing 10, and 100/80-wide
        /// textures, the pause button is 70 wide at X=944 and the camera button is 56 wide at
        /// X=1024-10-70-5-56=883.
        /// </summary>
        public void UpdateLayout()
        {
            var viewport = m_game.GraphicsDevice.Viewport;
            int screenWidth = viewport.Width;

            var prefabs = GameConfig.CurrentConfig.GUIPrefabs;
            int SPACING = prefabs.GameHUDSettings.HelperButtonsSpacing;

            const double SCALE = 0.7;
            int pauseButtonWidth = (int)(SCALE * prefabs.PauseButtonActive.Width);
            int pauseButtonHeight = (int)(SCALE * prefabs.PauseButtonActive.Height);

            int cameraButtonWidth = (int)(SCALE * prefabs.CameraButtonActive.Width);
            int cameraButtonHeight = (int)(SCALE * prefabs.CameraButtonActive.Height);

            m_pauseButton.Rectangle = new Rectangle
                {
                    X = screenWidth - SPACING - pauseButtonWidth,
                    Y = SPACING,
                    Width = pauseButtonWidth,
                    Height = pauseButtonHeight
                };

            m_cameraButton.Rectangle = new Rectangle
            {
                X = screenWidth - SPACING - pauseButtonWidth - (int)(0.5f * SPACING) - cameraButtonWidth,
                Y = SPACING,
                Width = cameraButtonWidth,
                Height = cameraButtonHeight
            };

            // A square button in the left column, placed one spacing below a row the height of the
            // money icon, with spacing above and below that row.
            Rectangle rect = new Rectangle
            {
                Width = GameConfig.CurrentConfig.GUIPrefabs.GameHUDSettings.AirstrikeButtonSize,
                Height = GameConfig.CurrentConfig.GUIPrefabs.GameHUDSettings.AirstrikeButtonSize,
                X = SPACING,
                Y = SPACING + prefabs.MoneyIcon.Height + SPACING
            };

            m_airstrikeButton.Rectangle = rect;
        }

        /// <summary>
        /// Only the airstrike button takes clicks here. The pause and camera buttons react through
        /// the mouseLeftDown flag passed to Update.
        /// </summary>
        public void ProcessClick(int x, int y)
        {
            m_airstrikeButton.Click(x, y);
        }

        public void Draw(SpriteBatch batch, GameLevel currentLevel)
        {
            // With Deferred sorting, sprites appear in call order, so each helper below draws over
            // the ones before it.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            var prefabs = GameConfig.CurrentConfig.GUIPrefabs;
            var viewport = m_game.GraphicsDevice.Viewport;
            int screenWidth = viewport.Width;

            DrawIcons(batch, prefabs);

            const int V_OFFSET = 0;

            int timerWidth = prefabs.TimerBackTexture.Width;
            int timerHeight = prefabs.TimerBackTexture.Height;

            // The timer box is centred horizontally. Its vertical offset comes only from
            // TimerOffsetY, since V_OFFSET is 0.
            Rectangle timerRect = new Rectangle
                {
                    X = screenWidth / 2 - timerWidth / 2 ,
                    Y = V_OFFSET + prefabs.GameHUDSettings.TimerOffsetY,
                    Width = timerWidth,
                    Height = timerHeight
                };

            DrawTimer(batch, currentLevel, prefabs, screenWidth, timerRect);
            DrawButtons(batch, prefabs);
            DrawEnemyLifebar(batch, currentLevel, prefabs, timerRect);
            DrawPlayerLifebar(batch, currentLevel, prefabs, timerRect); 

            batch.End();
        }

        private void DrawButtons(SpriteBatch batch, GUIPrefabs prefabs)
        {
            // The highlight texture is drawn before the button's own Draw, so the button renders
            // on top of it. This is skipped when the button is not visible, but the button's Draw
            // still runs.
            if (m_airstrikeButton.Visible)
            {
                switch (m_airStrikeState)
                {
                    case AirStrikeButtonState.Active:
                        {
                            batch.Draw(prefabs.AirstrikeTextureNormal, m_airstrikeButton.Rectangle, Color.White);
                            break;
                        }
                    case AirStrikeButtonState.Hovered:
                        {
                            batch.Draw(prefabs.AirstrikeTextureHovered, m_airstrikeButton.Rectangle, Color.White);
                            break;
                        }
                }
            }

            m_airstrikeButton.Draw(batch);
            m_pauseButton.Draw(batch);
            m_cameraButton.Draw(batch);
        }

        private void DrawTimer(SpriteBatch batch, GameLevel currentLevel, GUIPrefabs prefabs, int screenWidth, Rectangle timerRect)
        {
            batch.Draw(prefabs.TimerBackTexture, timerRect, Color.White);

            // The time is truncated to whole seconds, and minutes are not zero-padded. For
            // example, 125.7 becomes 125, which gives 2 minutes and 5 seconds, shown as "2:05".
            int mins = (int)(currentLevel.CurrentTimerTime) / 60;
            int secs = (int)(currentLevel.CurrentTimerTime) % 60;

            var seconds = System.Convert.ToString(secs);
            if (secs < 10)
            {
                seconds = "0" + seconds;
            }

            var timerText = System.Convert.ToString(mins) + ":" + seconds;

            var font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Timer"].Resource;
            var textSize = font.MeasureString(timerText);
            // The text is centred in the timer box, then moved 3 pixels down.
            batch.DrawString(font, timerText, new Vector2(screenWidth / 2 - textSize.X / 2, timerRect.Y + (timerRect.Height / 2 - textSize.Y / 2) + 3), Color.White);
        }

        private void DrawPlayerLifebar(SpriteBatch batch, GameLevel currentLevel, GUIPrefabs prefabs, Rectangle timerRect)
        {

            const int V_OFFSET = 3;

            int width = prefabs.PlayerHealthBarBackground.Width;
            int height = prefabs.PlayerHealthBarBackground.Height;

            // The bar sits directly left of the timer box, vertically centred on it, then raised
            // by V_OFFSET.
            Rectangle rectangle = new Rectangle
            {
                X = timerRect.X - width,
                Y = timerRect.Y + (timerRect.Height / 2 - height / 2) - V_OFFSET,
                Width = width,
                Height = height
            };

            PlayerHealthBarRect = rectangle;

            batch.Draw(prefabs.PlayerHealthBarBackground, rectangle, Color.White);
            batch.Draw(prefabs.PlayerHealthBarEffects, rectangle, Color.White);

            var texture = prefabs.PlayerHealthBarCharge;

            // The fill keeps its right end, next to the timer, and empties from the outer left
            // edge. The source rectangle crops the same right-hand part of the charge texture, so
            // the art is cut rather than squeezed. For example, at 25% with a 200-wide texture and
            // bar, the bar starts at offset 150, is 50 wide, and samples texture columns 150 to
            // 200.
            Rectangle drawRect = new Rectangle
                                 {
                                     X = rectangle.X + (int)(texture.Width * (1.0f - currentLevel.GetPlayerBasePercent())),
                                     Y = rectangle.Y,
                                     Width = (int)(rectangle.Width * currentLevel.GetPlayerBasePercent()),
                                     Height = rectangle.Height
                                 };

            Rectangle textureRect = new Rectangle
            {
                X = (int) (texture.Width * (1.0f - currentLevel.GetPlayerBasePercent())),
                Y = 0,
                Width = (int) (texture.Width*currentLevel.GetPlayerBasePercent()),
                Height = texture.Height
            };
            
            batch.Draw(texture, drawRect, textureRect, Color.White);
        }

        private void DrawEnemyLifebar(SpriteBatch batch, GameLevel currentLevel, GUIPrefabs prefabs, Rectangle timerRect)
        {
            const int V_OFFSET = 3;

            int width = prefabs.EnemyHealthBarBackground.Width;
            int height = prefabs.EnemyHealthBarBackground.Height;

            // The bar sits directly right of the timer box, mirroring the player bar.
            Rectangle rectangle = new Rectangle
            {
                X = timerRect.X + timerRect.Width ,
                Y = timerRect.Y + (timerRect.Height / 2 - height / 2) - V_OFFSET,
                Width = width,
                Height = height
            };

            EnemyHealthBarRect = rectangle;

            batch.Draw(prefabs.EnemyHealthBarBackground, rectangle, Color.White);
            batch.Draw(prefabs.EnemyHealthBarEffects, rectangle, Color.White);

            var texture = prefabs.EnemyHealthBarCharge;

            // The fill is anchored at the left edge, next to the timer, and shrinks toward the
            // outer right edge. The source rectangle crops the left part of the texture by the
            // same fraction.
            Rectangle drawRect = new Rectangle
            {
                X = rectangle.X,
                Y = rectangle.Y,
                Width = (int)(rectangle.Width * currentLevel.GetEnemyBaseHealthPercent()),
                Height = rectangle.Height
            };

            Rectangle textureRect = new Rectangle
            {
                X = 0,
                Y = 0,
                Width = (int)(texture.Width * currentLevel.GetEnemyBaseHealthPercent()),
                Height = texture.Height
            };

            batch.Draw(texture, drawRect, textureRect, Color.White);
        }

        private void DrawIcons(SpriteBatch batch, GUIPrefabs prefabs)
        {
            var texture = prefabs.CrystalIcon;

            // The crystal icon goes in the top-left corner, inset by InfoIconsSpacing on both
            // axes.
            var rectangle = new Rectangle
                {
                    X = prefabs.GameHUDSettings.InfoIconsSpacing,
                    Y = prefabs.GameHUDSettings.InfoIconsSpacing,
                    Width = texture.Width,
                    Height = texture.Height
                };

            batch.Draw(texture, rectangle, Color.White);

            var textSize = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Timer"].Resource.MeasureString(GameConfig.CurrentConfig.Crystals.ToString());

            // The crystal count is drawn right after the icon in the timer font and centred on the
            // icon's height.
            batch.DrawString(GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Timer"].Resource, 
                             GameConfig.CurrentConfig.Crystals.ToString(),
                             new Vector2(rectangle.X + rectangle.Width, rectangle.Y + (rectangle.Height / 2 - textSize.Y / 2)),
                             Color.White);
        }

        public void Update(float delta, int x, int y, bool mouseLeftDown, bool airStrikeMode)
        {
            // Hover is entered only while the cursor is inside the button and the button reports
            // Ready. Hover is left when airStrikeMode is set or the cursor moves out.
            switch (m_airStrikeState)
            {
                case AirStrikeButtonState.Active:
                {
                    if (m_airstrikeButton.Rectangle.Inside(x, y) && m_airstrikeButton.State == GameButtonState.Ready)
                    {
                        m_airStrikeState = AirStrikeButtonState.Hovered;
                    }
                    break;
                }

                case AirStrikeButtonState.Hovered:
                {
                    if (airStrikeMode)
                    {
                        m_airStrikeState = AirStrikeButtonState.Active;
                    }
                    else
                    {
                        if (!m_airstrikeButton.Rectangle.Inside(x, y))
                        {
                            m_airStrikeState = AirStrikeButtonState.Active;
                        }
                    }
                    break;
                }
            }

            // The airstrike button gets the frame time, while the other two buttons get the
            // pointer position and button state.
            m_airstrikeButton.Update(delta);

            m_pauseButton.Update(x, y, mouseLeftDown);
            m_cameraButton.Update(x, y, mouseLeftDown);
        }

        /// <summary>
        /// Selects only which highlight texture DrawButtons draws under the airstrike button.
        /// </summary>
        private enum AirStrikeButtonState
        {
            Active,
            Hovered
        }
    }
}

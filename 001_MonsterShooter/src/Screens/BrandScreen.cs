/*
 * Plays a startup slideshow of the PNG images found directly in the branding folder, then
 * optionally a first-play image, and then hands off to the main menu. Update drives a small state
 * machine in which each slide fades in over 0.6 s, stays opaque for 3 s and fades out over 0.6 s.
 * All the state handlers share currentTime and currentSlide. Draw reads the same state to pick the
 * texture and its alpha, and GetTransition switches to MainMenu once the state reaches Exit.
 */
namespace MonsterShooter.Screens
{
    using System.Collections.Generic;
    using System.IO;
    using EngineCore.Common;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using MonsterShooter.Gameplay.Common;
    using GameScreen = Oops.Xna.Framework.GameState.GameScreen;

    internal class BrandScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Fade length in seconds; Draw also divides by it to turn currentTime into alpha, so
        /// changing it changes both the timing and the opacity ramp.
        /// </summary>
        private const float fadeTime = 0.6f;
        private const float firstPlayShowTime = 5f;
        private const float showTime = 3f;

        private readonly List<Texture2D> brandTextures;
        private readonly Texture2D firstPlayTexture;
        private BrandScreenState currentState;
        private SpriteBatch spriteBatch;

        private float currentTime;
        /// <summary>
        /// Index into brandTextures. Draw reads it only outside FirstPlay and Exit, and every path
        /// that moves it past the last slide also leaves those states, so it stays in range.
        /// </summary>
        private int currentSlide;

        #endregion

        #region Constructor
        public BrandScreen(MonsterShooterGame game)
            : base(game, "Brand")
        {
            this.currentState = BrandScreenState.FadeIn;
            this.currentTime = 0f;
            this.currentSlide = 0;
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            brandTextures = new List<Texture2D>();
            var files = new List<string>();
            // The path is relative to the process working directory, and slides play in the order
            // Directory.GetFiles returns them.
            files.AddRange(Directory.GetFiles(@"./branding", "*.png", SearchOption.TopDirectoryOnly));
            foreach (string file in files)
            {
                brandTextures.Add(EngineHelper.SafeLoadTextureGlobal(game, file));
            }

            firstPlayTexture = EngineHelper.SafeLoadTexture(game, @"Textures\GUI\FirstPlay.png");
            // A load that yields the shared error texture counts as missing, so the first-play
            // step is skipped instead of showing the error image.
            if (firstPlayTexture == Config.ErrorTexture)
            {
                firstPlayTexture = null;
            }

            // With no slides the fade cycle is skipped: a player with no current profile name goes
            // straight to the first-play image, and anyone else goes straight to Exit.
            if (brandTextures.Count == 0)
            {
                currentState = string.IsNullOrEmpty(GameConfig.CurrentConfig.ProfileManager.CurrentProfileName) && firstPlayTexture != null
                    ? BrandScreenState.FirstPlay
                    : BrandScreenState.Exit;
            }
        }
        #endregion

        #region Screen overrides
        public override void Draw(GameTime gameTime)
        {
            if (currentState == BrandScreenState.Exit)
            {
                return;
            }

            bool isNormal = currentState == BrandScreenState.Normal;
            // In FadeIn currentTime rises from 0 to 0.6, so alpha goes from 0 to 1; in FadeOut it
            // falls from 0.6 to 0, so alpha goes from 1 to 0; at 0.3 s alpha is 0.5. FirstPlay
            // uses the same formula, so its image fades in over its first 0.6 s.
            float alpha = isNormal ? 1f : currentTime / fadeTime;

            bool isFirstPlay = currentState == BrandScreenState.FirstPlay;
            Texture2D texture = isFirstPlay ? firstPlayTexture : brandTextures[currentSlide];

            int width = texture.Width;
            int height = texture.Height;
            // Centres the texture in the back buffer at its native size; a texture larger than the
            // screen gets a negative offset and extends past both edges.
            int left = (GraphicsDevice.PresentationParameters.BackBufferWidth - width) / 2;
            int top = (GraphicsDevice.PresentationParameters.BackBufferHeight - height) / 2;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            spriteBatch.Draw(texture, new Rectangle(left, top, width, height), new Color(1f, 1f, 1f, alpha));
            spriteBatch.End();

            base.Draw(gameTime);
        }

        public override void Update(GameTime gameTime)
        {
            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // All four handlers run every frame in this order, and each returns unless its state
            // matches, so a later handler can act on a change made earlier in the same frame.
            // FadeIn to Normal starts counting show time at once, and Normal to FadeOut subtracts
            // the first fade step at once.
            ProcessFadeInState(delta);
            ProcessNormalState(delta);
            ProcessFirstPlayState(delta);
            ProcessFadeOutState(delta);

            base.Update(gameTime);
        }

        private void ProcessFadeInState(float delta)
        {
            if (currentState != BrandScreenState.FadeIn)
            {
                return;
            }

            currentTime += delta;

            if (currentTime < fadeTime)
            {
                return;
            }

            currentTime = 0f;
            currentState = BrandScreenState.Normal;
        }

        private void ProcessNormalState(float delta)
        {
            if (currentState != BrandScreenState.Normal)
            {
                return;
            }

            currentTime += delta;

            if (currentTime < showTime)
            {
                return;
            }

            // Starting the countdown at fadeTime makes Draw's alpha begin at 1 for the fade out.
            currentTime = fadeTime;
            currentState = BrandScreenState.FadeOut;
        }

        private void ProcessFirstPlayState(float delta)
        {
            if (currentState != BrandScreenState.FirstPlay)
            {
                return;
            }

            currentTime += delta;

            if (currentTime < firstPlayShowTime)
            {
                return;
            }

            // After 5 s the image stays until the left mouse button is down; nothing else ends
            // this state.
            if (InputService.IsMouseButtonDown(Oops.Xna.Framework.Input.MouseButtons.Left))
            {
                currentState = BrandScreenState.Exit;
            }
        }

        private void ProcessFadeOutState(float delta)
        {
            if (currentState != BrandScreenState.FadeOut)
            {
                return;
            }

            currentTime -= delta;

            if (currentTime > 0f)
            {
                return;
            }

            currentTime = 0f;
            currentState = BrandScreenState.FadeIn;

            currentSlide++;

            // Past the last slide, the same profile check as in the constructor chooses between
            // the first-play image and Exit. Otherwise the FadeIn set above starts the next slide.
            if (currentSlide >= brandTextures.Count)
            {
                if (string.IsNullOrEmpty(GameConfig.CurrentConfig.ProfileManager.CurrentProfileName) && firstPlayTexture != null)
                {
                    currentState = BrandScreenState.FirstPlay;
                }
                else
                {
                    currentState = BrandScreenState.Exit;
                }
            }
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (currentState == BrandScreenState.Exit)
            {
                // Turns this screen off and hides it as it hands over to MainMenu; before Exit,
                // newScreen is left untouched.
                newScreen = GameStateService.Screens["MainMenu"];
                Enabled = false;
                Visible = false;
            }

            return true;
        }
        #endregion

        private enum BrandScreenState
        {
            FadeIn,
            Normal,
            FadeOut,
            FirstPlay,
            Exit
        }
    }
}

using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace EngineCore.Rendering.Postprocess.Bloom
{
    /// <summary>
    /// Four-pass bloom over the finished back buffer: extract the bright areas, blur them
    /// horizontally and then vertically at reduced size, and combine the result with the scene.
    /// </summary>
    public class BloomComponent
    {
        private Game game;
        private SpriteBatch spriteBatch;

        private Effect bloomExtractEffect;
        private Effect bloomCombineEffect;
        private Effect gaussianBlurEffect;

        private RenderTarget2D resolveTarget;
        private RenderTargetBinding[] previousTargets;
        private RenderTarget2D renderTarget1;
        private RenderTarget2D renderTarget2;

        private int oldWidth = 0;
        private int oldHeight = 0;

        public bool Visible { get; set; }

        /// <summary>
        /// Starts with the first preset; threshold, intensities, saturations and BlurAmount are
        /// read from the current settings on every Draw.
        /// </summary>
        private BloomSettings settings = BloomSettings.PresetSettings[0];
        public BloomSettings Settings
        {
            get { return settings; }
            set { settings = value; }
        }

        /// <summary>
        /// Divisor for each side of the blur targets: 2 on a 1280x720 back buffer gives 640x360, a
        /// quarter of the pixels. Must not be zero, and a change only takes effect when the targets
        /// are next created.
        /// </summary>
        private int bloomQuality = 2;
        public int BloomQuality
        {
            get { return bloomQuality; }
            set { bloomQuality = value; }
        }


        public BloomComponent(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            this.game = game;
        }


        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);       

            bloomExtractEffect = game.Content.Load<Effect>(@"Common\Shaders\Postprocess\BloomExtract");
            bloomCombineEffect = game.Content.Load<Effect>(@"Common\Shaders\Postprocess\BloomCombine");
            gaussianBlurEffect = game.Content.Load<Effect>(@"Common\Shaders\Postprocess\GaussianBlur");

            // Look up the resolution and format of the back buffer.
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            oldWidth = width;
            oldHeight = height;

            SurfaceFormat format = pp.BackBufferFormat;
            // Matches the back buffer's size and format; BeginDraw binds it so the scene is drawn
            // into it.
            resolveTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Create the quarter size render targets used by the bloom effect.
            width /= BloomQuality;
            height /= BloomQuality;
            renderTarget1 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            renderTarget2 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }
        public void TryToReinitialize()
        {
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            // Only the size is compared; a format change alone does not rebuild the targets.
            if (width != oldWidth || height != oldHeight)
                Reinitialize();
        }
        public void Reinitialize()
        {
            // Look up the resolution and format of the back buffer.
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            oldWidth = width;
            oldHeight = height;

            SurfaceFormat format = pp.BackBufferFormat;

            // Old targets are disposed before replacement so their video memory is released.
            if (resolveTarget != null)
            {
                resolveTarget.Dispose();
                resolveTarget = null;
            }
            resolveTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Create the quarter size render targets used by the bloom effect.
            width /= BloomQuality;
            height /= BloomQuality;

            if (renderTarget1 != null)
            {
                renderTarget1.Dispose();
                renderTarget1 = null;
            }
            renderTarget1 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            if (renderTarget2 != null)
            {
                renderTarget2.Dispose();
                renderTarget2 = null;
            }
            renderTarget2 = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

        }




        /// <summary>
        /// Unloads the content.
        /// </summary>
        public void UnloadContent()
        {
            if (resolveTarget != null)
                resolveTarget.Dispose();
            if (renderTarget1 != null)
                renderTarget1.Dispose();
            if (renderTarget2 != null)
                renderTarget2.Dispose();
        }

        /// <summary>
        /// Binds the scene target: what is drawn from here until Draw is the scene that Draw
        /// blooms into the target that was bound before.
        /// </summary>
        public void BeginDraw()
        {
            // Runs before binding so the scene target has the back buffer's current size.
            TryToReinitialize();
            previousTargets = game.GraphicsDevice.GetRenderTargets();
            game.GraphicsDevice.SetRenderTarget(resolveTarget);
            // Black, as the game clears the back buffer before the screens draw.
            game.GraphicsDevice.Clear(Color.Black);
        }

        /// <summary>
        /// Perform the bloom draw.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // The scene drawn since BeginDraw is in resolveTarget; the extract pass reads it and
            // the combine pass blends it back in.
            
            // Pass 1: draw the scene into rendertarget 1, using a
            // shader that extracts only the brightest parts of the image.
            bloomExtractEffect.Parameters["BloomThreshold"].SetValue(Settings.BloomThreshold);

            DrawFullscreenQuad(resolveTarget, renderTarget1, bloomExtractEffect);

            // Pass 2: draw from rendertarget 1 into rendertarget 2,
            // using a shader to apply a horizontal gaussian blur filter.
            SetBlurEffectParameters(1.0f / renderTarget1.Width, 0);

            // The offsets just set step one texel of the reduced target, e.g. 1/640 = 0.0015625
            // for a 640-wide target.
            DrawFullscreenQuad(renderTarget1, renderTarget2, gaussianBlurEffect);

            // Pass 3: draw from rendertarget 2 back into rendertarget 1,
            // using a shader to apply a vertical gaussian blur filter.
            SetBlurEffectParameters(0, 1.0f / renderTarget1.Height);

            DrawFullscreenQuad(renderTarget2, renderTarget1, gaussianBlurEffect);

            // Pass 4: draw both rendertarget 1 and the original scene
            // image back into the main backbuffer, using a shader that
            // combines them to produce the final bloomed result.
            game.GraphicsDevice.SetRenderTargets(previousTargets);

            EffectParameterCollection parameters = bloomCombineEffect.Parameters;

            parameters["BloomIntensity"].SetValue(Settings.BloomIntensity);
            parameters["BaseIntensity"].SetValue(Settings.BaseIntensity);
            parameters["BloomSaturation"].SetValue(Settings.BloomSaturation);
            parameters["BaseSaturation"].SetValue(Settings.BaseSaturation);

            // The combine shader reads the original scene from texture slot 1, while SpriteBatch
            // binds the blurred bloom to slot 0. Applying the pass binds slot 1 from the shader's
            // BaseTexture parameter, so the scene is handed over there too.
            game.GraphicsDevice.Textures[1] = resolveTarget;
            parameters["BaseTexture"].SetValue(resolveTarget);

            Viewport viewport = game.GraphicsDevice.Viewport;

            DrawFullscreenQuad(renderTarget1, viewport.Width, viewport.Height, bloomCombineEffect);
        }



        /// <summary>
        /// Helper for drawing a texture into a rendering target, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            // The target is unbound again afterwards, because a target can only be read as a
            // texture once it is no longer set on the device.
            game.GraphicsDevice.SetRenderTarget(renderTarget);        
            DrawFullscreenQuad(texture, renderTarget.Width, renderTarget.Height, effect);
            game.GraphicsDevice.SetRenderTarget(null);
        }


        /// <summary>
        /// Helper for drawing a texture into the current rendering target,
        /// using a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, int width, int height,
                                Effect effect)
        {
            // No blending: the quad overwrites the target, and device state changed here is not
            // restored. SpriteBatch applies the custom shader's pass when End submits the sprite.
            spriteBatch.Begin(SpriteSortMode.Deferred,
                              BlendState.Opaque,
                              null, null, null, effect);
            {
                {
                    spriteBatch.Draw(texture, new Rectangle(0, 0, width, height),
                                     Color.White);
                    spriteBatch.End();
                }
            }
        }

        /// <summary>
        /// Computes sample weightings and texture coordinate offsets
        /// for one pass of a separable gaussian blur filter.
        /// </summary>
        void SetBlurEffectParameters(float dx, float dy)
        {
            // Look up the sample weight and offset effect parameters.
            EffectParameter weightsParameter, offsetsParameter;

            // The length of the shader's SampleWeights array sets the tap count, which must be
            // odd: 15 taps give the center plus 7 pairs at indices 1..14, while an even count
            // makes the last pair write past the arrays.
            weightsParameter = gaussianBlurEffect.Parameters["SampleWeights"];
            offsetsParameter = gaussianBlurEffect.Parameters["SampleOffsets"];

            // Look up how many samples our gaussian blur effect supports.
            int sampleCount = weightsParameter.Elements.Count;

            // Create temporary arrays for computing our filter settings.
            float[] sampleWeights = new float[sampleCount];
            Vector2[] sampleOffsets = new Vector2[sampleCount];

            // The first sample always has a zero offset.
            sampleWeights[0] = ComputeGaussian(0);

            sampleOffsets[0] = new Vector2(0);

            // Maintain a sum of all the weighting values.
            float totalWeights = sampleWeights[0];

            // Add pairs of additional sample taps, positioned
            // along a line in both directions from the center.
            for (int i = 0; i < sampleCount / 2; i++)
            {
                // Store weights for the positive and negative taps.
                float weight = ComputeGaussian(i + 1);

                sampleWeights[i * 2 + 1] = weight;
                sampleWeights[i * 2 + 2] = weight;

                totalWeights += weight * 2;

                // To get the maximum amount of blurring from a limited number of
                // pixel shader samples, we take advantage of the bilinear filtering
                // hardware inside the texture fetch unit. If we position our texture
                // coordinates exactly halfway between two texels, the filtering unit
                // will average them for us, giving two samples for the price of one.
                // This allows us to step in units of two texels per sample, rather
                // than just one at a time. The 1.5 offset kicks things off by
                // positioning us nicely in between two texels.
                float sampleOffset = i * 2 + 1.5f;

                // Tap positions in texels run 1.5, 3.5, 5.5 and so on; with dx = 1/640 the first
                // is about 0.0023.
                Vector2 delta = new Vector2(dx, dy) * sampleOffset;

                // Store texture coordinate offsets for the positive and negative taps.
                sampleOffsets[i * 2 + 1] = delta;
                sampleOffsets[i * 2 + 2] = -delta;
            }

            // Normalize the list of sample weightings, so they will always sum to one.
            for (int i = 0; i < sampleWeights.Length; i++)
            {
                sampleWeights[i] /= totalWeights;
            }

            // Tell the effect about our new filter settings.
            weightsParameter.SetValue(sampleWeights);
            offsetsParameter.SetValue(sampleOffsets);
        }

        /// <summary>
        /// Evaluates a single point on the gaussian falloff curve.
        /// Used for setting up the blur filter weightings.
        /// </summary>
        float ComputeGaussian(float n)
        {
            float theta = Settings.BlurAmount;

            // BlurAmount is the curve's deviation and must be above zero, since zero yields NaN
            // weights. The leading factor is the same for every tap and cancels in normalization;
            // with BlurAmount 1, a tap one step out weighs exp(-0.5), about 0.61 of the center.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }
    }
}

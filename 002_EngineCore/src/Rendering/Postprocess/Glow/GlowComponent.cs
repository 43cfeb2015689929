using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
namespace EngineCore.Rendering.Postprocess.Glow
{
    /// <summary>
    /// Blurs a separately rendered glow map at reduced size and combines it with the resolved
    /// scene. GlowTexture must be set before Draw.
    /// </summary>
    public class GlowComponent
    {
        private Game game;
        private SpriteBatch spriteBatch;
        private Effect gaussianBlurEffect;
        private Effect glowCombineEffect;

        private Texture2D glowTexture;
        private RenderTarget2D resolveTexture;
        private RenderTargetBinding[] previousTargets;
        private RenderTarget2D horizontalBlurTarget;
        private RenderTarget2D blurredTarget;

        private int oldWidth = 0;
        private int oldHeight = 0;

        public bool Visible { get; set; }

        public Texture2D GlowTexture
        {
            get { return glowTexture; }
            set { glowTexture = value; }
        }
        /// <summary>
        /// Returns the blurred glow from the last Draw; assignments are ignored.
        /// </summary>
        public Texture2D ResultTexture
        {
            get { return blurredTarget; }
            set { }
        }


        /// <summary>
        /// Sent to the shader parameter "glowIntensity"; that name must match the shader exactly.
        /// </summary>
        private float glowIntensity = 3.0f;
        public float GlowIntensity
        {
            get { return glowIntensity; }
            set { glowIntensity = value; }
        }


        /// <summary>
        /// Deviation of the blur curve; must be above zero, as zero gives NaN weights.
        /// </summary>
        private float blurAmount = 1.0f;
        public float BlurAmount
        {
            get { return blurAmount; }
            set { blurAmount = value; }
        }


        // Glowmap scale against rest of the render:
        // This scale gives much better performance for glowing objects don't needs to be highly detailed
        private int glowQuality = 2;
        /// <summary>
        /// Divisor for each side of the blur targets: 2 on 1280x720 gives 640x360. Must not be
        /// zero, and it is only read when the targets are created.
        /// </summary>
        public int GlowQuality
        {
            get { return glowQuality; }
            set { glowQuality = value; }
        }


        public GlowComponent(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            this.game = game;
        }


        public void LoadContent()
        {
            spriteBatch = new SpriteBatch(game.GraphicsDevice);

            Effect effect = game.Content.Load<Effect>(@"Common\Shaders\Postprocess\GaussianBlur");
            // Content.Load hands out one shared instance per asset name, and BloomComponent loads
            // the same asset; the clone gives this component its own SampleWeights and
            // SampleOffsets values.
            gaussianBlurEffect = effect.Clone();
            glowCombineEffect = game.Content.Load<Effect>(@"Common\Shaders\Postprocess\GlowCombine");

            // Look up the resolution and format of the back buffer.
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;

            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;
            oldWidth = width;
            oldHeight = height;

            SurfaceFormat format = pp.BackBufferFormat;

            // Sized and formatted like the back buffer; BeginDraw binds it so the scene is drawn
            // into it.
            resolveTexture = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Create two rendertargets for the blur effect
            width /= glowQuality;
            height /= glowQuality;
            horizontalBlurTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
            blurredTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);
        }
        public void TryToReinitialize()
        {
            PresentationParameters pp = game.GraphicsDevice.PresentationParameters;
            int width = pp.BackBufferWidth;
            int height = pp.BackBufferHeight;

            // A size change alone triggers a rebuild; a format change does not.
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

            // The old texture and targets are disposed before replacement to release their video
            // memory.
            if (resolveTexture != null)
            {
                resolveTexture.Dispose();
                resolveTexture = null;
            }
            resolveTexture = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            // Create the reduced size render targets used by the blur passes.
            width /= glowQuality;
            height /= glowQuality;

            if (horizontalBlurTarget != null)
            {
                horizontalBlurTarget.Dispose();
                horizontalBlurTarget = null;
            }
            horizontalBlurTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

            if (blurredTarget != null)
            {
                blurredTarget.Dispose();
                blurredTarget = null;
            }
            blurredTarget = new RenderTarget2D(game.GraphicsDevice, width, height, false, format, DepthFormat.None, pp.MultiSampleCount, RenderTargetUsage.DiscardContents);

        }




        /// <summary>
        /// Unloads the content.
        /// </summary>
        public void UnloadContent()
        {
            if (resolveTexture != null)
                resolveTexture.Dispose();
            if (blurredTarget != null)
                blurredTarget.Dispose();
            if (horizontalBlurTarget != null)
                horizontalBlurTarget.Dispose();
            // The clone is not owned by the content manager, so it is released here.
            if (gaussianBlurEffect != null)
                gaussianBlurEffect.Dispose();
            if (spriteBatch != null)
                spriteBatch.Dispose();
        }

        /// <summary>
        /// Binds the scene target: what is drawn from here until Draw is the scene that Draw
        /// combines with the glow into the target that was bound before.
        /// </summary>
        public void BeginDraw()
        {
            // Checked before binding so the scene target has the back buffer's current size.
            TryToReinitialize();
            previousTargets = game.GraphicsDevice.GetRenderTargets();
            game.GraphicsDevice.SetRenderTarget(resolveTexture);
            // Black, as the game clears the back buffer before the screens draw.
            game.GraphicsDevice.Clear(Color.Black);
        }

        /// <summary>
        /// Perform the glow draw.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            // Both passes step by blurredTarget's size, which equals horizontalBlurTarget's
            // because the two are always created together; one texel at width 640 is 1/640.
            SetBlurEffectParameters(1.0f / blurredTarget.Width, 0.0f);
            // The first pass reads the glow map, not the resolved scene, so a null GlowTexture
            // makes SpriteBatch.Draw throw here.
            DrawFullscreenQuad(glowTexture, horizontalBlurTarget, gaussianBlurEffect);

            SetBlurEffectParameters(0.0f, 1.0f / blurredTarget.Height);
            DrawFullscreenQuad(horizontalBlurTarget, blurredTarget, gaussianBlurEffect);



            // Pass 3: Combine the rendering of the scene with the blurred glowmap stored in blurredTarget
            game.GraphicsDevice.SetRenderTargets(previousTargets);
            // The combine shader takes the scene from texture slot 1, while SpriteBatch puts the
            // blurred glow in slot 0. Applying the pass binds slot 1 from the shader's
            // BaseTexture parameter, so the scene is handed over there too.
            game.GraphicsDevice.Textures[1] = resolveTexture;
            glowCombineEffect.Parameters["BaseTexture"].SetValue(resolveTexture);

            Viewport viewport = game.GraphicsDevice.Viewport;
            glowCombineEffect.Parameters["glowIntensity"].SetValue(glowIntensity);
            DrawFullscreenQuad(blurredTarget, viewport.Width, viewport.Height, glowCombineEffect);

        }





        /// <summary>
        /// Helper for drawing a texture into a rendering target, using
        /// a custom shader to apply postprocessing effects.
        /// </summary>
        void DrawFullscreenQuad(Texture2D texture, RenderTarget2D renderTarget, Effect effect)
        {
            // Unbinding afterwards lets the target be read as a texture.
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
            // Blending off: the quad replaces the target contents, and device state is left as
            // set. SpriteBatch applies the custom shader's pass when End submits the sprite.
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

            // The tap count comes from the shader array and must be odd: 15 taps fill the center
            // and 7 pairs at indices 1..14, while an even count writes one past the end.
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

                // Tap positions in texels are 1.5, 3.5, 5.5 and so on, scaled by the one-texel
                // step.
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
            float theta = blurAmount;

            // The leading factor is identical for all taps and cancels in normalization; with
            // BlurAmount 1, a tap one step out weighs exp(-0.5), about 0.61 of the center.
            return (float)((1.0 / Math.Sqrt(2 * Math.PI * theta)) *
                           Math.Exp(-(n * n) / (2 * theta * theta)));
        }

    }
}

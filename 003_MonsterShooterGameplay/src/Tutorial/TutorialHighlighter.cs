/*
 * Draws animated arrow sprites that point at screen rectangles for the tutorial. Highlight turns a
 * direction into a rotation and places one arrow per call. It keeps four parallel lists (texture,
 * resting rectangle, current rectangle, rotation) that must stay the same length, since Draw and
 * Update index them together. Update bobs each arrow around its resting spot every frame, and Draw
 * renders them unless Visible is false. Reset or RemoveHighlight drop arrows.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;


namespace MonsterShooter.Gameplay.Tutorial
{
    using Microsoft.Xna.Framework.Content;
    using MonsterShooter.Gameplay.Common;
    using TomShane.Neoforce.Controls;


    public class TutorialHighlighter
    {
        private List<Texture2D> m_arrows = new List<Texture2D>();

        private List<Rectangle> m_rectsOrigin = new List<Rectangle>();
        private List<Rectangle> m_rects = new List<Rectangle>();

        private List<float> m_rotations = new List<float>();

        private SpriteBatch m_spriteBatch;

        public bool Visible = true;

        public TutorialHighlighter(Microsoft.Xna.Framework.Game game)
        {
            // Create SpriteBatch
            m_spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        public void CreateArrow(Rectangle rectangle, float rotation)
        {
            Texture2D arrowTexture = GameConfig.CurrentConfig.GUIPrefabs.TutorialArrow;
            // The arrow centre sits 150 pixels from the target's centre along the rotation: for
            // rotation 0 and a rectangle at (100, 200) sized 40 by 20, the point is (120, 60),
            // right above the target.
            int delta = 150;


            

            Rectangle rect = new Rectangle();
            rect.X = rectangle.X + rectangle.Width / 2 + 
                (int)(delta * Math.Sin(rotation));
            rect.Y = rectangle.Y + rectangle.Height / 2 - 
                (int)(delta * Math.Cos(rotation));
            // The rectangle keeps the texture's size, so the half-size origin used in Draw puts
            // the sprite's middle on that point.
            rect.Width = arrowTexture.Width;
            rect.Height = arrowTexture.Height;

            m_arrows.Add(arrowTexture);

            m_rects.Add(rect);
            m_rectsOrigin.Add(rect);
        }

        public void Draw()
        {
            if (!Visible)
            {
                return;
            }

            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            int arrowsCount = m_arrows.Count;
            for (int i = 0; i < arrowsCount; ++i)
            {
                m_spriteBatch.Draw(
                    m_arrows[i],
                    m_rects[i],
                    null,
                    Color.White,
                    m_rotations[i],
                    new Vector2(m_rects[i].Width / 2, m_rects[i].Height / 2),
                    SpriteEffects.None,
                    0f);
            }

            m_spriteBatch.End();
        }

        public void Update(GameTime gameTime)
        {
            // The offset swings between -30 and 30 pixels on a sine of game time, one full cycle
            // about every 1.57 seconds.
            int delta = (int)(30 * animFunc(gameTime));

            int count = m_rects.Count;
            for (int i = 0; i < count; ++i)
            {
                // offset rodectangle
                Rectangle rect = m_rectsOrigin[i];
                float rotation = m_rotations[i];

                rect.X = rect.X + (int)(delta * Math.Sin(rotation));
                rect.Y = rect.Y + (int)(delta * Math.Cos(rotation));

                m_rects[i] = rect;
            }
        }

        private double animFunc(GameTime gameTime)
        {
            return Math.Sin(gameTime.TotalGameTime.TotalSeconds * 4);
        }

        public void Highlight(Rectangle rect, TutorialHighlighterDirection direction)
        {
            float rotation = 0;

            // UpDown (0) places the arrow above its target, DownUp (π) below it, LeftRight (3π/2)
            // to the left and RightLeft (π/2) to the right; any other value keeps rotation 0.
            switch (direction)
            {
                case TutorialHighlighterDirection.UpDown:
                    rotation = 0;
                    break;
                case TutorialHighlighterDirection.DownUp:
                    rotation = (float)Math.PI;
                    break;
                case TutorialHighlighterDirection.LeftRight:
                    rotation = 3 * (float)Math.PI / 2.0f;
                    break;
                case TutorialHighlighterDirection.RightLeft:
                    rotation = (float)Math.PI / 2.0f;
                    break;
            }

            CreateArrow(rect, rotation);
            // The rotation is added only here, after CreateArrow, so arrows must be created
            // through Highlight to keep m_rotations aligned with the other lists.
            m_rotations.Add(rotation);
        }

        public void Reset()
        {
            m_arrows.Clear();
            m_rects.Clear();
            m_rectsOrigin.Clear();
            m_rotations.Clear();
        }

        public void RemoveHighlight(int index)
        {
            m_arrows.RemoveAt(index);
            m_rects.RemoveAt(index);
            m_rectsOrigin.RemoveAt(index);
            m_rotations.RemoveAt(index);
        }

        public int CountHighlights()
        {
            return m_arrows.Count;
        }

        public static TutorialHighlighter CurrentHighlighter;
    }
}

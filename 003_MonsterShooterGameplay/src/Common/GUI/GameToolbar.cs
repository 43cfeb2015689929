/*
 * Builds and draws the bottom-of-screen unit toolbar. The toolbar has a fixed row of MaxSlots
 * positions, and the first positions are filled by GameButton slots in the order they were added.
 * Initialize must run first, because it loads the settings and sizes the rectangle and texture
 * arrays that every other method indexes. The UpdateLayout overloads and Reset place the
 * rectangles. UpdateSlotRects then picks a background texture for each position and copies each
 * rectangle onto the button at the same index. Positions past the unlocked count show a locked
 * texture. The pointer-aware UpdateLayout grows slots near the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EngineCore.Common;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;
using MonsterShooter.Gameplay.Entities.Upgrades;

namespace MonsterShooter.Gameplay.Common.GUI
{
    public class GameToolbar
    {
        /// <summary>
        /// Filled slots in order; slot i always uses m_rects[i] and m_slotsVisualState[i].
        /// </summary>
        List<GameButton> m_slots;
        /// <summary>
        /// One background texture per position, including empty and locked ones.
        /// </summary>
        Texture2D[] m_slotsVisualState;
        /// <summary>
        /// Layout rectangles for all MaxSlots positions; rebuilt by the UpdateLayout overloads and
        /// by Reset.
        /// </summary>
        Rectangle[] m_rects;

        Game m_game;

        SlotUpgrade m_slotUpgrade;
        GameToolbarSettings m_toolbarSettings;
        
        ResourceManager m_resourceManager;

        /// <summary>
        /// Number of trailing positions still locked by the slot upgrade. For example,
        /// MaxLockedSlots 4 at level 1 gives 3. It is 0 when the config has no SlotUpgrade.
        /// </summary>
        [XmlIgnore]
        public int LockedSlots
        {
            get 
            {
                if (m_slotUpgrade == null)
                    return 0;
                else
                    return m_slotUpgrade.MaxLockedSlots - m_slotUpgrade.CurrentLevel;
            }
        }

        [XmlIgnore]
        public List<GameButton> Slots
        {
            get { return m_slots; }
            set { }
        }

        /// <summary>
        /// Switches Draw between drawing only the filled slots' backgrounds (in game) and drawing
        /// every position's background.
        /// </summary>
        [XmlIgnore]
        public bool IsInGame { get; set; }

        /// <summary>
        /// Gates both Draw and Update.
        /// </summary>
        [XmlIgnore]
        public bool Visible { get; set; }

        public GameToolbar()
        {
            m_slots = new List<GameButton>();
            Visible = true;
        }

        /// <summary>
        /// Arrays are sized from MaxSlots here, so a later change to MaxSlots needs another
        /// Initialize call. Slots already in the list are initialized with the given resource
        /// manager.
        /// </summary>
        public void Initialize(Game game,
            ResourceManager resourceManager)
        {
            m_toolbarSettings = GameConfig.CurrentConfig.GUIPrefabs.GameToolbarSettings;
            m_resourceManager = resourceManager;
            m_slotUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<SlotUpgrade>();
            m_game = game;

            m_rects = new Rectangle[m_toolbarSettings.MaxSlots];
            m_slotsVisualState = new Texture2D[m_toolbarSettings.MaxSlots];

            foreach (GameButton button in m_slots)
            {
                button.Initialize(resourceManager);
            }
        }

        /// <summary>
        /// Runs in two passes. First, every position gets a locked or unavailable background. Then
        /// filled slots overwrite theirs with normal when the crystals cover the cost, except that
        /// a charging button always shows unavailable. For example, with MaxSlots 6 and LockedSlots
        /// 2, positions 4 and 5 are locked (i - 4 &gt;= 0).
        /// </summary>
        public void UpdateSlotRects()
        {
            GUIPrefabs prefabs = GameConfig.CurrentConfig.GUIPrefabs;
            // синхронизируем зафиксированные слоты со слотами вообще).
            for (int i = 0; i < m_toolbarSettings.MaxSlots; i++)
            {
                bool isLocked = i - (m_toolbarSettings.MaxSlots - LockedSlots) >= 0;
                m_slotsVisualState[i] = isLocked ? prefabs.ButtonBackTextureLocked : prefabs.ButtonBackTextureUnavailable;
            }

            // Copying the rectangles onto the buttons here keeps button hit areas in step after
            // any layout change or slot removal.
            int count = m_slots.Count;
            for (int i = 0; i < count; i++)
            {
                bool isAffordable = (i < count) ? GameConfig.CurrentConfig.Crystals - m_slots[i].Cost >= 0 : false;
                m_slotsVisualState[i] = isAffordable ? prefabs.ButtonBackTextureNormal : prefabs.ButtonBackTextureUnavailable;
                m_slotsVisualState[i] = (m_slots[i].State == GameButtonState.Charging) ? prefabs.ButtonBackTextureUnavailable : m_slotsVisualState[i];
                m_slots[i].Rectangle = m_rects[i];
            }
        }

        /// <summary>
        /// Returns MaxSlots*(WidthMin+Spacing) minus one Spacing. For example, 5 slots of width 64
        /// with spacing 8 give 5*72-8 = 352. Zero slots give 0.
        /// </summary>
        int GetToolbarMinWidth()
        {
            int width = 0;
            for(int i = 0; i < m_toolbarSettings.MaxSlots; i++) {
                width += m_toolbarSettings.WidthMin + m_toolbarSettings.Spacing;
            }
            if(m_toolbarSettings.MaxSlots != 0) width -= m_toolbarSettings.Spacing;
            return width;
        }

        /// <summary>
        /// Sums the current rectangle widths of all MaxSlots positions, filled or not, so it
        /// reflects the last layout rather than the rects about to be computed.
        /// </summary>
        int GetToolbarCurrentWidth()
        {
            int width = 0;
            for (int i = 0; i < m_toolbarSettings.MaxSlots; i++)
            {
                width += m_rects[i].Width + m_toolbarSettings.Spacing;
            }
            if (m_toolbarSettings.MaxSlots != 0) width -= m_toolbarSettings.Spacing;
            return width;
        }

        /// <summary>
        /// Lays out every position at minimum size, centered horizontally. For example, on an
        /// 800-wide viewport with the 352 width above, the row starts at 224 and slot i starts at
        /// 224+72i. Each slot is centered vertically on windowHeight - ToolbarBottomOffset.
        /// </summary>
        public void UpdateLayout()
        {
            int windowWidth = m_game.GraphicsDevice.Viewport.Width;
            int windowHeight = m_game.GraphicsDevice.Viewport.Height;

            int posY = windowHeight - m_toolbarSettings.ToolbarBottomOffset;

            int leftPosX = (windowWidth - GetToolbarMinWidth()) / 2;

            for(int i = 0; i < m_toolbarSettings.MaxSlots; i++)
            {
                Rectangle rect = new Rectangle();
                rect.X = leftPosX + (m_toolbarSettings.Spacing + m_toolbarSettings.WidthMin) * i;
                rect.Y = posY - m_toolbarSettings.HeightMin / 2;
                rect.Width = m_toolbarSettings.WidthMin;
                rect.Height = m_toolbarSettings.HeightMin;
                m_rects[i] = rect;
            }
            UpdateSlotRects();
        }

        /// <summary>
        /// Pointer magnification. Each slot is sized by the distance from (x, y) to its center,
        /// measured on the baseline row, and slots are packed left to right. The centering offset
        /// and each slot's center come from the previous rectangles. In contrast, the X of slot i
        /// sums the widths of slots 0..i-1 that were already resized in this call.
        /// </summary>
        public void UpdateLayout(int x, int y)
        {
            int windowWidth = m_game.GraphicsDevice.Viewport.Width;
            int windowHeight = m_game.GraphicsDevice.Viewport.Height;

            int leftPosX = (windowWidth - GetToolbarCurrentWidth()) / 2;

            int posY = windowHeight - m_toolbarSettings.ToolbarBottomOffset;

            for (int i = 0; i < m_toolbarSettings.MaxSlots; i++)
            {
                int posX = m_rects[i].X + m_rects[i].Width / 2;
                float radius = (float)System.Math.Sqrt((x - posX) * (x - posX) + (y - posY) * (y - posY));
                // Maps the distance to a scale from 0 to 1 after clamping. A distance of RadiusMin
                // or less gives 1 (full size), and RadiusMax or more gives 0. For example, with
                // RadiusMin 50, RadiusMax 150 and a distance of 100, the scale is 0.5, so widths
                // 64..96 give 80.
                float scale = (m_toolbarSettings.RadiusMax - radius) / (m_toolbarSettings.RadiusMax - m_toolbarSettings.RadiusMin);
                scale = (scale > 1.0f) ? 1.0f : (scale < 0.0f) ? 0.0f : scale;
                int width = (int)(m_toolbarSettings.WidthMin * (1.0f - scale) + m_toolbarSettings.WidthMax * scale);
                int height = (int)(m_toolbarSettings.HeightMin * (1.0f - scale) + m_toolbarSettings.HeightMax * scale);

                int xPos = leftPosX;
                for(int j = 0; j < i; j++) {
                    xPos += m_rects[j].Width + m_toolbarSettings.Spacing;
                }

                m_rects[i] = new Rectangle();
                m_rects[i].X = xPos;
                m_rects[i].Y = posY - height/2;
                m_rects[i].Width = width;
                m_rects[i].Height = height;
            }
            UpdateSlotRects();
        }

        /// <summary>
        /// Returns null for any index outside the filled slots instead of throwing.
        /// </summary>
        public GameButton GetSlot(int index)
        {
            if (index >= m_slots.Count)
                return null;
            if (index < 0)
                return null;
            return m_slots[index];
        }

        /// <summary>
        /// A null info is ignored. Adding stops once the filled count equals the unlocked count
        /// (MaxSlots - LockedSlots), so locked positions never receive a button. The button font
        /// comes from the skin's "Custom.Font.Button" entry.
        /// </summary>
        public void AddSlot(UnitInfo info, bool canRemove)
        {
            if (info == null)
                return;
            if(m_slots.Count == m_toolbarSettings.MaxSlots - LockedSlots)
                return;

            GameButton button = new GameButton()
            {
                ChargeTexture = GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureCharge,
                IconTexture = info.Image,
                UnitInfo = info,
                Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource,
                CanRemove = canRemove
            };
            button.Initialize(m_resourceManager);
            m_slots.Add(button);
            UpdateSlotRects();
        }

        /// <summary>
        /// Removes only the first slot whose rectangle contains the point, and only if it is
        /// removable. Later slots shift down one index, and UpdateSlotRects then moves them into
        /// the freed rectangles.
        /// </summary>
        public void TryToRemoveSlot(int mouseX, int mouseY)
        {
            GameButton button = null;

            foreach (GameButton btn in m_slots)
            {
                if (btn.Rectangle.Inside(mouseX, mouseY))
                {
                    button = btn;
                    break;
                }
            }

            if (button == null)
                return;

            if (!button.CanRemove)
                return;

            m_slots.Remove(button);
            UpdateSlotRects();
        }

        /// <summary>
        /// Restores the minimum layout, as UpdateLayout() does, but does not call UpdateSlotRects.
        /// Backgrounds are not re-evaluated: normal ones are only demoted to unavailable, and
        /// locked or unavailable ones stay as they were.
        /// </summary>
        public void Reset()
        {
            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;
            int windowWidth = m_game.GraphicsDevice.Viewport.Width;
            int windowHeight = m_game.GraphicsDevice.Viewport.Height;

            int posY = windowHeight - m_toolbarSettings.ToolbarBottomOffset;

            int leftPosX = (windowWidth - GetToolbarMinWidth()) / 2;

            for (int i = 0; i < m_toolbarSettings.MaxSlots; i++)
            {
                if (m_slotsVisualState[i]== guiPrefabs.ButtonBackTextureNormal)
                    m_slotsVisualState[i] = guiPrefabs.ButtonBackTextureUnavailable;
                Rectangle rect = new Rectangle();
                rect.X = leftPosX + (m_toolbarSettings.Spacing + m_toolbarSettings.WidthMin) * i;
                rect.Y = posY - m_toolbarSettings.HeightMin / 2;
                rect.Width = m_toolbarSettings.WidthMin;
                rect.Height = m_toolbarSettings.HeightMin;
                m_rects[i] = rect;
            }

            int count = m_slots.Count;
            for (int i = 0; i < count; i++)
            {
                m_slots[i].Rectangle = m_rects[i];
            }
        }

        public void Draw(SpriteBatch batch)
        {
            if (!Visible)
                return;

            // Backgrounds and buttons share one batch, so buttons draw over their backgrounds in
            // submission order.
            batch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            // Draw game toolbar
            int count = (IsInGame) ? m_slots.Count : m_toolbarSettings.MaxSlots;
            for (int i = 0; i < count; i++)
            {
                // In game, positions with no slot and slots with Visible set to false draw no
                // background. Outside the game, every position, including locked ones, is drawn.
                if (!IsInGame || m_slots[i].Visible) batch.Draw(m_slotsVisualState[i], m_rects[i], Color.White);
            }
            // Draw slots
            foreach (GameButton button in m_slots)
            {
                button.Draw(batch);
            }
            batch.End();
        }

        /// <summary>
        /// Buttons advance their timers every call. While the left button is down, every slot is
        /// given the pointer position, and GameButton decides whether it was hit.
        /// </summary>
        public void Update(float delta, int x, int y, bool leftButtonDown)
        {
            if (!Visible)
                return;

            foreach (GameButton button in m_slots)
            {
                button.Update(delta);
            }

            if (leftButtonDown)
            {
                foreach (GameButton button in m_slots)
                {
                    button.Click(x, y);
                }
            }
        }
    }
}

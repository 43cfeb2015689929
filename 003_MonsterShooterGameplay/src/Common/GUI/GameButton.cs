/*
 * Runs one clickable unit slot. A click inside its rectangle, while visible and not charging,
 * raises OnClick with the unit's settings ID; if the handler returns true, the button plays a
 * sound and starts charging. Update advances CurrentTime while charging and returns the button to
 * Normal once the recharge has elapsed. Draw renders the icon, the price and level, and a charge
 * overlay that shrinks as time passes. Initialize reads Cost and RechargeTime from UnitInfo, so
 * UnitInfo must be set before it is called.
 */
using EngineCore.Common;
using EngineCore.Common.Localization;
using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Entities.Upgrades;
namespace MonsterShooter.Gameplay.Common.GUI {
    public delegate bool GameButtonClick(GameButton sender, string entitySettingsID);

    public class GameButton {
        ResourceManager m_resourceManager;

        public bool CanRemove { get; set; }

        /// <summary>
        /// Static, so it is shared by every button. It divides the recharge time, so RechargeTime
        /// 10 at Speed 2 ends charging after 5 units of delta.
        /// </summary>
        public static float Speed = 1f;

        public bool Visible = true;

        public Texture2D ChargeTexture { get; set; }
        public Texture2D IconTexture { get; set; }
        public SpriteFont Font { get; set; }
        public Rectangle Rectangle { get; set; }
        public GameButtonState State { get; set; }
        public float CurrentTime { get; set; }
        public float RechargeTime { get; set; }
        public event GameButtonClick OnClick;
        public int Cost { get; set; }
        public Entities.UnitInfo UnitInfo { get; set; }

        public object Tag { get; set; }

        public void Initialize(ResourceManager resourceManager)
        {
            m_resourceManager = resourceManager;
            if(UnitInfo != null && UnitInfo.EntitySettings != null)
            {
                Cost = UnitInfo.EntitySettings.Cost;

                // Only the first CoolTimeUpgrade in the config changes the base recharge time.
                CoolTimeUpgrade coolTimeUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<CoolTimeUpgrade>();
                var initialRechargeTime = UnitInfo.EntitySettings.RechargeTime;
                if (coolTimeUpgrade != null)
                    RechargeTime = coolTimeUpgrade.Affect(initialRechargeTime);
                else
                    RechargeTime = initialRechargeTime;
            }
            else
            {
                // With no unit, a charge ends on the second Update, after CurrentTime has grown
                // past zero.
                Cost = 0;
                RechargeTime = 0;
            }
        }
        public void Click(int x, int y) {
            if (!Visible) return;
            if (State == GameButtonState.Charging) return;
            if(!Rectangle.Inside(x, y)) return;
            if(OnClick!= null)
                if (OnClick(this, UnitInfo != null ? UnitInfo.EntitySettignsID : null)) {
                    if (m_resourceManager != null) {
                        string id=(string)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedSlotSoundID, "Sound");
                        EngineHelper.PlaySound(id);
                    }
                    State = GameButtonState.Charging;
                }
        }
        public void Draw(SpriteBatch batch) {
            if (!Visible) return;
            if (IconTexture != null)
            {
                batch.Draw(IconTexture, Rectangle, Color.White);
            }
            // A free slot (no UnitInfo) shows no price or level.
            if (this.Font != null && this.UnitInfo != null)
			{
                var settings =  GameConfig.CurrentConfig;
                int priceOffset = 6;
                string levelSubString = LocalizationManager.CurrentLocalization.GetStringById("ShortCurrentUpgradeLevelText");
                // The shown level is one-based, so CurrentLevel 0 shows as 1.
                int currentLevel = settings.GetUnitUpgrade(this.UnitInfo.EntitySettignsID).CurrentLevel + 1;

                batch.DrawString(GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.SlotsPrice"].Resource,
                    Cost.ToString(), new Vector2(Rectangle.Left + priceOffset, Rectangle.Top + priceOffset), Color.White);
                
                batch.DrawString(GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.SlotsLevel"].Resource,
                    $"{levelSubString}{currentLevel}", new Vector2(Rectangle.Left + 15, Rectangle.Bottom - 20), Color.White);
            }
            if (State == GameButtonState.Charging && ChargeTexture != null)
            {
                // The fraction of the recharge already elapsed. For example, CurrentTime 2,
                // RechargeTime 8 and Speed 1 give p 0.25, so the overlay starts a quarter of the
                // way down and covers the lower 75%.
                var p = CurrentTime / (RechargeTime / Speed);
                Rectangle rect = Rectangle;
                rect.Y += (int)(rect.Height * (p));
                rect.Height = (int)(rect.Height * (1 - p));
                
                Rectangle src = new Rectangle(1, 1, ChargeTexture.Width, ChargeTexture.Height);
                // The source is cropped by the same fraction, so the overlay shows the texture's
                // lower part instead of squashing the whole image.
                src.Y += (int)(src.Height * (p));
                src.Height = (int)(ChargeTexture.Height * (1 - p));
                batch.Draw(ChargeTexture, rect, src, Color.White);
            }
        }
        public void Update(float delta) {
            if (!Visible) return;
            if (State == GameButtonState.Normal) return;
            // The comparison is strict, so the Update that crosses the limit only adds delta. The
            // reset to Normal comes on the next call.
            if (CurrentTime > RechargeTime/Speed) {
                State = GameButtonState.Normal;
                CurrentTime = 0;
            }
            else {
                CurrentTime += delta;
            }
        }


    }
   

}

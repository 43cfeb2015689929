using TomShane.Neoforce.Controls;

using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Entities;

namespace MonsterShooter
{
    /// <summary>
    /// Shared GUI helpers for assigning skins and reapplying font spacing from the current config.
    /// </summary>
    static class Helper
    {
        /// <summary>
        /// Каждый контрол должен быть зарегистрирован в своём менеджере
        /// если вы положили контрол в форму,то эту процедуру делать не нужно.
        /// Но если вы сунули контрол напрямую в менеджер то сначала сделайте на нём InitSkin() а затем установите скин
        /// </summary>
        public static void SetSkin(Control control,SkinControl skin)
        {
            if (control.Skin != skin)
            {
                control.Skin = skin;
            }
            // Fonts are refreshed even when the skin did not change, so spacing from the current
            // config is always reapplied to the manager's skin.
            RefreshFonts(control.Manager);
        }

        /// <summary>
        /// Обновляет шрифты
        /// </summary>
        public static void RefreshFonts(Manager manager)
        {
            // Every listed font key must exist in the manager's skin; a missing key makes the
            // indexer throw. Requires GameConfig.CurrentConfig to be set.
            var fontsSettings = GameConfig.CurrentConfig.GUIPrefabs.FontsSettings;
            manager.Skin.Fonts["Custom.Font.Title"].Resource.Spacing = fontsSettings.FontTitleSpacing;
            manager.Skin.Fonts["Custom.Font.Button"].Resource.Spacing = fontsSettings.FontButtonSpacing;
            manager.Skin.Fonts["Custom.Font.TextBox"].Resource.Spacing = fontsSettings.FontTextBoxSpacing;
            manager.Skin.Fonts["Custom.Font.Label.Base"].Resource.Spacing = fontsSettings.FontLabelBaseSpacing;
            manager.Skin.Fonts["Custom.Font.Label.Victory"].Resource.Spacing = fontsSettings.FontLabelVictorySpacing;
            manager.Skin.Fonts["Custom.Font.Label.Welcome"].Resource.Spacing = fontsSettings.FontLabelWelcomeSpacing;
            manager.Skin.Fonts["Custom.Font.Label.Welcome.Click"].Resource.Spacing = fontsSettings.FontLabelWelcomeClickSpacing;
            manager.Skin.Fonts["Custom.Font.Label.Summary"].Resource.Spacing = fontsSettings.FontLabelSummarySpacing;
            manager.Skin.Fonts["Custom.Font.Tab"].Resource.Spacing = fontsSettings.FontTabSpacing;
            manager.Skin.Fonts["Custom.Font.Timer"].Resource.Spacing = fontsSettings.FontTimerSpacing;
            manager.Skin.Fonts["Custom.Font.SlotsPrice"].Resource.Spacing = fontsSettings.FontSlotsPriceSpacing;
            manager.Skin.Fonts["Custom.Font.SlotsLevel"].Resource.Spacing = fontsSettings.FontSlotsLevelSpacing;
        }
    }
}

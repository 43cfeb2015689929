/*
 * Shows a congratulations window with a single OK button that leads back to the main menu. The
 * constructor builds the window and its controls and then hides them. Enter resets the state and
 * shows them with fresh skins. The OK handler resets the gameplay screen and records MainMenu as
 * the target, and GetTransition turns that state into the next screen by name.
 */
namespace MonsterShooter.Screens
{
    using System;
    using EngineCore.Common;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using MonsterShooter.Gameplay.Common;
    using Microsoft.Xna.Framework;
    using MonsterShooter.Input;
    using TomShane.Neoforce.Controls;
    using GameScreen = Oops.Xna.Framework.GameState.GameScreen;
    using Manager = TomShane.Neoforce.Controls.Manager;
    using Label = TomShane.Neoforce.Controls.Label;

    internal class CongratulationScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// Member names double as screen keys: GetTransition looks up the screen named by
        /// state.ToString(), so None means stay and MainMenu must match a registered screen.
        /// </summary>
        private enum CongratulationMenuState
        {
            None,
            MainMenu
        }

        private CongratulationMenuState state;

        // Главное окно
        private Manager manager;
        private Window window;

        // Размеры элементов
        // ReSharper disable NotAccessedField.Local
        private int windowWidth = 480;
        private int windowHeight = 350;
        private int descriptionLabelHeight = 220;
        private int descriptionLabelWidthSpacing = 30;
        private int descriptionLabelTop = 35;
        private int buttonsWidth = 150;
        private int buttonsHeight = 30;
        private int buttonsBottom = 30;
        // ReSharper restore NotAccessedField.Local

        private Label descriptionLabel;
        private SoundButton okButton;
        #endregion

        #region Initialization
        public CongratulationScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "Congratulation")
        {
            manager = game.Manager;

            // Fixed-size window pinned at the screen centre that cannot be moved, resized or
            // closed from its title bar, so OK is the only way out.
            window = new Window(manager);
            window.Init();
            window.Width = windowWidth;
            window.Height = windowHeight;
            window.Center();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("CongratulationsWindowTitle");
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            manager.Add(window);

            descriptionLabel = new Label(manager);
            descriptionLabel.Init();
            descriptionLabel.Parent = window;
            descriptionLabel.Alignment = Alignment.TopCenter;
            descriptionLabel.Width = window.Width - (descriptionLabelWidthSpacing * 2);
            descriptionLabel.Height = descriptionLabelHeight;
            descriptionLabel.Top = descriptionLabelTop;
            // Centred on the window's client area and then moved 30 pixels left. The width leaves
            // 30 pixels on each side of the 480-pixel window, giving 420.
            descriptionLabel.Left = (descriptionLabel.Parent.ClientWidth / 2) - (descriptionLabel.Width / 2) - 30;
            descriptionLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("CongratulationsWindowText");

            okButton = new SoundButton(manager, resourceManager);
            okButton.Init();
            okButton.Parent = window;
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            okButton.Left = (okButton.Parent.ClientWidth / 2) - (okButton.Width / 2) - 30;
            // The button's bottom edge sits 30 pixels above the client area's bottom: with a
            // client height H, the top is H − 60.
            okButton.Top = okButton.Parent.ClientHeight - buttonsBottom - buttonsHeight;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Click += okButtonClick;

            // Everything starts hidden; only Enter makes the window visible.
            HideAllControls();
        }
        #endregion

        #region Control Methods

        private void RefreshAllControlsSkins()
        {
            // Called from ShowAllControls on each entry, so the custom window, label and orange
            // button skins are applied every time the screen is shown.
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(descriptionLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(okButton, manager.Skin.Controls["Custom.Button.Orange"]);
        }

        private void ShowAllControls()
        {
            window.Visible = true;
            window.Focused = true;
            Visible = true;

            RefreshAllControlsSkins();
        }

        private void HideAllControls()
        {
            window.Visible = false;
            Visible = false;
        }

        #endregion

        #region Functional
        private void okButtonClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            // The gameplay screen is hidden and reset and the toolbar's in-game flag is cleared
            // before the state changes, so the main menu is reached with no game in progress.
            GameStateService.Screens["GamePlay"].Visible = false;
            ((GamePlayScreen)GameStateService.Screens["GamePlay"]).Reset();
            GameConfig.CurrentConfig.GameToolbar.IsInGame = false;
            state = CongratulationMenuState.MainMenu;
            this.HideAllControls();
        }
        #endregion

        #region Menu Overloads
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Resetting to None on each entry keeps a MainMenu state left from a previous visit
            // from triggering an immediate transition.
            state = CongratulationMenuState.None;
            ShowAllControls();
            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // Only a non-None state changes newScreen; the method returns true either way.
            if (state != CongratulationMenuState.None)
                newScreen = GameStateService.Screens[state.ToString()];
            return true;
        }
        #endregion
    }
}

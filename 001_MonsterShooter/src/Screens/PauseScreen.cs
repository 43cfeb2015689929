/*
 * Builds a pause overlay: a fixed, non-movable window with five sound buttons is created once in
 * the constructor and stays hidden until Enter shows it. Each button click records a destination
 * in state and hides the window. GetTransition, polled while this screen is current, looks up the
 * screen registered under that destination's name and hands it back through newScreen. Escape acts
 * like Resume. Main Menu and Retry also reset the gameplay screen, fetched under the "GamePlay"
 * key.
 */
namespace MonsterShooter.Screens {

    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Oops.Xna.Framework.GameState;
    using TomShane.Neoforce.Controls;
    using MonsterShooter.Input;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using MonsterShooter.Gameplay.Common;
    using Microsoft.Xna.Framework.Audio;

    internal class PauseScreen : GameScreen {

        /// <summary>
        /// Member names double as keys into GameStateService.Screens through ToString(), so each
        /// one other than None must match a registered screen's name. None means no choice yet, and
        /// GetTransition leaves newScreen untouched for it.
        /// </summary>
        private enum PauseMenuState { None, GamePlay, Shop, Settings, MainMenu, ChooseUnits };

        /// <summary>
        /// Written by the click handlers and cleared back to None in Enter.
        /// </summary>
        private PauseMenuState state;

        private Manager manager;
        private Window window;

        private SoundButton resumeButton;
        private SoundButton shopButton;
        private SoundButton settingsButton;
        private SoundButton mainMenuButton;
        private SoundButton retryButton;

        /// <summary>
        /// Sizes in pixels. Button positions are relative to the window because each button's
        /// Parent is the window. The buttons form two 150-wide columns: the left one spans 80 to
        /// 230 and the right one 290 to 440 inside the 600-wide window. Rows sit at 60 and 120, and
        /// Resume sits alone at top 190, spanning 190 to 340.
        /// </summary>
        private int pauseWindowWidth = 600;
        private int pauseWindowHeight = 300;

        private int buttonsWidth = 150;
        private int buttonsHeight = 30;

        private int resumeButtonTop = 190;
        private int resumeButtonLeft = 190;

        private int mainMenuButtonTop = 120;
        private int mainMenuButtonLeft = 290;

        private int settingsButtonTop = 120;
        private int settingsButtonLeft = 80;

        private int shopButtonTop = 60;
        private int shopButtonLeft = 80;

        private int retryButtonTop = 60;
        private int retryButtonLeft = 290;

        public PauseScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "Pause") {

            manager = game.Manager;

            // Main window
            window = new Window(manager);
            window.Init();
            {
                window.Text = LocalizationManager.CurrentLocalization.GetStringById("PauseWindowTitle");
                window.Width = pauseWindowWidth;
                window.Height = pauseWindowHeight;
                // Comes after Width and Height are set, so centering uses the final size.
                window.Center();
                window.Visible = true;

                window.Movable = false;
                window.Resizable = false;
                window.StayOnTop = true;

                window.CloseButtonVisible = false;
                window.IconVisible = false;
            }
            // Only the window is added to the manager; the buttons are attached through their
            // Parent.
            manager.Add(window);

            // Resume game button
            resumeButton = new SoundButton(manager, resourceManager);
            resumeButton.Init();
            {
                resumeButton.Parent = window;

                resumeButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ResumeButtonText");
                resumeButton.Width = buttonsWidth;
                resumeButton.Height = buttonsHeight;

                resumeButton.Top = resumeButtonTop;
                resumeButton.Left = resumeButtonLeft;

                resumeButton.Click += resumeButtonClick;
            }

            // Shop button
            shopButton = new SoundButton(manager, resourceManager);
            shopButton.Init();
            {
                shopButton.Parent = window;

                shopButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ShopButtonText");
                shopButton.Width = buttonsWidth;
                shopButton.Height = buttonsHeight;

                shopButton.Top = shopButtonTop;
                shopButton.Left = shopButtonLeft;

                shopButton.Click += shopButtonClick;
            }

            // Settings button
            settingsButton = new SoundButton(manager, resourceManager);
            settingsButton.Init();
            {
                settingsButton.Parent = window;

                settingsButton.Text = LocalizationManager.CurrentLocalization.GetStringById("SettingsButtonText");
                settingsButton.Width = buttonsWidth;
                settingsButton.Height = buttonsHeight;

                settingsButton.Top = settingsButtonTop;
                settingsButton.Left = settingsButtonLeft;

                settingsButton.Click += settingsButtonClick;
            }

            // Main menu button
            mainMenuButton = new SoundButton(manager, resourceManager);
            mainMenuButton.Init();
            {
                mainMenuButton.Parent = window;

                mainMenuButton.Text = LocalizationManager.CurrentLocalization.GetStringById("MainMenuButtonText");
                mainMenuButton.Width = buttonsWidth;
                mainMenuButton.Height = buttonsHeight;

                mainMenuButton.Top = mainMenuButtonTop;
                mainMenuButton.Left = mainMenuButtonLeft;

                mainMenuButton.Click += mainMenuButtonClick;
            }

            // Retry button
            retryButton = new SoundButton(manager, resourceManager);
            retryButton.Init();
            {
                retryButton.Parent = window;

                retryButton.Text = LocalizationManager.CurrentLocalization.GetStringById("RetryButtonText");
                retryButton.Width = buttonsWidth;
                retryButton.Height = buttonsHeight;

                retryButton.Top = retryButtonTop;
                retryButton.Left = retryButtonLeft;

                retryButton.Click += retryButtonClick;
            }

            // Initially hide all controls
            HideAllControls();
        }

        /// <summary>
        /// Re-applied on every show rather than once at construction. Each named skin entry must
        /// exist in manager.Skin.Controls.
        /// </summary>
        private void RefreshAllControlsSkins() {
            Helper.SetSkin(resumeButton, manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(shopButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(settingsButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(mainMenuButton, manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(retryButton, manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);
        }

        private void ShowAllControls() {
            window.Visible = true;
            window.Focused = true;
            this.Visible = true;

            RefreshAllControlsSkins();
        }

        private void HideAllControls() {
            window.Visible = false;
            this.Visible = false;
        }

        private void mainMenuButtonClick(object sender, EventArgs e) {
            // Tells the toolbar the game is no longer in progress before leaving for the main
            // menu.
            GameConfig.CurrentConfig.GameToolbar.IsInGame = false;
            state = PauseMenuState.MainMenu;
            HideAllControls();

            // The "as" cast yields null if the screen registered as "GamePlay" is not a
            // GamePlayScreen. GetTransition resets this screen again when it sees the MainMenu
            // state.
            GamePlayScreen gameScreen = GameStateService.Screens[PauseMenuState.GamePlay.ToString()] as GamePlayScreen;
            gameScreen.Reset();
            gameScreen.Visible = false;
        }

        private void settingsButtonClick(object sender, EventArgs e) {
            state = PauseMenuState.Settings;
            HideAllControls();
        }

        private void resumeButtonClick(object sender, EventArgs e) {
            state = PauseMenuState.GamePlay;
            HideAllControls();
        }

        private void shopButtonClick(object sender, EventArgs e) {
            state = PauseMenuState.Shop;
            HideAllControls();
        }

        /// <summary>
        /// Sends the player either straight back into play or to unit selection.
        /// </summary>
        private void retryButtonClick(object sender, EventArgs e) {
            GameConfig gameConfig = GameConfig.CurrentConfig;
            // Only the first level (index 0) with a PlayCount of 0 restarts directly. For example,
            // index 0 with PlayCount 0 goes to GamePlay after a Reset, while index 0 with
            // PlayCount 2, or any later level, goes to ChooseUnits.
            if ((gameConfig.CurrentLevelIndex == 0)
                && (gameConfig.GameLevelsDescriptions[gameConfig.CurrentLevelIndex].PlayCount == 0)) {

                Visible = false;
                state = PauseMenuState.GamePlay;

                GamePlayScreen gameScreen = GameStateService.Screens[PauseMenuState.GamePlay.ToString()] as GamePlayScreen;
                gameScreen.Reset();
            }
            else {
                // The level is not reset on this branch; only the destination changes.
                state = PauseMenuState.ChooseUnits;
            }

            HideAllControls();
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen) {
            // Clearing state keeps a choice left over from the previous visit from firing a
            // transition the moment the screen reappears.
            state = PauseMenuState.None;
            ShowAllControls();

            // Because the parameter is passed by ref, this clears the caller's variable and also
            // means base.Enter receives null.
            previousScreen = null;

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen) {
            // While another screen is current, this returns at once without reading input or
            // state.
            if (GameStateService.CurrentScreen != this) {
                return true;
            }

            if (InputService.IsKeyPressed(Keys.Escape) && GameStateService.CurrentScreen == this) {
                // Escape is routed through the Resume handler, so it sets state to GamePlay and
                // hides the window exactly as a click would.
                resumeButtonClick(null, null);
            }

            if (state != PauseMenuState.None) {
                // The destination is found by name: for example, state Shop looks up
                // Screens["Shop"].
                newScreen = GameStateService.Screens[state.ToString()];

                if (state == PauseMenuState.MainMenu) {
                    var screen = GameStateService.Screens[PauseMenuState.GamePlay.ToString()] as GamePlayScreen;
                    screen.Reset();
                }
            }

            // True is returned on every path. A choice and no choice differ only in whether
            // newScreen was assigned.
            return true;
        }
    }
}

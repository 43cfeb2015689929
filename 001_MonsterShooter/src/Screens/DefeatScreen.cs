namespace MonsterShooter.Screens
{
    using EngineCore.Common;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using Gameplay.Common;
    using Input;
    using Microsoft.Xna.Framework;
    using Oops.Xna.Framework.GameState;
    using System;
    using TomShane.Neoforce.Controls;
    using EventArgs = TomShane.Neoforce.Controls.EventArgs;
    using EventHandler = TomShane.Neoforce.Controls.EventHandler;

    /// <summary>
    /// Defines state of death menu.
    /// </summary>
    internal class DefeatScreen : GameScreen
    {
        /// <summary>
        /// Player death menu state.
        /// </summary>
        private DefeatMenuState state;

        /// <summary>
        /// Control manager.
        /// </summary>
        private Manager manager;

        /// <summary>
        /// Player death window.
        /// </summary>
        private Window window;

        /// <summary>
        /// Death label.
        /// </summary>
        private Label defeatLabel;

        /// <summary>
        /// Shop button.
        /// </summary>
        private SoundButton shopButton;

        /// <summary>
        /// Retry button.
        /// </summary>
        private SoundButton retryButton;

        /// <summary>
        /// Continue button.
        /// </summary>
        private SoundButton continueButton;

        /// <summary>
        /// Represent defeat window width.
        /// </summary>
        private int defeatWindowWidth = 600;

        /// <summary>
        /// Represents defeat window height.
        /// </summary>
        private int defeatWindowHeight = 300;

        /// <summary>
        /// Represents defeatLabel width spacing from defeatWindow.
        /// </summary>
        private int defeatLabelWidthSpacing = 20;       

        /// <summary>
        /// Represents defeatLabel height spacing from defeatWindow.
        /// </summary>
        private int defeatLabelHeightSpacing = 20;

        /// <summary>
        /// Represents defeatLabel height.
        /// </summary>
        private int defeatLabelHeight = 200;        

        /// <summary>
        /// Represents width of shopButton.
        /// </summary>
        private int shopButtonWidth = 150;

        /// <summary>
        /// Represents height of shopButton.
        /// </summary>
        private int shopButtonHeight = 30;

        /// <summary>
        /// Represents topvalue of shopButton.
        /// </summary>
        private int shopButtonTop = 210;
        
        /// <summary>
        /// Represents leftvalue of shopButton.
        /// </summary>
        private int shopButtonLeft = 20;

        /// <summary>
        /// Represents width of retryButton.
        /// </summary>
        private int retryButtonWidth = 150;

        /// <summary>
        /// Represents height of retryButton.
        /// </summary>
        private int retryButtonHeight = 30;

        /// <summary>
        /// Represents topvalue of retryButton.
        /// </summary>
        private int retryButtonTop = 210;
               
        /// <summary>
        /// Represents leftvalue of retryButton.
        /// </summary>        
        private int retryButtonLeft = 196;

        /// <summary>
        /// Represents continue button width.
        /// </summary>
        private int continueButtonWidth = 150;

        /// <summary>
        /// Represents continue button height.
        /// </summary>
        private int continueButtonHeight = 30;

        /// <summary>
        /// Represents continue button top.
        /// </summary>
        private int continueButtonTop = 210;

        /// <summary>
        /// Represents continue button left.
        /// </summary>        
        private int continueButtonLeft = 370;

        /// <summary>
        /// Initializes a new instance of the DefeatScreen class.
        /// </summary>
        public DefeatScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "Defeat")
        {
            // The screen shares the game's control manager, so every control built here lives in
            // the same manager as the other screens and must be hidden while this screen is
            // inactive.
            manager = game.Manager;

            // The window is built and shown here only for layout; HideAllControls at the end of
            // the constructor keeps it hidden until Enter runs.
            window = new Window(manager);
            window.Init();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("DefeatWindowTitle");
            window.Width = defeatWindowWidth;
            window.Height = defeatWindowHeight;
            // Center uses the width and height set just above, so those two assignments must stay
            // before this call.
            window.Center();
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;

            // Only the window is added to the manager; the label and buttons join it through their
            // Parent property.
            manager.Add(window);

            defeatLabel = new Label(manager);
            defeatLabel.Init();
            defeatLabel.Parent = window;
            defeatLabel.Alignment = Alignment.MiddleCenter;
            // The label spans the window minus the spacing on both sides: 600 - 20 * 2 = 560.
            defeatLabel.Width = defeatWindowWidth - defeatLabelWidthSpacing * 2;
            defeatLabel.Height = defeatLabelHeight;
            // The label's left edge is the spacing minus 30, which is 20 - 30 = -10.
            defeatLabel.Left = defeatLabelWidthSpacing - 30;
            defeatLabel.Top = defeatLabelHeightSpacing;
            defeatLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("DefeatLabelText");
                       
            shopButton = new SoundButton(manager, resourceManager);
            shopButton.Init();
            shopButton.Parent = window;
            shopButton.Width = shopButtonWidth;        
            shopButton.Height = shopButtonHeight;
            shopButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ShopButtonText");
            // All three buttons share top 210, just below the label, which runs from top 20 for
            // 200 pixels.
            shopButton.Top = shopButtonTop;
            shopButton.Left = shopButtonLeft;
            shopButton.Click += new EventHandler(shopButtonClick);

            retryButton = new SoundButton(manager, resourceManager);
            retryButton.Init();
            retryButton.Parent = window;
            retryButton.Width = retryButtonWidth;
            retryButton.Height = retryButtonHeight;
            retryButton.Text = LocalizationManager.CurrentLocalization.GetStringById("RetryButtonText");
            retryButton.Top = retryButtonTop;
            // The buttons are 150 wide and start at left 20, 196 and 370, so the gaps between them
            // are 26 and 24 pixels.
            retryButton.Left = retryButtonLeft;
            retryButton.Click += new EventHandler(retryButtonClick);

            continueButton = new SoundButton(manager, resourceManager);
            continueButton.Init();
            continueButton.Parent = window;
            continueButton.Width = continueButtonWidth;
            continueButton.Height = continueButtonHeight;
            continueButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ContinueButtonText");
            continueButton.Top = continueButtonTop;
            continueButton.Left = continueButtonLeft;
            continueButton.Click += new EventHandler(continueButtonClick);
            
            // The dialog stays hidden after construction; Enter is the only place that shows it.
            HideAllControls();
        }

        /// <summary>
        /// Refresh all control skins from manager controls.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            // Skins are applied again on every show, not just once at construction, so the lookups
            // by name must find these entries in the manager's skin whenever the screen is
            // entered.
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(shopButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(retryButton, manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(continueButton, manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(defeatLabel, manager.Skin.Controls["Custom.Label.Base"]);
        }

        /// <summary>
        /// Shows All controls.
        /// </summary>
        private void ShowAllControls()
        {
            window.Visible = true;
            window.Focused = true;
            Visible = true;

            RefreshAllControlsSkins();
        }

        /// <summary>
        /// Hides All controls.
        /// </summary>
        private void HideAllControls()
        {
            window.Visible = false;
            Visible = false;
        }

        /// <summary>
        /// Handles the continue button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void continueButtonClick(object sender, EventArgs e)
        {
            // The gameplay screen is hidden and reset before returning to the map, so the failed
            // level does not stay drawn or keep its state behind the map.
            GameStateService.Screens["GamePlay"].Visible = false;
            (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
            // This clears the toolbar's in-game flag because the player is leaving the level for
            // the map.
            GameConfig.CurrentConfig.GameToolbar.IsInGame = false;       
            state = DefeatMenuState.Map;
            HideAllControls();
        }

        /// <summary>
        /// Handles the retry button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void retryButtonClick(object sender, EventArgs e)
        {
            GameConfig config = GameConfig.CurrentConfig;
            // Only the very first level, when its play count is still zero, skips unit selection
            // and restarts gameplay directly. Any other level goes through the choose-units screen
            // first.
            if (config.CurrentLevelIndex == 0 && config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount == 0)
            {
                Visible = false;
                // The gameplay screen is reset here because it is entered again directly, with no
                // screen in between to prepare it.
                state = DefeatMenuState.GamePlay;
                (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
            }
            else
            {
                state = DefeatMenuState.ChooseUnits;
            }

            // Every handler sets state and hides the dialog; the actual screen switch happens
            // later in GetTransition.
            HideAllControls();
        }

        /// <summary>
        /// Handles the shop button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void shopButtonClick(object sender, EventArgs e)
        {
            state = DefeatMenuState.Shop;
            HideAllControls();
        }

        /// <summary>
        /// Enters the current screen.
        /// 
        /// This method is called by the <c>GameStateService</c> by binding 
        /// with the Action object when a transition is made to another screen. 
        /// </summary>
        /// <param name="gameTime">A <see cref="GameTime"/> instance.</param>
        /// <param name="previousScreen">Reference to the previous screen.</param>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Resetting to None on entry keeps a choice left over from the last visit from forcing
            // an immediate transition.
            state = DefeatMenuState.None;
            
            ShowAllControls();

            // Clearing previousScreen before the base call passes null on as the previous screen
            // instead of the screen the player came from.
            previousScreen = null;

            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Event handler for transition event for this screen.
        /// 
        /// Please see the <see cref="GameScreenEvent"/> class implementation 
        /// for details about how this method behaves.
        /// </summary>
        /// <param name="gameTime">
        /// A <see cref="GameTime"/> instance.
        /// </param>
        /// <param name="newScreen">
        /// Reference to the new screen transitioning to 
        /// if this method returns false.
        /// </param>
        /// <returns>
        /// True to continue with the transition, false to abort the transition.
        /// </returns>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // While no button has been clicked, newScreen is left untouched.
            if (state != DefeatMenuState.None)
            {
                // The enum member names double as screen keys: ChooseUnits, GamePlay, Shop and Map
                // must match the names the screens are registered under.
                newScreen = base.GameStateService.Screens[state.ToString()];
            }
        
            return true;
        }

        /// <summary>
        /// Represents player death menu state.
        /// </summary>
        private enum DefeatMenuState
        {
            /// <summary>
            /// No state.
            /// </summary>
            None,

            /// <summary>
            /// Choose units screen.
            /// </summary>
            ChooseUnits,

            /// <summary>
            /// Gameplay Screen.
            /// </summary>
            GamePlay,

            /// <summary>
            /// Shop screen.
            /// </summary>
            Shop,

            /// <summary>
            /// Map screen.
            /// </summary>
            Map
        }
    }
}

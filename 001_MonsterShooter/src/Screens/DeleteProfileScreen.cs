namespace MonsterShooter.Screens
{
    using EngineCore.Common;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using Gameplay.Common;
    using Input;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Input;
    using Oops.Xna.Framework.GameState;
    using System;
    using TomShane.Neoforce.Controls;
    using EventArgs = TomShane.Neoforce.Controls.EventArgs;
    using EventHandler = TomShane.Neoforce.Controls.EventHandler;

    /// <summary>
    /// Defines state of Delete profile menu.
    /// </summary>
    internal class DeleteProfileScreen : GameScreen
    {
        /// <summary>
        /// Delete profile state.
        /// </summary>
        private DeleteProfileMenuState state;

        /// <summary>
        /// Control manager.
        /// </summary>
        private Manager manager;

        /// <summary>
        /// Delete profile window.
        /// </summary>
        private Window window;

        /// <summary>
        /// Ok button.
        /// </summary>
        private SoundButton okButton;

        /// <summary>
        /// Cancel button.
        /// </summary>
        private SoundButton cancelButton;

        /// <summary>
        /// Delete profile description label.
        /// </summary>
        private Label descriptionLabel;

        /// <summary>
        /// Delete profile window width value.
        /// </summary>
        private int deleteProfileWindowWidth = 500;

        /// <summary>
        /// Delete profile window height value.
        /// </summary>
        private int deleteProfileWindowHeight = 200;

        /// <summary>
        /// Buttons bottom value.
        /// </summary>
        private int buttonBottom = 30;        

        /// <summary>
        /// Buttons width value.
        /// </summary>
        private int buttonsWidth = 150;

        /// <summary>
        /// Buttons height value.
        /// </summary>
        private int buttonsHeight = 30;

        /// <summary>
        /// Buttons left value.
        /// </summary>
        private int buttonsLeft = 30;

        /// <summary>
        /// Buttons right value.
        /// </summary>
        private int buttonsRight = 76;

        /// <summary>
        /// Initializes a new instance of the DeleteProfileScreen class.
        /// </summary>
        public DeleteProfileScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "DeleteProfile")
        {
            manager = game.Manager;

            // The profile dialog is built once and reused; Enter shows it again for each deletion.
            window = new Window(manager);
            window.Init();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("DeleteProfileWindowTitle");
            window.Width = deleteProfileWindowWidth;
            window.Height = deleteProfileWindowHeight;
            window.Center();
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            window.Shadow = false;
            manager.Add(window);

            descriptionLabel = new Label(manager);
            descriptionLabel.Init();
            descriptionLabel.Parent = window;
            descriptionLabel.Width = 300;
            descriptionLabel.Height = 30;
            descriptionLabel.Top = 50;
            descriptionLabel.Left = 73;
            descriptionLabel.Alignment = Alignment.MiddleCenter;
            descriptionLabel.Passive = true;
            descriptionLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("DeleteProfileDescriptionLabel");
            
            okButton = new SoundButton(manager, resourceManager);
            okButton.Init();
            okButton.Parent = window;
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            // The button's position depends on the window's client size, so the window width and
            // height must be set before this line. The button sits 30 above the client bottom edge
            // and 76 in from the right edge.
            okButton.Top = okButton.Parent.ClientHeight - buttonBottom - buttonsHeight;
            okButton.Left = okButton.Parent.ClientWidth - buttonsRight - buttonsWidth;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Click += new EventHandler(okButton_Click);

            cancelButton = new SoundButton(manager, resourceManager);
            cancelButton.Init();
            cancelButton.Parent = window;
            cancelButton.Width = buttonsWidth;
            cancelButton.Height = buttonsHeight;
            // The cancel button reuses the OK button's parent window to compute its top, which
            // keeps both buttons on the same row.
            cancelButton.Top = okButton.Parent.ClientHeight - buttonBottom - buttonsHeight;
            cancelButton.Left = buttonsLeft;
            cancelButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CancelButtonText");
            cancelButton.Click += new EventHandler(cancelButton_Click);
            HideAllControls();
        }

        /// <summary>
        /// Refresh all control skins from manager controls.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(descriptionLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(okButton, manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(cancelButton, manager.Skin.Controls["Custom.Button.Blue"]);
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
        /// Handles the cancel button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            HideAllControls();
            state = DeleteProfileMenuState.ManageProfiles;
        }

        /// <summary>
        /// Handles the ok button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void okButton_Click(object sender, EventArgs e)
        {
            GameConfig config = GameConfig.CurrentConfig;

            // The profile to delete comes from the selection on the manage-profiles screen, so
            // that screen must be registered under "ManageProfiles".
            string profileToRemove = (GameStateService.Screens["ManageProfiles"] as ManageProfilesScreen).SelectedProfile;

            // When the active profile is being deleted, it is saved first, and after the deletion
            // the first remaining profile is loaded in its place. The manage-profiles screen never
            // deletes the last profile, so one remains.
            bool removesCurrent = profileToRemove == config.CurrentProfile.Name;
            if (removesCurrent)
            {
                config.SaveProfile();
            }

            config.ProfileManager.DeleteProfile(profileToRemove);
            if (removesCurrent)
            {
                config.LoadProfile(config.ProfileManager.Profiles[0]);
            } 

            // The selection moves to the first remaining profile, so the manage-profiles screen
            // does not keep pointing at the removed name.
            (GameStateService.Screens["ManageProfiles"] as ManageProfilesScreen).SelectedProfile = config.ProfileManager.Profiles[0].Name;
            HideAllControls();
            state = DeleteProfileMenuState.ManageProfiles;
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
            state = DeleteProfileMenuState.None;
            
            ShowAllControls();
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
            // Enter and Escape act as OK and Cancel, but only while this screen is current, so key
            // presses meant for other screens do not trigger them.
            if (InputService.IsKeyPressed(Keys.Enter) && GameStateService.CurrentScreen == this)
            {
                // The handlers get a null event argument here because they never read it.
                okButton_Click(this, null);
            }

            if (InputService.IsKeyPressed(Keys.Escape) && GameStateService.CurrentScreen == this)
            {
                cancelButton_Click(this, null);
            }

            if (state != DeleteProfileMenuState.None)
            {
                // The state name must match a registered screen key; ManageProfiles is the only
                // target.
                newScreen = base.GameStateService.Screens[state.ToString()];
            }
        
            return true;
        }

        /// <summary>
        /// Represents player Delete profile menu state.
        /// </summary>
        private enum DeleteProfileMenuState
        {
            /// <summary>
            /// No state.
            /// </summary>
            None,

            /// <summary>
            /// Manage profiles.
            /// </summary>
            ManageProfiles
        }
    }
}

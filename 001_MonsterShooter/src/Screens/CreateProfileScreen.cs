/*
 * Lets the player type a name and create a new profile, with a second window for errors such as a
 * duplicate name or trying to leave without any profile. The constructor builds both windows
 * hidden. Enter resets the state and shows the main window with the text box focused. The button
 * handlers, also reached through the Enter and Escape keys in GetTransition, either open the error
 * window or set a target state, and GetTransition then switches to the screen whose name matches
 * that state.
 */
namespace MonsterShooter.Screens
{
    using System;
    using EngineCore.Common;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using MonsterShooter.Gameplay.Common.Profiles;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using MonsterShooter.Gameplay.Common;
    using MonsterShooter.Input;
    using TomShane.Neoforce.Controls;
    using EventArgs = TomShane.Neoforce.Controls.EventArgs;
    using GameScreen = Oops.Xna.Framework.GameState.GameScreen;
    using Manager = TomShane.Neoforce.Controls.Manager;
    using Component = TomShane.Neoforce.Controls.Component;
    using Control = TomShane.Neoforce.Controls.Control;
    using Label = TomShane.Neoforce.Controls.Label;

    internal class CreateProfileScreen : GameScreen
    {
        #region Fields

        /// <summary>
        /// None keeps this screen. GetTransition uses the other names as screen keys through
        /// ToString(), so they must match registered screens.
        /// </summary>
        private enum CreateProfileMenuState
        {
            None,
            ManageProfiles,
            MainMenu,
        }

        /// <summary>
        /// Written by the cancel and OK handlers and read by GetTransition; Enter resets it to
        /// None.
        /// </summary>
        private CreateProfileMenuState state;

        // Главное окно
        private Manager m_manager;
        private Window mainWindow;
        private TextBox textBox;
        private SoundButton okButton;
        private SoundButton cancelButton;
        private Label descriptionLabel;

        private Window errorWindow;
        private Label errorLabel;
        private Button okErrorButton;

        #region Layout Info

        // ReSharper disable NotAccessedField.Local
        private int errorWindowWidth = 500;
        private int errorWindowHeight = 160;
        private int errorLabelHeight = 150;
        private int errorLabelTop = -40;
        private int errorLabelWidthSpacing = 10;
        private int errorButtonBottom = 20;
        private int createProfileWindowWidth = 500;
        private int createProfileWindowHeight = 220;
        private int buttonBottom = 30;
        private int buttonsWidth = 150;
        private int buttonsHeight = 30;
        private int buttonsLeft = 30;
        private int buttonsRight = 76;
        // ReSharper restore NotAccessedField.Local
        #endregion

        #endregion

        #region Initialization

        public CreateProfileScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "CreateProfile")
        {
            m_manager = game.Manager;

            mainWindow = new Window(m_manager);
            mainWindow.Init();
            mainWindow.Text = LocalizationManager.CurrentLocalization.GetStringById("CreateProfileWindowTitle");
            mainWindow.Width = createProfileWindowWidth;
            mainWindow.Height = createProfileWindowHeight;
            mainWindow.Center();
            mainWindow.Visible = true;
            mainWindow.Movable = false;
            mainWindow.Resizable = false;
            mainWindow.StayOnTop = true;
            mainWindow.CloseButtonVisible = false;
            mainWindow.IconVisible = false;
            mainWindow.Shadow = false;
            m_manager.Add(mainWindow);

            descriptionLabel = new Label(m_manager);
            descriptionLabel.Init();
            descriptionLabel.Parent = mainWindow;
            descriptionLabel.Width = 300;
            descriptionLabel.Height = 30;
            descriptionLabel.Top = 35;
            descriptionLabel.Left = 73;
            descriptionLabel.Alignment = Alignment.TopCenter;
            descriptionLabel.Passive = true;
            descriptionLabel.Text =
                LocalizationManager.CurrentLocalization.GetStringById("CreateProfileDescriptionLabel");

            textBox = new TextBox(m_manager);
            textBox.Init();
            textBox.Parent = mainWindow;
            // The text box runs from 30 pixels in on the left to 76 pixels short of the client
            // right edge; with a client width W it is W − 106 wide.
            textBox.Width = textBox.Parent.ClientWidth - buttonsLeft - buttonsRight;
            textBox.Height = 30;
            textBox.Left = buttonsLeft;
            textBox.Top = 70;
            textBox.Mode = TextBoxMode.Text;
            textBox.AutoSelection = false;
            textBox.KeyDown += textBox_KeyDown;

            okButton = new SoundButton(m_manager, resourceManager);
            okButton.Init();
            okButton.Parent = mainWindow;
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            okButton.Top = okButton.Parent.ClientHeight - buttonBottom - buttonsHeight;
            // Right-aligned with the text box: left is W − 76 − 150, so the right edge is W − 76,
            // the same as the text box's. The cancel button below shares the text box's left edge
            // of 30.
            okButton.Left = okButton.Parent.ClientWidth - buttonsRight - buttonsWidth;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Click += okButton_Click;

            cancelButton = new SoundButton(m_manager, resourceManager);
            cancelButton.Init();
            cancelButton.Parent = mainWindow;
            cancelButton.Width = buttonsWidth;
            cancelButton.Height = buttonsHeight;
            // Measured from the OK button's parent, which is the same main window, so both buttons
            // share one row whose top is 60 pixels above the client bottom.
            cancelButton.Top = okButton.Parent.ClientHeight - buttonBottom - buttonsHeight;
            cancelButton.Left = buttonsLeft;
            cancelButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CancelButtonText");
            cancelButton.Click += cancelButton_Click;

            CreateErrorWindow(m_manager,
                resourceManager);

            // Both windows start hidden. HideErrorWindow also leaves the main window enabled and
            // fully opaque for the first ShowAllControls.
            HideAllControls();
            HideErrorWindow();
        }

        /// <summary>
        /// Создает окно с информацией об ошибках создания профиля
        /// </summary>
        private void CreateErrorWindow(Manager manager,
            ResourceManager resourceManager)
        {
            // Builds the error dialog once. Each handler that opens it replaces the label text
            // first, so the text set here is only an initial value.
            errorWindow = new Window(manager);
            errorWindow.Init();
            errorWindow.Width = errorWindowWidth;
            errorWindow.Height = errorWindowHeight;
            errorWindow.Center();
            errorWindow.Text = "";
            errorWindow.Visible = true;
            errorWindow.Movable = false;
            errorWindow.Resizable = false;
            errorWindow.StayOnTop = true;
            errorWindow.CloseButtonVisible = false;
            errorWindow.IconVisible = false;
            errorWindow.Passive = false;
            errorWindow.Shadow = false;
            manager.Add(errorWindow);

            errorLabel = new Label(manager);
            errorLabel.Init();
            errorLabel.Parent = errorWindow;
            errorLabel.StayOnTop = true;
            errorLabel.Alignment = Alignment.TopCenter;
            // The width comes from the parent's outer width, not its client width (500 − 20 =
            // 480), while the left offset centres on the client width and shifts 20 pixels left.
            errorLabel.Width = errorLabel.Parent.Width - errorLabelWidthSpacing * 2;
            errorLabel.Height = errorLabelHeight;
            // A negative top places the label 40 pixels above the top edge of the client area.
            errorLabel.Top = errorLabelTop;
            errorLabel.Left = (errorLabel.Parent.ClientWidth / 2) - (errorLabel.Width / 2) - 20;
            errorLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("SettingsInfoWindowText");

            okErrorButton = new SoundButton(manager, resourceManager);
            okErrorButton.Init();
            okErrorButton.Parent = errorWindow;
            okErrorButton.Width = buttonsWidth;
            okErrorButton.Height = buttonsHeight;
            okErrorButton.Left = (okErrorButton.Parent.ClientWidth / 2) - (okErrorButton.Width / 2) - 30;
            // The button's bottom edge sits 20 pixels above the dialog's client bottom.
            okErrorButton.Top = okErrorButton.Parent.ClientHeight - errorButtonBottom - buttonsHeight;
            okErrorButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okErrorButton.Click += okErrorButton_Click;
        }
        #endregion

        #region Control Methods

        /// <summary>
        /// Applies the named custom skins to all eight controls of both windows; ShowAllControls
        /// calls it before showing anything.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(mainWindow, m_manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(okButton, m_manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(cancelButton, m_manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(textBox, m_manager.Skin.Controls["Custom.TextBox"]);
            Helper.SetSkin(descriptionLabel, m_manager.Skin.Controls["Custom.Label.Base"]);

            Helper.SetSkin(errorWindow, m_manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(errorLabel, m_manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(okErrorButton, m_manager.Skin.Controls["Custom.Button.Blue"]);
        }

        private void ShowAllControls()
        {
            // Skins are applied before the window becomes visible. Focus then goes to the window
            // and its text box, so typing lands in the name field.
            RefreshAllControlsSkins();

            Visible = true;
            mainWindow.Visible = true;

            mainWindow.Focused = true;
            textBox.Focused = true;
        }

        private void HideAllControls()
        {
            mainWindow.Visible = false;
            Visible = false;
        }

        private void EnableAllControls()
        {
            // Re-enabling also gives focus back to the text box, which is how closing the error
            // dialog returns the cursor to the name field.
            mainWindow.Enabled = true;

            mainWindow.Focused = true;
            textBox.Focused = true;
        }

        private void DisableAllControls()
        {
            mainWindow.Enabled = false;
        }

        private void ShowErrorWindow()
        {
            // The dialog acts as modal because the main window is disabled and dimmed to alpha 30
            // of 255 while the error window takes focus.
            DisableAllControls();
            mainWindow.Alpha = 30;
            errorWindow.Visible = true;
            errorWindow.Focused = true;
        }

        private void HideErrorWindow()
        {
            EnableAllControls();
            mainWindow.Alpha = 255;
            errorWindow.Visible = false;
        }
        #endregion

        #region Functional

        /// <summary>
        /// Ограничивает длину ввода
        /// </summary>
        private void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Truncates after each key press: a 30-character text becomes its first 24 characters,
            // and text of 24 or fewer is written back unchanged.
            string value = textBox.Text;
            int length = Math.Min(24, value.Length);
            textBox.Text = value.Substring(0, length);
        }

        /// <summary>
        /// Отмена создания профиля
        /// </summary>
        private void cancelButton_Click(object sender, EventArgs e)
        {
            // With no profiles at all, cancelling is refused with an error, so the player cannot
            // leave this screen without a profile.
            if (GameConfig.CurrentConfig.ProfileManager.Profiles.Count == 0)
            {
                errorLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("CreateProfileNeedProfile");
                ShowErrorWindow();
                return;
            }
            // Clearing the field means the next visit starts empty.
            textBox.Text = "";
            HideAllControls();
            state = CreateProfileMenuState.ManageProfiles;
        }

        /// <summary>
        /// Создает профиль и переходит
        /// в главное меню
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            // Empty input is handled like cancel, with the same no-profile error first. Only the
            // exact empty string counts as empty, so a name made of spaces goes on to the
            // duplicate check.
            GameConfig gameConfig = GameConfig.CurrentConfig;

            if (textBox.Text == "")
            {
                if (gameConfig.ProfileManager.Profiles.Count == 0)
                {
                    errorLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("CreateProfileNeedProfile");
                    ShowErrorWindow();
                    return;
                }
                cancelButton_Click(sender, e);
                return;
            }

            // The duplicate check uses string.Equals, which is ordinal and case-sensitive, so a
            // name that differs only in letter case is accepted. The loop does not stop at the
            // first match, but the result is the same.
            bool isOk = true;
            // ищем есть ли такой профиль в списке
            foreach (ProfileData profile in gameConfig.ProfileManager.Profiles)
            {
                if (profile.Name.Equals(textBox.Text))
                {
                    isOk = false;
                }
            }

            if (isOk)
            {
                // выбираем созданный профиль в менеджеры профилей
                gameConfig.SaveProfile();
                // Order matters here. The current profile is saved before the new one is created
                // and loaded by name. The ManageProfiles screen is then told the new name, so its
                // selection matches the loaded profile.
                gameConfig.ProfileManager.CreateProfile(textBox.Text);
                gameConfig.LoadProfile(GameConfig.CurrentConfig.ProfileManager.GetProfileByName(textBox.Text));
                ((ManageProfilesScreen)GameStateService.Screens["ManageProfiles"]).SelectedProfile = textBox.Text;
                textBox.Text = "";

                // скрываем форму выбора профилей
                ((ManageProfilesScreen)GameStateService.Screens["ManageProfiles"]).HideAllControls();
                // Both this screen and the ManageProfiles controls are hidden because the next
                // screen is the main menu, not ManageProfiles.
                HideAllControls();
                state = CreateProfileMenuState.MainMenu;

            }
            else
            {
                // On a duplicate the text is kept, so the player can edit it.
                errorLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("CreateProfileAlreadyExistText");
                ShowErrorWindow();
            }
        }

        /// <summary>
        /// Закрывает окно с ошибкой
        /// </summary>
        private void okErrorButton_Click(object sender, EventArgs e)
        {
            HideErrorWindow();
        }
        #endregion

        #region Menu Overloads

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Cleared on each entry, so a target left from the last visit does not cause an
            // immediate transition.
            state = CreateProfileMenuState.None;

            ShowAllControls();

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // Keys are handled only while this is the current screen. Enter triggers the error
            // dialog's OK when the dialog is open and the main OK otherwise; Escape likewise
            // closes the dialog or cancels. The handlers ignore their arguments, so passing null
            // is harmless.
            if (InputService.IsKeyPressed(Keys.Enter) && GameStateService.CurrentScreen == this)
            {
                if (errorWindow.Visible)
                {
                    okErrorButton_Click(this, null);
                }
                else
                {
                    okButton_Click(this, null);
                }
            }

            // Escape is checked even if Enter already ran in the same call, so both can act in one
            // frame.
            if (InputService.IsKeyPressed(Keys.Escape) && GameStateService.CurrentScreen == this)
            {
                if (errorWindow.Visible)
                {
                    okErrorButton_Click(this, null);
                }
                else
                {
                    cancelButton_Click(this, null);
                }
            }
            // A state set by a handler called above takes effect in this same call.
            if (state != CreateProfileMenuState.None)
                newScreen = this.GameStateService.Screens[state.ToString()];
            return true;
        }
        #endregion
    }
}

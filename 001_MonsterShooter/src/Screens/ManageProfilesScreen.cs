/*
 * A modal profile-management screen. The constructor builds one fixed window with four buttons and
 * seven clickable labels, then hides it, and Enter shows it again with fresh skins and the current
 * profile list. Clicking a label selects a profile name and moves a highlight image behind it, and
 * OK saves the active profile and loads the selected one. Buttons and hotkeys only set the state
 * field; GetTransition turns any non-None state into the screen registered under that state's
 * name. Create and Delete dim and disable the window but do not hide it, and Enter restores it.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Oops.Xna.Framework.GameState;
using EngineCore.Common.Localization;
using MonsterShooter.Input;
using TomShane.Neoforce.Controls;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using EngineCore.Common.Resources;
using EngineCore.Common;
using Microsoft.Xna.Framework.Input;

namespace MonsterShooter.Screens
{
    class ManageProfilesScreen : GameScreen
    {
        /// <summary>
        /// Number of labels created and the point at which RefreshLabels disables the create
        /// button, so it is the most profiles this window can list.
        /// </summary>
        private const int maxProfilesCount = 7;

        /// <summary>
        /// The member names other than None are passed through ToString as keys into
        /// GameStateService.Screens, so renaming a member changes which screen is opened. None
        /// means stay on this screen.
        /// </summary>
        enum ManageProfilesMenuState
        {
            None = 0,
            CreateProfile,
            DeleteProfile,

            MainMenu
        }

        /// <summary>
        /// A default-constructed enum is 0, which is None.
        /// </summary>
        private ManageProfilesMenuState state = new ManageProfilesMenuState();


        #region Managing stuff

        private ResourceManager m_resourceManager;
        private Manager m_manager;

        #endregion

        // GUI
        #region GUI stuff

        private Window window;

        // Labels

        private List<Label> labels = new List<Label>();

        // Settings

        int windowWidth = 600;
        int windowHeight = 450;

        int labelsWidth = 429;
        int labelsHeight = 32;

        /// <summary>
        /// Label i sits at labelsTop + i * labelsSpacing, so the seventh label (i = 6) has Top 50 +
        /// 180 = 230.
        /// </summary>
        int labelsTop = 50;
        int labelsLeft = 52;

        int labelsSpacing = 30;

        // Buttons

        private SoundButton cancelButton;
        private SoundButton createButton;
        private SoundButton deleteButton;
        private SoundButton okButton;

        // Settings

        int buttonsWidth = 150;
        int buttonsHeight = 30;

        int buttonsSpacing = 30;

        int buttonsBottom = 30;

        int buttonsLeft  = 52;
        /// <summary>
        /// Distance of the right-hand button column from the window's right client edge; Delete and
        /// Cancel use buttonsLeft on the left side instead.
        /// </summary>
        int buttonsRight = 111;

        #endregion

        // Profiles stuff
        #region Profile properties

        public string SelectedProfile { get; set; }

        /// <summary>
        /// Passive image that RefreshLabels moves behind the label whose text equals
        /// SelectedProfile.
        /// </summary>
        private ImageBox backgroundSelected;

        #endregion



        public ManageProfilesScreen(MonsterShooterGame game, ResourceManager resourceManager)
        : base(game, "ManageProfiles")
        {
            m_manager = game.Manager;

            m_resourceManager = resourceManager;

            window = new Window(m_manager);
            window.Init();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("ManageProfilesWindowTitle");
            window.Width = windowWidth;
            window.Height = windowHeight;
            window.Center();
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            m_manager.Add(window);

            // New
            createButton = new SoundButton(m_manager, resourceManager);
            createButton.Init();
            createButton.Parent = window;
            createButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CreateProfileButtonText");
            createButton.Width = buttonsWidth;
            createButton.Height = buttonsHeight;
            // Create sits one button row plus spacing above OK: Top = ClientHeight - 30 - 30 - 30
            // - 30 = ClientHeight - 120, while OK's Top is ClientHeight - 60. Left = ClientWidth -
            // 150 - 111.
            createButton.Top = createButton.Parent.ClientHeight - buttonsBottom - buttonsHeight - buttonsSpacing - buttonsHeight;
            createButton.Left = createButton.Parent.ClientWidth - buttonsWidth - buttonsRight;
            createButton.Click += createProfileButtonClick;

            // Delete
            deleteButton = new SoundButton(m_manager, resourceManager);
            deleteButton.Init();
            deleteButton.Parent = window;
            deleteButton.Text = LocalizationManager.CurrentLocalization.GetStringById("DeleteProfileButtonText");
            deleteButton.Width = buttonsWidth;
            deleteButton.Height = buttonsHeight;
            deleteButton.Top = deleteButton.Parent.ClientHeight - buttonsBottom - buttonsHeight - buttonsSpacing - buttonsHeight;
            deleteButton.Left = buttonsLeft;
            deleteButton.Click += deleteProfileButtonClick;

            // Ok
            okButton = new SoundButton(m_manager, resourceManager);
            okButton.Init();
            okButton.Parent = window;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            okButton.Top = okButton.Parent.ClientHeight - buttonsBottom - buttonsHeight;
            okButton.Left = okButton.Parent.ClientWidth - buttonsWidth - buttonsRight;
            okButton.Click += okProfileButtonClick;

            // Cancel
            cancelButton = new SoundButton(m_manager, resourceManager);
            cancelButton.Init();
            cancelButton.Parent = window;
            cancelButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CancelButtonText");
            cancelButton.Width = buttonsWidth;
            cancelButton.Height = buttonsHeight;
            cancelButton.Top = cancelButton.Parent.ClientHeight - buttonsBottom - buttonsHeight;
            cancelButton.Left = buttonsLeft;
            cancelButton.Click += cancelProfileButtonClick;


            // The labels take the window as parent, so they are built only after it exists. The
            // window starts hidden and is shown by Enter.
            CreateLabels();
            HideAllControls();
        }



        #region Building/Refreshing GUI

        /// <summary>
        /// Builds all seven labels up front with click and double-click handlers, plus the
        /// highlight box. The closing RefreshLabels runs before SelectedProfile is set, so the
        /// highlight is not placed until a name matches.
        /// </summary>
        private void CreateLabels()
        {
            for (int i = 0; i < maxProfilesCount; ++i)
            {
                var label = new Label(m_manager);

                label.Init();
                label.Parent = window;
                label.Width = labelsWidth;
                label.Height = labelsHeight;
                label.Top = labelsTop + i * labelsSpacing;
                label.Left = labelsLeft;
                label.Alignment = Alignment.MiddleCenter;
                label.Passive = false;
                label.Click += new EventHandler(this.labelClick);
                label.DoubleClick += new EventHandler(this.labelDoubleClick);

                labels.Add(label);
            }

            // Background for selected profile
            backgroundSelected = new ImageBox(m_manager);
            backgroundSelected.Init();
            backgroundSelected.Parent = window;
            backgroundSelected.Image = GameConfig.CurrentConfig.GUIPrefabs.SelectedProfileBackground;
            backgroundSelected.SizeMode = SizeMode.Stretched;
            backgroundSelected.Passive = true;
            backgroundSelected.Height = labelsHeight;
            backgroundSelected.Width = labelsWidth;

            RefreshLabels();
        }

        /// <summary>
        /// Only the window's Enabled flag is changed; the buttons and labels are children of that
        /// window.
        /// </summary>
        private void DisableAllControls()
        {
            window.Enabled = false;
        }

        private void EnableAllControls()
        {
            window.Enabled = true;
        }

        /// <summary>
        /// Skins are looked up by name on every show, so each of these keys must exist in the
        /// manager's skin.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            // Window
            Helper.SetSkin(window, m_manager.Skin.Controls["Custom.Window"]);

            // Buttons
            Helper.SetSkin(okButton, m_manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(deleteButton, m_manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(createButton, m_manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(cancelButton, m_manager.Skin.Controls["Custom.Button.Blue"]);

            // Labels
            foreach (var label in labels)
            {
                Helper.SetSkin(label, m_manager.Skin.Controls["Custom.Label.Base"]);
            }
        }

        /// <summary>
        /// Clears all seven labels, then fills them in the order of profileManager.Profiles. For
        /// example, with three profiles and the second selected, labels 0 to 2 become visible and
        /// the highlight Top becomes 50 + 30 - 2 = 78.
        /// </summary>
        private void RefreshLabels()
        {
            var profileManager = GameConfig.CurrentConfig.ProfileManager;

            // Setting all labels to invisible
            foreach (var label in labels)
            {
                label.Text = "";
                label.Passive = true;
                label.Visible = false;
            }

            // Displaying current number of profiles
            int index = 0;
            // The profile count is never compared with labels.Count here; each profile takes the
            // next label in turn.
            foreach (var profile in profileManager.Profiles)
            {
                Label label = labels[index++];
                label.Text = profile.Name;
                label.Passive = false;
                label.Visible = true;

                // Making background follow selected profile
                if (profile.Name == SelectedProfile)
                {
                    backgroundSelected.Top  = label.Top  - 2;
                    backgroundSelected.Left = label.Left;
                }
            }

            // Fix delete button from accessible to unaccesible if profiles count == 1
            if (profileManager.Profiles.Count == 1)
            {
                deleteButton.Enabled = false;
            }
            else
            {
                deleteButton.Enabled = true;
            }

            // Fix create button from accessible to unaccesible if profiles count == maxProfilesCount
            if (profileManager.Profiles.Count == maxProfilesCount)
            {
                createButton.Enabled = false;
            }
            else
            {
                createButton.Enabled = true;
            }
        }

        private void ShowAllControls()
        {
            window.Visible = true;
            window.Focused = true;
            this.Visible = true;

            // The selection starts on the active profile before RefreshLabels runs, so the
            // highlight first appears behind it.
            SelectedProfile = GameConfig.CurrentConfig.CurrentProfile.Name;

            RefreshAllControlsSkins();
            RefreshLabels();
        }

        public void HideAllControls()
        {
            window.Visible = false;
            this.Visible = false;
        }

        #endregion

        #region Button click handling

        void createProfileButtonClick(object sender, EventArgs e)
        {
            // Dims the window while the create screen is on top. Enter sets Alpha back to 255.
            window.Alpha = 30;
            DisableAllControls();
            state = ManageProfilesMenuState.CreateProfile;
        }

        void deleteProfileButtonClick(object sender, EventArgs e)
        {
            window.Alpha = 30;
            DisableAllControls();
            state = ManageProfilesMenuState.DeleteProfile;
        }

        void okProfileButtonClick(object sender, EventArgs e)
        {
            // The active profile is saved first. Then the profile whose name matches
            // SelectedProfile is looked up and loaded.
            GameConfig.CurrentConfig.SaveProfile();
            GameConfig.CurrentConfig.LoadProfile(GameConfig.CurrentConfig.ProfileManager.GetProfileByName(SelectedProfile));
            HideAllControls();
            state = ManageProfilesMenuState.MainMenu;
        }

        void cancelProfileButtonClick(object sender, EventArgs e)
        {
            HideAllControls();
            state = ManageProfilesMenuState.MainMenu;
        }

        void labelClick(object sender, EventArgs e)
        {
            // Each visible label's Text is a profile name, so the label text itself becomes the
            // selection.
            var label = (sender as Label);
            SelectedProfile = label.Text;

            // Redrawing the labels moves the highlight under the clicked label.
            RefreshLabels();

            // Sound
            var sound = (string)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedButtonSoundID, "Sound");
            EngineHelper.PlaySound(sound);
        }

        void labelDoubleClick(object sender, EventArgs e)
        {
            // A double-click first selects the label, then confirms it exactly as OK does.
            labelClick(sender, e);
            okProfileButtonClick(sender, e);
        }

        #endregion

        #region GameStates

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Clearing the state on entry stops the transition that led away from this screen from
            // firing again on return.
            state = ManageProfilesMenuState.None;

            // Undoes the disabling done by the Create and Delete handlers.
            EnableAllControls();
            ShowAllControls();

            window.Alpha = 255;

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // Delete profile
            if(InputService.IsKeyPressed(Keys.Delete) && GameStateService.CurrentScreen == this && deleteButton.Enabled)
            {
                deleteProfileButtonClick(this, null);
            }

            // Cancel
            if (InputService.IsKeyPressed(Keys.Escape) && GameStateService.CurrentScreen == this)
            {
                cancelProfileButtonClick(this, null);
            }

            // newScreen is assigned only when a handler has set a state, and the lookup key is the
            // enum name, such as "MainMenu".
            if(state != ManageProfilesMenuState.None)
            {
                newScreen = GameStateService.Screens[state.ToString()];
            }

            return true;
        }

        #endregion
    }
}

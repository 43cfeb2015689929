/*
 * Builds and runs a three-tab settings screen for game, audio and video options, using Neoforce
 * controls plus four separately drawn arrow buttons for difficulty and resolution. The constructor
 * creates every control once and hides them, and Enter shows them and loads their values from
 * GameOptions.CurrentGameOptions. Check boxes and track bars are written back only when OK is
 * pressed or Escape is hit, through SetFromGUI. The arrow buttons change the options at once on
 * each click. After OK, either the info window is shown (when NeedToReset is set) or state becomes
 * Back, and GetTransition then returns the screen that was active before Enter.
 */
using System;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Input;
using MonsterShooter.Gameplay.Common.GUI;
using EngineCore.Common.Localization;

namespace MonsterShooter.Screens
{
    class SettingsScreen : GameScreen
    {
        /// <summary>
        /// Exit request polled by GetTransition: None keeps this screen, Back switches to the
        /// screen saved in Enter.
        /// </summary>
        enum SettingsMenuState
        {
            None,
            Back,
        }

        /// <summary>
        /// Reset to None in each Enter call; set to Back by the OK handlers.
        /// </summary>
        SettingsMenuState state;

        /// <summary>
        /// Screen passed into Enter, handed back as newScreen once state is Back.
        /// </summary>
        GameScreen previousScreen;
        /// <summary>
        /// Created in Initialize, not in the constructor, so Draw must not run before Initialize.
        /// </summary>
        SpriteBatch m_spriteBatch;

        ResourceManager m_resourceManager;
       

        Manager manager;

        TabControl tabs;
        
        /// <summary>
        /// Confirms the settings; Escape in GetTransition runs the same handler.
        /// </summary>
        SoundButton okButton;
        
        Label enableLifeBarsLabel;
        CheckBox enableLifeBarsChbx;
        Label difficultyLabel;
        /// <summary>
        /// GameButtonGUI arrows are not Neoforce children of a tab page: they are placed in screen
        /// coordinates, drawn in Draw and fed mouse input in Update.
        /// </summary>
        GameButtonGUI previousDifficultyLevelButton;
        Label difficultyLevelLabel;
        GameButtonGUI nextDifficultyLevelButton;

        Label muteLabel;
        CheckBox muteChbx;
        
        Label musicVolumeLabel;
        TrackBar musicVolumeTrackBar;

        Label soundVolumeLabel;
        TrackBar soundVolumeTrackBar;


        Label enableBloomLabel;
        CheckBox enableBloomChbx;

        Label enableGlowLabel;
        CheckBox enableGlowChbx;

        Label resolutionLabel;
        GameButtonGUI previousResolutionLevelButton;
        Label currentResolutionLabel;
        GameButtonGUI nextResolutionLevelButton;

        Label enableFullScreenLabel;
        CheckBox enableFullScreenChbx;

        Label enableDynamicLightingLabel;
        CheckBox enableDynamicLightingChbx;

        /// <summary>
        /// Notice shown after OK when the applied options report NeedToReset; closing it also
        /// leaves the screen.
        /// </summary>
        Window infoWindow;
        Label infoLabel;
        Button okInfoButton;

        
        /// <summary>
        /// Info window size in pixels; the label and button inside are laid out from the window's
        /// width and client size.
        /// </summary>
        int infoWindowWidth = 500;
        int infoWindowHeight = 160;

        int infoLabelHeight = 150;
        /// <summary>
        /// Negative offset that lifts the label 40 pixels above the window's client top.
        /// </summary>
        int infoLabelTop = -40;
        int infoLabelWidthSpacing = 10;
        int infoButtonBottom = 20;

        int chbxWidth = 40;
        int chbxHeight = 40;

        int trkWidth = 220;
        int trkHeight = 30;

        int labelsWidth = 250;
        int labelsHeight = 30;

        int sliderLabelsWidth = 130;
        int sliderLabelsHeight = 30;

        /// <summary>
        /// Game-tab labels end this many pixels left of the page centre; e.g. with a client width
        /// of 590 a label starts at 295 - 40 - 250 = 5.
        /// </summary>
        int gameTabControlsLeft = 40;
        /// <summary>
        /// Never assigned here, so it stays 0 and game-tab controls that add it start exactly at
        /// the page centre.
        /// </summary>
        int gameTabControlsRight;

        int audioTabControlsLeft = 60;
        /// <summary>
        /// Negative, so audio controls on the right start 20 pixels left of the page centre.
        /// </summary>
        int audioTabControlRight = -20;

        int videoTabControlsLeft = 60;
        int videoTabControlRight = -20;

        int buttonsWidth = 150;
        int buttonsHeight = 30;

        

        /// <summary>
        /// Creates every control once and registers it with the game's Neoforce manager, then hides
        /// it all. The screen stays hidden until Enter calls ShowAllControls.
        /// </summary>
        public SettingsScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "Settings")
        {
            manager = game.Manager;
            m_resourceManager = resourceManager;
            
            tabs = new TabControl(manager);
            tabs.Init();
            tabs.Width = 600;
            tabs.Height = 400;
            // Centres the 600x400 tab control on the screen; e.g. on 1280x720 it sits at Left 340
            // and Top 160.
            tabs.Left = manager.ScreenWidth / 2 - tabs.Width / 2;
            tabs.Top = manager.ScreenHeight / 2 - tabs.Height / 2;
            tabs.Anchor = Anchors.Left | Anchors.Top | Anchors.Bottom;
            tabs.Passive = false;
            tabs.Skin = new SkinControl(manager.Skin.Controls["Custom.TabControl"]);
            manager.Add(tabs);
            // Pages are added in a fixed order, and index 0, 1 and 2 are also the cases handled in
            // tabsPageChanged, so reordering them means updating that switch too.
            tabs.AddPage();
            tabs.TabPages[0].Text = LocalizationManager.CurrentLocalization.GetStringById("GameSettingsTabTitle");

            tabs.AddPage();
            tabs.TabPages[1].Text = LocalizationManager.CurrentLocalization.GetStringById("AudioSettingsTabTitle");

            tabs.AddPage();
            tabs.TabPages[2].Text = LocalizationManager.CurrentLocalization.GetStringById("VideoSettingsTabTitle");
            // Drives which pair of arrow buttons is visible, since those buttons are not children
            // of any page.
            tabs.PageChanged += new TomShane.Neoforce.Controls.EventHandler(tabsPageChanged);
            

            okButton = new SoundButton(manager, m_resourceManager);
            okButton.Init();
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            // Placed relative to the screen centre rather than inside a page; e.g. on 1280x720 it
            // sits at 740,490, inside the lower part of the tab area, which ends at y 560.
            // StayOnTop keeps it above the tabs.
            okButton.Top = manager.ScreenHeight / 2 + 130;
            okButton.Left = manager.ScreenWidth / 2 + 100;
            okButton.StayOnTop = true;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Click += new TomShane.Neoforce.Controls.EventHandler(okButtonClick);
            manager.Add(okButton);

            // Must run after the tabs are placed, because the arrow rectangles are built from
            // tabs.Left and tabs.Top.
            CreateGameTabControls(manager, tabs.TabPages[0]);
            CreateAudioTabControls(manager, tabs.TabPages[1]);
            CreateVideoTabControls(manager, tabs.TabPages[2]);
            
            CreateInfoWindow(manager);

            // Leaves the screen hidden, including the info window that CreateInfoWindow made
            // visible.
            HideAllControls();
        }

        /// <summary>
        /// Builds a fixed, centred, non-movable dialog with one text label and one OK button. It is
        /// visible on creation but hidden by HideAllControls before the screen is ever shown.
        /// </summary>
        private void CreateInfoWindow(Manager manager)
        {
            infoWindow = new Window(manager);
            infoWindow.Init();
            infoWindow.Width = infoWindowWidth;
            infoWindow.Height = infoWindowHeight;
            // Center runs after Width and Height are set, so it uses the 500x160 size.
            infoWindow.Center();
            infoWindow.Text = "";
            infoWindow.Visible = true;
            infoWindow.Movable = false;
            infoWindow.Resizable = false;
            infoWindow.StayOnTop = true;
            infoWindow.CloseButtonVisible = false;
            infoWindow.IconVisible = false;
            infoWindow.Passive = false;
            manager.Add(infoWindow);

            
            infoLabel = new Label(manager);
            infoLabel.Init();
            infoLabel.Parent = infoWindow;
            infoLabel.StayOnTop = true;
            infoLabel.Alignment = Alignment.MiddleCenter;
            // Leaves 10 pixels of spacing on each side: 500 - 2 * 10 = 480.
            infoLabel.Width = infoLabel.Parent.Width - infoLabelWidthSpacing * 2;
            infoLabel.Height = infoLabelHeight;
            infoLabel.Top = infoLabelTop;
            // Centres the 480-pixel label on the window's client width, then moves it 20 pixels
            // further left.
            infoLabel.Left = infoLabel.Parent.ClientWidth/2 - infoLabel.Width/2 - 20;
            infoLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("SettingsInfoWindowText");

            okInfoButton = new SoundButton(manager, m_resourceManager);
            okInfoButton.Init();
            okInfoButton.Parent = infoWindow;
            okInfoButton.Width = buttonsWidth;
            okInfoButton.Height = buttonsHeight;
            // Centres the button horizontally, then shifts it 30 pixels left; vertically it ends
            // 20 pixels above the client bottom.
            okInfoButton.Left = okInfoButton.Parent.ClientWidth / 2 - okInfoButton.Width / 2 - 30;
            okInfoButton.Top = okInfoButton.Parent.ClientHeight - infoButtonBottom - buttonsHeight;
            okInfoButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okInfoButton.Click += new TomShane.Neoforce.Controls.EventHandler(okInfoButtonClick);
        }

        /// <summary>
        /// Runs the base initialization, then creates the SpriteBatch that Draw uses for the arrow
        /// buttons.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_spriteBatch = new SpriteBatch(Game.GraphicsDevice);
        }

        /// <summary>
        /// Lays out the game tab: a life-bars check box and a difficulty row made of two arrow
        /// buttons around a centred level label. Labels are right-aligned so their text ends near
        /// the page centre.
        /// </summary>
        private void CreateGameTabControls(Manager manager, TabPage tabPage)
        {
            enableLifeBarsLabel = new Label(manager);
            enableLifeBarsLabel.Init();
            enableLifeBarsLabel.Parent = tabPage;
            enableLifeBarsLabel.Alignment = Alignment.MiddleRight;
            enableLifeBarsLabel.Width = labelsWidth;
            enableLifeBarsLabel.Height = labelsHeight;
            // Label ends gameTabControlsLeft pixels left of the page centre, leaving a gap before
            // the controls on the right.
            enableLifeBarsLabel.Left = tabPage.ClientWidth/2 - gameTabControlsLeft - labelsWidth;
            enableLifeBarsLabel.Top = 80;
            enableLifeBarsLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("LifeBarsSetting");
            
            enableLifeBarsChbx = new CheckBox(manager);
            enableLifeBarsChbx.Init();
            enableLifeBarsChbx.Parent = tabPage;
            enableLifeBarsChbx.Width = chbxWidth;
            enableLifeBarsChbx.Height = chbxHeight;
            // Five pixels above its label's Top of 80, so the taller 40-pixel box lines up with
            // the 30-pixel label.
            enableLifeBarsChbx.Top = 75;
            enableLifeBarsChbx.Left = tabPage.ClientWidth / 2 + gameTabControlsRight;
            enableLifeBarsChbx.Text = "";

            difficultyLabel = new Label(manager);
            difficultyLabel.Init();
            difficultyLabel.Parent = tabPage;
            difficultyLabel.Alignment = Alignment.MiddleRight;
            difficultyLabel.Width = labelsWidth;
            difficultyLabel.Height = labelsHeight;
            difficultyLabel.Left = tabPage.ClientWidth / 2 - gameTabControlsLeft - labelsWidth;
            difficultyLabel.Top = 30;
            difficultyLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("DifficultySetting");

            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

            previousDifficultyLevelButton = new GameButtonGUI(m_resourceManager);
            previousDifficultyLevelButton.ActiveTexture = guiPrefabs.PreviousSettingsButtonActive;
            previousDifficultyLevelButton.HoveredTexture = guiPrefabs.PreviousSettingsButtonHovered;
            previousDifficultyLevelButton.ClickedTexture = guiPrefabs.PreviousSettingsButtonClicked;

            // Absolute screen rectangle: tab position plus the tab client offset plus the
            // page-relative x. Y is the page top + 23, which lines up with the row's labels at Top
            // 30. The size comes from the active texture. It is computed once here from the tab
            // position at construction.
            previousDifficultyLevelButton.Rectangle = new Rectangle(
                tabs.Left + tabs.ClientLeft + tabPage.ClientWidth / 2 + gameTabControlsRight,
                tabs.Top + tabs.ClientTop + 23,
                previousDifficultyLevelButton.ActiveTexture.Width,
                previousDifficultyLevelButton.ActiveTexture.Height);

            previousDifficultyLevelButton.OnClick += new GameButtonGUIClick(previousDifficultyLevelButton_OnClick);

            difficultyLevelLabel = new Label(manager);
            difficultyLevelLabel.Init();
            difficultyLevelLabel.Parent = tabPage;
            difficultyLevelLabel.Alignment = Alignment.MiddleCenter;
            difficultyLevelLabel.Width = sliderLabelsWidth;
            difficultyLevelLabel.Height = sliderLabelsHeight;
            // Starts 50 pixels right of centre and is 130 wide, so it fills the space between the
            // two arrows.
            difficultyLevelLabel.Left = tabPage.ClientWidth / 2 + gameTabControlsRight + 50;
            difficultyLevelLabel.Top = 30;
            // Overwritten by RefreshDifficultyLevelLabel when the screen is entered.
            difficultyLevelLabel.Text = "Impossible";

            nextDifficultyLevelButton = new GameButtonGUI(m_resourceManager);
            nextDifficultyLevelButton.ActiveTexture = guiPrefabs.NextSettingsButtonActive;
            nextDifficultyLevelButton.HoveredTexture = guiPrefabs.NextSettingsButtonHovered;
            nextDifficultyLevelButton.ClickedTexture = guiPrefabs.NextSettingsButtonClicked;

            // Placed 130 + 60 = 190 pixels right of the previous arrow, just past the level label,
            // which ends at centre + 180.
            nextDifficultyLevelButton.Rectangle = new Rectangle(
                tabs.Left + tabs.ClientLeft + tabPage.ClientWidth / 2 + gameTabControlsRight + sliderLabelsWidth + 60,
                tabs.Top + tabs.ClientTop + 23,
                nextDifficultyLevelButton.ActiveTexture.Width,
                nextDifficultyLevelButton.ActiveTexture.Height);

            nextDifficultyLevelButton.OnClick += new GameButtonGUIClick(nextDifficultyLevelButton_OnClick);
        }

        /// <summary>
        /// Lays out the audio tab: a mute check box and two volume track bars, each with a
        /// right-aligned label.
        /// </summary>
        private void CreateAudioTabControls(Manager manager, TabPage tabPage)
        {
            muteLabel = new Label(manager);
            muteLabel.Init();
            muteLabel.Parent = tabPage;
            muteLabel.Alignment = Alignment.MiddleRight;
            muteLabel.Width = labelsWidth;
            muteLabel.Height = labelsHeight;
            muteLabel.Left = tabPage.ClientWidth/2 - audioTabControlsLeft - labelsWidth;
            muteLabel.Top = 30;
            muteLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("MuteSetting");

            muteChbx = new CheckBox(manager);
            muteChbx.Init();
            muteChbx.Parent = tabPage;
            muteChbx.Width = chbxWidth;
            muteChbx.Height = chbxHeight;
            // Five pixels further left than the track bars, which start at centre - 20.
            muteChbx.Left = tabPage.ClientWidth/2 + audioTabControlRight - 5;
            muteChbx.Top = 25;
            muteChbx.Text = "";

            musicVolumeLabel = new Label(manager);
            musicVolumeLabel.Init();
            musicVolumeLabel.Parent = tabPage;
            musicVolumeLabel.Alignment = Alignment.MiddleRight;
            musicVolumeLabel.Width = labelsWidth;
            musicVolumeLabel.Height = labelsHeight;
            musicVolumeLabel.Left = tabPage.ClientWidth/2 - audioTabControlsLeft - labelsWidth;
            musicVolumeLabel.Top = 80;
            musicVolumeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("MusicVolumeSetting");
            
            musicVolumeTrackBar = new TrackBar(manager);
            musicVolumeTrackBar.Init();
            musicVolumeTrackBar.Parent = tabPage;
            musicVolumeTrackBar.Width = trkWidth;
            musicVolumeTrackBar.Height = trkHeight;
            musicVolumeTrackBar.Top = 75;
            musicVolumeTrackBar.Left = tabPage.ClientWidth/2 + audioTabControlRight;
            // Track bars are read and written directly as the volume values in SetFromGUI and
            // InitFromGameOptions, so stored volumes must fit this range.
            musicVolumeTrackBar.Range = 100;
            
            soundVolumeLabel = new Label(manager);
            soundVolumeLabel.Init();
            soundVolumeLabel.Parent = tabPage;
            soundVolumeLabel.Alignment = Alignment.MiddleRight;
            soundVolumeLabel.Width = labelsWidth;
            soundVolumeLabel.Height = labelsHeight;
            soundVolumeLabel.Left = tabPage.ClientWidth/2 - audioTabControlsLeft - labelsWidth;
            soundVolumeLabel.Top = 130;
            soundVolumeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("SoundVolumeSetting");

            soundVolumeTrackBar = new TrackBar(manager);
            soundVolumeTrackBar.Init();
            soundVolumeTrackBar.Parent = tabPage;
            soundVolumeTrackBar.Width = trkWidth;
            soundVolumeTrackBar.Height = trkHeight;
            soundVolumeTrackBar.Top = 125;
            soundVolumeTrackBar.Left = tabPage.ClientWidth/2 + audioTabControlRight;
            soundVolumeTrackBar.Range = 100;
        }

        /// <summary>
        /// Lays out the video tab: bloom, glow, full-screen and dynamic-lighting check boxes, plus
        /// a resolution row with arrow buttons. Rows are 50 pixels apart, with labels at Top 30 to
        /// 230 and check boxes 10 pixels higher than their labels.
        /// </summary>
        private void CreateVideoTabControls(Manager manager, TabPage tabPage)
        {
            enableBloomLabel = new Label(manager);
            enableBloomLabel.Init();
            enableBloomLabel.Parent = tabPage;
            enableBloomLabel.Alignment = Alignment.MiddleRight;
            enableBloomLabel.Width = labelsWidth;
            enableBloomLabel.Height = labelsHeight;
            enableBloomLabel.Left = tabPage.ClientWidth/2 - videoTabControlsLeft - labelsWidth;
            enableBloomLabel.Top = 30;
            enableBloomLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("BloomSetting");
            
            enableBloomChbx = new CheckBox(manager);
            enableBloomChbx.Init();
            enableBloomChbx.Parent = tabPage;
            enableBloomChbx.Width = chbxWidth;
            enableBloomChbx.Height = chbxHeight;
            enableBloomChbx.Left = tabPage.ClientWidth/2 + videoTabControlRight;
            enableBloomChbx.Top = 20;
            enableBloomChbx.Text = "";

            enableGlowLabel = new Label(manager);
            enableGlowLabel.Init();
            enableGlowLabel.Parent = tabPage;
            enableGlowLabel.Alignment = Alignment.MiddleRight;
            enableGlowLabel.Width = labelsWidth;
            enableGlowLabel.Height = labelsHeight;
            enableGlowLabel.Left = tabPage.ClientWidth/2 - videoTabControlsLeft - labelsWidth;
            enableGlowLabel.Top = 80;
            enableGlowLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("GlowSetting");
            
            enableGlowChbx = new CheckBox(manager);
            enableGlowChbx.Init();
            enableGlowChbx.Parent = tabPage;
            enableGlowChbx.Width = chbxWidth;
            enableGlowChbx.Height = chbxHeight;
            enableGlowChbx.Left = tabPage.ClientWidth/2 + videoTabControlRight;
            enableGlowChbx.Top = 70;
            enableGlowChbx.Text = "";

            resolutionLabel = new Label(manager);
            resolutionLabel.Init();
            resolutionLabel.Parent = tabPage;
            resolutionLabel.Alignment = Alignment.MiddleRight;
            resolutionLabel.Width = labelsWidth;
            resolutionLabel.Height = labelsHeight;
            resolutionLabel.Left = tabPage.ClientWidth/2 - videoTabControlsLeft - labelsWidth;
            resolutionLabel.Top = 130;
            resolutionLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("ResolutionSetting");

            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

            previousResolutionLevelButton = new GameButtonGUI(m_resourceManager);
            previousResolutionLevelButton.ActiveTexture = guiPrefabs.PreviousSettingsButtonActive;
            previousResolutionLevelButton.HoveredTexture = guiPrefabs.PreviousSettingsButtonHovered;
            previousResolutionLevelButton.ClickedTexture = guiPrefabs.PreviousSettingsButtonClicked;

            // Same absolute-coordinate scheme as the difficulty arrows; the +118 lines up with the
            // resolution row's label Top of 130.
            previousResolutionLevelButton.Rectangle = new Rectangle(
                tabs.Left + tabs.ClientLeft + tabPage.ClientWidth / 2 + videoTabControlRight,
                tabs.Top + tabs.ClientTop + 118,
                previousResolutionLevelButton.ActiveTexture.Width,
                previousResolutionLevelButton.ActiveTexture.Height);

            previousResolutionLevelButton.OnClick += new GameButtonGUIClick(previousResolutionLevelButton_OnClick);

            currentResolutionLabel = new Label(manager);
            currentResolutionLabel.Init();
            currentResolutionLabel.Parent = tabPage;
            currentResolutionLabel.Alignment = Alignment.MiddleCenter;
            currentResolutionLabel.Width = sliderLabelsWidth;
            currentResolutionLabel.Height = sliderLabelsHeight;
            // Offset is computed from the game-tab field, which is 0, so the label spans centre +
            // 20 to centre + 150, between the arrows at centre - 20 and centre + 160.
            currentResolutionLabel.Left = tabPage.ClientWidth / 2 + gameTabControlsRight + 20;
            currentResolutionLabel.Top = 130;
            // Replaced with the current width and height by RefreshResolutionLabel on Enter.
            currentResolutionLabel.Text = "1980x1050";

            nextResolutionLevelButton = new GameButtonGUI(m_resourceManager);
            nextResolutionLevelButton.ActiveTexture = guiPrefabs.NextSettingsButtonActive;
            nextResolutionLevelButton.HoveredTexture = guiPrefabs.NextSettingsButtonHovered;
            nextResolutionLevelButton.ClickedTexture = guiPrefabs.NextSettingsButtonClicked;

            // Placed 130 + 50 = 180 pixels right of the previous arrow.
            nextResolutionLevelButton.Rectangle = new Rectangle(
                tabs.Left + tabs.ClientLeft + tabPage.ClientWidth / 2 + videoTabControlRight + sliderLabelsWidth + 50,
                tabs.Top + tabs.ClientTop + 118,
                nextResolutionLevelButton.ActiveTexture.Width,
                nextResolutionLevelButton.ActiveTexture.Height);

            nextResolutionLevelButton.OnClick += new GameButtonGUIClick(nextResolutionLevelButton_OnClick);

            enableFullScreenLabel = new Label(manager);
            enableFullScreenLabel.Init();
            enableFullScreenLabel.Parent = tabPage;
            enableFullScreenLabel.Alignment = Alignment.MiddleRight;
            enableFullScreenLabel.Width = labelsWidth;
            enableFullScreenLabel.Height = labelsHeight;
            enableFullScreenLabel.Left = tabPage.ClientWidth/2 - videoTabControlsLeft - labelsWidth;
            enableFullScreenLabel.Top = 180;
            enableFullScreenLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("FullScreenSetting");
            
            enableFullScreenChbx = new CheckBox(manager);
            enableFullScreenChbx.Init();
            enableFullScreenChbx.Parent = tabPage;
            enableFullScreenChbx.Width = chbxWidth;
            enableFullScreenChbx.Height = chbxHeight;
            enableFullScreenChbx.Left = tabPage.ClientWidth/2 + videoTabControlRight;
            enableFullScreenChbx.Top = 170;
            enableFullScreenChbx.Text = "";

            enableDynamicLightingLabel = new Label(manager);
            enableDynamicLightingLabel.Init();
            enableDynamicLightingLabel.Parent = tabPage;
            enableDynamicLightingLabel.Alignment = Alignment.MiddleRight;
            enableDynamicLightingLabel.Width = labelsWidth;
            enableDynamicLightingLabel.Height = labelsHeight;
            enableDynamicLightingLabel.Left = tabPage.ClientWidth/2 - videoTabControlsLeft - labelsWidth;
            enableDynamicLightingLabel.Top = 230;
            // The string id differs from the field name, but the value is stored and loaded
            // through DynamicLighting.
            enableDynamicLightingLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("PoorGraphicsSetting");
            
            enableDynamicLightingChbx = new CheckBox(manager);
            enableDynamicLightingChbx.Init();
            enableDynamicLightingChbx.Parent = tabPage;
            enableDynamicLightingChbx.Width = chbxWidth;
            enableDynamicLightingChbx.Height = chbxHeight;
            enableDynamicLightingChbx.Left = tabPage.ClientWidth/2 + videoTabControlRight;
            enableDynamicLightingChbx.Top = 220;
            enableDynamicLightingChbx.Text = "";
        }

        /// <summary>
        /// Reapplies the custom skins to every Neoforce control on the screen, dialog included;
        /// ShowAllControls calls it each time the screen is shown. Skin names are looked up by
        /// string in manager.Skin.Controls.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(tabs, manager.Skin.Controls["Custom.TabControl"]);

            Helper.SetSkin(okButton, manager.Skin.Controls["Custom.Button.Blue"]);

            Helper.SetSkin(enableLifeBarsLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(difficultyLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(muteLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(musicVolumeLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(soundVolumeLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(enableGlowLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(enableBloomLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(resolutionLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(difficultyLevelLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(currentResolutionLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(enableFullScreenLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(enableDynamicLightingLabel, manager.Skin.Controls["Custom.Label.Base"]);

            Helper.SetSkin(musicVolumeTrackBar, manager.Skin.Controls["Custom.TrackBar"]);
            // A track bar's inner parts are separate child controls, so each one gets the
            // track-bar button skin on its own.
            foreach (Control c in musicVolumeTrackBar.Controls)
            {
                Helper.SetSkin(c, manager.Skin.Controls["Custom.TrackBar.Button"]);
            }
            Helper.SetSkin(soundVolumeTrackBar, manager.Skin.Controls["Custom.TrackBar"]);
            foreach (Control c in soundVolumeTrackBar.Controls)
            {
                Helper.SetSkin(c, manager.Skin.Controls["Custom.TrackBar.Button"]);
            }

            Helper.SetSkin(enableLifeBarsChbx, manager.Skin.Controls["Custom.CheckBox"]);
            Helper.SetSkin(muteChbx, manager.Skin.Controls["Custom.CheckBox"]);
            Helper.SetSkin(enableGlowChbx, manager.Skin.Controls["Custom.CheckBox"]);
            Helper.SetSkin(enableBloomChbx, manager.Skin.Controls["Custom.CheckBox"]);
            Helper.SetSkin(enableFullScreenChbx, manager.Skin.Controls["Custom.CheckBox"]);
            Helper.SetSkin(enableDynamicLightingChbx, manager.Skin.Controls["Custom.CheckBox"]);


            Helper.SetSkin(infoWindow, manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(infoLabel, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(okInfoButton, manager.Skin.Controls["Custom.Button.Blue"]);
        }

        /// <summary>
        /// Restores full opacity after ShowInfoWindow dimmed everything, re-enables OK and makes
        /// the tabs visible. It does not set the arrows' Visible flag: only tabsPageChanged sets
        /// that to true.
        /// </summary>
        private void ShowAllControls()
        {
            tabs.Alpha = 255;
            previousResolutionLevelButton.Alpha = 255;
            previousDifficultyLevelButton.Alpha = 255;
            nextDifficultyLevelButton.Alpha = 255;
            nextResolutionLevelButton.Alpha = 255;

            okButton.Alpha = 255;
            okButton.Enabled = true;
            okButton.Visible = true;
            // OK gets focus first and the tabs last, so the tabs hold focus at the end.
            okButton.Focused = true;
            tabs.Visible = true;
            tabs.Focused = true;
            
            // Enabled and Visible here belong to the screen itself, not to a control.
            Enabled = true;
            Visible = true;

            RefreshAllControlsSkins();            
        }

        /// <summary>
        /// Hides every control, the info window and the arrows, and disables the screen. Used both
        /// at construction and when leaving.
        /// </summary>
        private void HideAllControls()
        {
            HideInfoWindow();

            okButton.Visible = false;
            tabs.Visible = false;

            previousResolutionLevelButton.Visible = false;
            previousDifficultyLevelButton.Visible = false;
            nextDifficultyLevelButton.Visible = false;
            nextResolutionLevelButton.Visible = false;
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Turns the screen into a modal notice: the info window gets focus, OK is disabled and
        /// everything behind is dimmed to alpha 30. Only okInfoButton can now move on, and the next
        /// ShowAllControls restores alpha 255.
        /// </summary>
        private void ShowInfoWindow()
        {
            infoWindow.Visible = true;
            infoWindow.Focused = true;
            okButton.Enabled = false;
            okButton.Alpha = 30;
            
            tabs.Alpha = 30;
            previousResolutionLevelButton.Alpha = 30;
            previousDifficultyLevelButton.Alpha = 30;
            nextDifficultyLevelButton.Alpha = 30;
            nextResolutionLevelButton.Alpha = 30;

            Enabled = false;
        }

        private void HideInfoWindow()
        {
            infoWindow.Visible = false;
        }

        /// <summary>
        /// Formats the current option size as width x height; e.g. 1280 and 720 give "1280x720".
        /// </summary>
        private void RefreshResolutionLabel()
        {
            currentResolutionLabel.Text = 
                GameOptions.CurrentGameOptions.Width.ToString() 
                + "x" 
                + GameOptions.CurrentGameOptions.Height.ToString();            
        }

        /// <summary>
        /// The difficulty level stores a localization id, so the text shown follows the current
        /// language.
        /// </summary>
        private void RefreshDifficultyLevelLabel()
        {
            difficultyLevelLabel.Text = LocalizationManager.CurrentLocalization.GetStringById(
                GameConfig.CurrentConfig.CurrentDifficultyLevel.NameID);
        }

        /// <summary>
        /// Copies the stored options into the controls. Enter calls it after ShowAllControls, so
        /// edits discarded earlier never reappear and the labels always match the current options.
        /// </summary>
        private void InitFromGameOptions()
        {
            RefreshDifficultyLevelLabel();
            
            RefreshResolutionLabel();

            enableBloomChbx.Checked = GameOptions.CurrentGameOptions.BloomEnabled;
            enableGlowChbx.Checked = GameOptions.CurrentGameOptions.GlowEnabled;
            muteChbx.Checked = GameOptions.CurrentGameOptions.Mute;
            enableLifeBarsChbx.Checked = GameOptions.CurrentGameOptions.DrawLifebars;
            enableDynamicLightingChbx.Checked = GameOptions.CurrentGameOptions.DynamicLighting;
            soundVolumeTrackBar.Value = GameOptions.CurrentGameOptions.SoundsVolume;
            musicVolumeTrackBar.Value = GameOptions.CurrentGameOptions.MusicVolume;
            enableFullScreenChbx.Checked = GameOptions.CurrentGameOptions.Fullscreen;         
        }

        /// <summary>
        /// Writes each check box and track bar back into the options, then applies volume and
        /// graphics. Difficulty and resolution are not in this list because the arrow handlers
        /// already changed them.
        /// </summary>
        private void SetFromGUI()
        {
            GameOptions.CurrentGameOptions.BloomEnabled = enableBloomChbx.Checked;
     
            GameOptions.CurrentGameOptions.GlowEnabled = enableGlowChbx.Checked;

            GameOptions.CurrentGameOptions.Mute = muteChbx.Checked;
        
            GameOptions.CurrentGameOptions.DrawLifebars = enableLifeBarsChbx.Checked;

            GameOptions.CurrentGameOptions.Fullscreen = enableFullScreenChbx.Checked;

            GameOptions.CurrentGameOptions.DynamicLighting = enableDynamicLightingChbx.Checked;

            GameOptions.CurrentGameOptions.SoundsVolume = soundVolumeTrackBar.Value;

            GameOptions.CurrentGameOptions.MusicVolume = musicVolumeTrackBar.Value;

            // Applied after every field is assigned, so volume and graphics see the new values
            // together.
            GameOptions.CurrentGameOptions.ApplyVolumeSettings();

            GameOptions.CurrentGameOptions.ApplyGraphicSettings();
        }

        /// <summary>
        /// Commits the GUI values, then either asks for a restart notice or leaves. The options are
        /// saved in both branches, after the NeedToReset check. Sender and e are unused, which lets
        /// GetTransition call it with nulls.
        /// </summary>
        private void okButtonClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            SetFromGUI();
            // NeedToReset is read after SetFromGUI has applied the graphics settings, so it
            // reflects the values just chosen.
            if (GameOptions.CurrentGameOptions.NeedToReset)
            {
                ShowInfoWindow();
            }
            else
            {
                state = SettingsMenuState.Back;
                HideAllControls();
            }
            GameOptions.CurrentGameOptions.Save();
        }

        /// <summary>
        /// Dismissing the notice leaves the screen; the settings were already saved in
        /// okButtonClick.
        /// </summary>
        private void okInfoButtonClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            HideAllControls();
            state = SettingsMenuState.Back;
        }

        /// <summary>
        /// Changes the resolution in the options on each click, with no OK needed, then updates the
        /// label; the two arrow pairs below follow the same pattern.
        /// </summary>
        private void nextResolutionLevelButton_OnClick()
        {
            GameOptions.CurrentGameOptions.NextResolution();
            RefreshResolutionLabel();
        }

        private void previousResolutionLevelButton_OnClick()
        {
            GameOptions.CurrentGameOptions.PrevResolution();
            RefreshResolutionLabel();
        }

        private void nextDifficultyLevelButton_OnClick()
        {
            GameOptions.CurrentGameOptions.NextDifficultyLevel();
            RefreshDifficultyLevelLabel();
        }

        private void previousDifficultyLevelButton_OnClick()
        {
            GameOptions.CurrentGameOptions.PrevDifficultyLevel();
            RefreshDifficultyLevelLabel();
        }

        /// <summary>
        /// Keeps the absolute-positioned arrows in step with the visible page: all four are hidden
        /// first, then only the pair for the selected page is shown. For example, index 0 shows the
        /// difficulty pair and index 2 the resolution pair.
        /// </summary>
        private void tabsPageChanged(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            int index = tabs.SelectedIndex;

            previousResolutionLevelButton.Visible = false;
            previousDifficultyLevelButton.Visible = false;
            nextDifficultyLevelButton.Visible = false;
            nextResolutionLevelButton.Visible = false;

            switch (index)
            {
                case 0:
                    nextDifficultyLevelButton.Visible = true;
                    previousDifficultyLevelButton.Visible = true;
                    break;
                // The audio page has no arrow buttons, so all four stay hidden.
                case 1:
                    break;

                case 2:
                    nextResolutionLevelButton.Visible = true;
                    previousResolutionLevelButton.Visible = true;
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the four arrows in their own sprite batch before base.Draw. Each button is asked
        /// to draw whether or not it is visible.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            // Non-premultiplied blending is used for the arrow textures.
            m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            previousResolutionLevelButton.Draw(m_spriteBatch);
            previousDifficultyLevelButton.Draw(m_spriteBatch);
            nextResolutionLevelButton.Draw(m_spriteBatch);
            nextDifficultyLevelButton.Draw(m_spriteBatch);

            m_spriteBatch.End();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Reads the left button and the mouse position once per frame and passes the same snapshot
        /// to each arrow, whose Update can raise its OnClick.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            bool isLeftButtonPressed = InputService.IsMouseButtonPressed(Oops.Xna.Framework.Input.MouseButtons.Left);
            int mouseX = InputService.MouseX;
            int mouseY = InputService.MouseY;

            previousResolutionLevelButton.Update(mouseX, mouseY, isLeftButtonPressed);
            previousDifficultyLevelButton.Update(mouseX, mouseY, isLeftButtonPressed);
            nextResolutionLevelButton.Update(mouseX, mouseY, isLeftButtonPressed);
            nextDifficultyLevelButton.Update(mouseX, mouseY, isLeftButtonPressed);

            base.Update(gameTime);
        }

        /// <summary>
        /// Resets the exit state, remembers where to return, shows and reskins the controls,
        /// selects the game tab and reloads values from the options. InitFromGameOptions runs after
        /// ShowAllControls so the freshly shown controls carry current values.
        /// </summary>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            state = SettingsMenuState.None;
            this.previousScreen = previousScreen;

            ShowAllControls();

            tabs.SelectedIndex = 0;
            InitFromGameOptions();

            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Escape acts like OK, but only while this is the current screen. newScreen is replaced
        /// only when state is Back; otherwise it is left as passed in. The method returns true in
        /// every case.
        /// </summary>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (GameStateService.CurrentScreen == this && InputService.IsKeyPressed(Microsoft.Xna.Framework.Input.Keys.Escape))
            {
                // Nulls are passed because okButtonClick ignores its sender and arguments.
                okButtonClick(null, null);
            }

            switch (state)
            {
                case SettingsMenuState.Back:
                    newScreen = previousScreen;
                    break;
                case SettingsMenuState.None:
                default:
                    break;
            }
            return true;
        }


        
    }
}

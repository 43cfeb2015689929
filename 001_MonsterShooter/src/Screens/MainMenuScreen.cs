/*
 * Runs the main menu: a slowly orbiting 3D background map, five custom-drawn buttons that grow as
 * the mouse nears them, and a few library labels and images. The constructor builds every control
 * and then hides the screen; Initialize loads the map and camera; Enter starts the music, shows
 * the controls, lays out the buttons and picks any startup overlay or forced next step. Clicks
 * either show or hide an overlay panel in place, or set the state field. GetTransition reads that
 * state and looks up the screen of the same name. Two flags decide each frame whether Draw and
 * Update touch the map and the buttons.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Common.Localization;
using EngineCore.Common.Resources;
using EngineCore.Rendering.Materials;
using EngineCore.Rendering.Postprocess.Bloom;
using EngineCore.Rendering.Postprocess.Glow;
using EngineCore.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common.Scripts;
using Oops.Xna.Framework;
using Oops.Xna.Framework.GameState;
using Oops.Xna.Framework.Input;
using TomShane.Neoforce.Controls;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;

namespace MonsterShooter.Screens
{
    internal class MainMenuScreen : GameScreen
    {
        #region Nested type: MainMenuMenuState

        /// <summary>
        /// Each member except None names the screen to switch to. GetTransition looks screens up by
        /// ToString(), so a member name must match a registered screen name exactly.
        /// </summary>
        private enum MainMenuMenuState
        {
            None,
            Map,
            Settings,
            ManageProfiles,
            CreateProfile,
            Help,
            BuyNowExit
        } ;

        #endregion

        /// <summary>
        /// Set by click handlers and Enter, and read by GetTransition and splashPanelClick. Enter
        /// resets it to None, so a pending transition never carries over to the next visit.
        /// </summary>
        private MainMenuMenuState state;

        private Map m_map;
        IGameCamera m_camera;
        private MaterialManager m_materialManager;
        private ResourceManager m_resourceManager;
        private BloomComponent m_bloomEffect;
        private GlowComponent m_glowEffect;
        private ScriptController m_scriptController;
        private Cue m_menuMusic;
        private SpriteBatch m_spriteBatch;

        private Manager manager;
        private GameButtonGUI campaignButton;
        private GameButtonGUI settingsButton;
        private GameButtonGUI helpButton;
        private GameButtonGUI creditsButton;
        private GameButtonGUI quitButton;

        /// <summary>
        /// The buttons are not added to the GUI manager. Draw and Update drive them by hand through
        /// this list, and UpdateLayout stacks them in list order, which is the order the
        /// constructor adds them.
        /// </summary>
        private List<GameButtonGUI> buttons = new List<GameButtonGUI>();
        /// <summary>
        /// These offsets are from the screen's vertical centre and only place the buttons before
        /// the first UpdateLayout call. settingsButtonTop is left at its default of 0, between
        /// campaign at -75 and help at 75.
        /// </summary>
        private int campaignButtonTop = -75;
        private int helpButtonTop = 75;
        private int creditsButtonTop = 150;
        private int quitButtonTop = 225;
        private int settingsButtonTop;

        /// <summary>
        /// Gates map rendering, camera orbiting and map updates. ShowAll sets it and HideAll clears
        /// it.
        /// </summary>
        private bool m_needToDrawAndUpdateMap;
        /// <summary>
        /// Gates drawing, hover/click handling and relayout of the buttons in the list. Overlays
        /// and pending transitions clear it through DisableAllControls.
        /// </summary>
        private bool m_needToDrawAndUpdateControls;

        private Label versionLabel;
        private Label welcomeLabel;
        private Label welcomeClickLabel;
        private ImageBox companyLogo;

        private Panel creditsPanel;
        private ImageBox creditsImage;

        private Panel splashPanel;
        private ImageBox splashImage;

        private int welcomeLabelWidth = 350;
        private int welcomeLabelHeight = 40;
        private int welcomeLeft = 50;

        private ImageBox gameLogo;

        public MainMenuScreen(MonsterShooterGame game, MaterialManager materialManager,
                              ResourceManager resourceManager, BloomComponent bloomEffect, GlowComponent glowEffect,
                              ScriptController scriptController)
            : base(game, "MainMenu")
        {
            m_materialManager = materialManager;
            m_resourceManager = resourceManager;
            m_bloomEffect = bloomEffect;
            m_glowEffect = glowEffect;
            m_scriptController = scriptController;

            // Kept in a field because every label, image and panel below is created in and added
            // to this manager, and its screen size sets their positions.
            manager = game.Manager;

            var guiPrefs = GameConfig.CurrentConfig.GUIPrefabs;
            MainMenuSettings settings = guiPrefs.MainMenuSettings;


            campaignButton = new GameButtonGUI(resourceManager)
                                 {
                                     ActiveTexture = guiPrefs.GreenButtonActive,
                                     HoveredTexture = guiPrefs.GreenButtonHovered,
                                     ClickedTexture = guiPrefs.GreenButtonClicked
                                 };
            // Centred horizontally at the minimum size, so the buttons start unscaled until
            // UpdateLayout enlarges the ones near the mouse.
            campaignButton.Rectangle = new Rectangle(manager.ScreenWidth/2 - settings.ButtonsWidthMin/2,
                                                     manager.ScreenHeight/2 + campaignButtonTop,
                                                     settings.ButtonsWidthMin, settings.ButtonsHeightMin);
            campaignButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CampaignLabel");
            campaignButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            campaignButton.HoveredSoundEnabled = true;
            campaignButton.OnClick += campaignButtonClick;
            buttons.Add(campaignButton);

            settingsButton = new GameButtonGUI(resourceManager)
                                 {
                                     ActiveTexture = guiPrefs.GreenButtonActive,
                                     HoveredTexture = guiPrefs.GreenButtonHovered,
                                     ClickedTexture = guiPrefs.GreenButtonClicked
                                 };
            settingsButton.Rectangle = new Rectangle(manager.ScreenWidth/2 - settings.ButtonsWidthMin/2,
                                                     manager.ScreenHeight/2 + settingsButtonTop,
                                                     settings.ButtonsWidthMin, settings.ButtonsHeightMin);
            settingsButton.Text = LocalizationManager.CurrentLocalization.GetStringById("SettingsLabel");
            settingsButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            settingsButton.HoveredSoundEnabled = true;
            settingsButton.OnClick += settingsButtonClick;
            buttons.Add(settingsButton);

            helpButton = new GameButtonGUI(resourceManager)
                             {
                                 ActiveTexture = guiPrefs.GreenButtonActive,
                                 HoveredTexture = guiPrefs.GreenButtonHovered,
                                 ClickedTexture = guiPrefs.GreenButtonClicked
                             };
            helpButton.Rectangle = new Rectangle(manager.ScreenWidth/2 - settings.ButtonsWidthMin/2,
                                                 manager.ScreenHeight/2 + helpButtonTop,
                                                 settings.ButtonsWidthMin, settings.ButtonsHeightMin);
            helpButton.Text = LocalizationManager.CurrentLocalization.GetStringById("HelpLabel");
            helpButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            helpButton.HoveredSoundEnabled = true;
            helpButton.OnClick += helpButtonClick;
            buttons.Add(helpButton);

            creditsButton = new GameButtonGUI(resourceManager)
                                {
                                    ActiveTexture = guiPrefs.GreenButtonActive,
                                    HoveredTexture = guiPrefs.GreenButtonHovered,
                                    ClickedTexture = guiPrefs.GreenButtonClicked
                                };
            creditsButton.Rectangle = new Rectangle(manager.ScreenWidth/2 - settings.ButtonsWidthMin/2,
                                                    manager.ScreenHeight/2 + creditsButtonTop,
                                                    settings.ButtonsWidthMin, settings.ButtonsHeightMin);
            creditsButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CreditsLabel");
            creditsButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            creditsButton.HoveredSoundEnabled = true;
            creditsButton.OnClick += creditsButtonClick;
            buttons.Add(creditsButton);

            quitButton = new GameButtonGUI(resourceManager)
                             {
                                 ActiveTexture = guiPrefs.GreenButtonActive,
                                 HoveredTexture = guiPrefs.GreenButtonHovered,
                                 ClickedTexture = guiPrefs.GreenButtonClicked
                             };
            quitButton.Rectangle = new Rectangle(manager.ScreenWidth/2 - settings.ButtonsWidthMin/2,
                                                 manager.ScreenHeight/2 + quitButtonTop,
                                                 settings.ButtonsWidthMin, settings.ButtonsHeightMin);
            quitButton.Text = LocalizationManager.CurrentLocalization.GetStringById("QuitGameLabel");
            quitButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            quitButton.HoveredSoundEnabled = true;
            quitButton.OnClick += quitButtonClick;
            buttons.Add(quitButton);

            welcomeLabel = new Label(manager);
            welcomeLabel.Init();
            welcomeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("WelcomeLabel");
            welcomeLabel.Width = welcomeLabelWidth;
            welcomeLabel.Height = welcomeLabelHeight;
            welcomeLabel.Top = manager.ScreenHeight - welcomeLabelHeight - 50;
            welcomeLabel.Left = welcomeLeft;
            welcomeLabel.Passive = true;
            welcomeLabel.Alignment = Alignment.MiddleLeft;
            // Unlike the buttons, labels and images go into the manager, which draws and updates
            // them. This screen only toggles their Visible and Enabled flags.
            manager.Add(welcomeLabel);

            welcomeClickLabel = new Label(manager);
            welcomeClickLabel.Init();
            welcomeClickLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("WelcomeClickLabel");
            welcomeClickLabel.Width = welcomeLabelWidth;
            welcomeClickLabel.Height = welcomeLabelHeight;
            welcomeClickLabel.Top = manager.ScreenHeight - welcomeLabelHeight - 20;
            welcomeClickLabel.Left = welcomeLeft;
            // This label is the only clickable one. It stays non-passive so its Click event
            // reaches changeProfileButtonClick.
            welcomeClickLabel.Passive = false;
            welcomeClickLabel.Alignment = Alignment.MiddleLeft;
            welcomeClickLabel.Click += changeProfileButtonClick;
            manager.Add(welcomeClickLabel);

            versionLabel = new Label(manager);
            versionLabel.Init();
            versionLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("VersionLabel");
            versionLabel.Width = welcomeLabelWidth;
            versionLabel.Height = welcomeLabelHeight;
            versionLabel.Top = 30;
            versionLabel.Left = welcomeLeft;
            versionLabel.Passive = true;
            versionLabel.Alignment = Alignment.MiddleLeft;
            manager.Add(versionLabel);

            companyLogo = new ImageBox(manager);
            companyLogo.Init();
            companyLogo.Image = guiPrefs.CompanyLogo;
            companyLogo.Width = guiPrefs.CompanyLogo.Width;
            companyLogo.Height = guiPrefs.CompanyLogo.Height;
            companyLogo.Top = manager.ScreenHeight - companyLogo.Height - 25;
            companyLogo.Left = manager.ScreenWidth - companyLogo.Width - 50;
            companyLogo.Passive = true;
            companyLogo.SizeMode = SizeMode.Stretched;
            manager.Add(companyLogo);

            // A full-screen panel with zero alpha. It shows the centred credits image and catches
            // a click anywhere to close itself.
            creditsPanel = new Panel(manager);
            creditsPanel.Init();
            creditsPanel.Top = 0;
            creditsPanel.Left = 0;
            creditsPanel.Width = manager.ScreenWidth;
            creditsPanel.Height = manager.ScreenHeight;
            creditsPanel.Color = new Color(255, 255, 255, 0);
            creditsPanel.Visible = false;
            creditsPanel.Click += creditsPanelClick;
            manager.Add(creditsPanel);

            creditsImage = new ImageBox(manager);
            creditsImage.Init();
            // Being parented to the panel, the image appears and disappears with it and is centred
            // using the panel's size, which equals the screen size.
            creditsImage.Parent = creditsPanel;
            creditsImage.Image = guiPrefs.CreditsImage;
            creditsImage.Width = creditsImage.Image.Width;
            creditsImage.Height = creditsImage.Image.Height;
            creditsImage.Left = creditsImage.Parent.Width/2 - creditsImage.Width/2;
            creditsImage.Top = creditsImage.Parent.Height/2 - creditsImage.Height/2;
            creditsImage.Passive = true;

            // Built the same way as the credits panel. Enter opens it, and a click anywhere closes
            // it through splashPanelClick.
            splashPanel = new Panel(manager);
            splashPanel.Init();
            splashPanel.Top = 0;
            splashPanel.Left = 0;
            splashPanel.Width = manager.ScreenWidth;
            splashPanel.Height = manager.ScreenHeight;
            splashPanel.Color = new Color(255, 255, 255, 0);
            splashPanel.Visible = false;
            splashPanel.Click += splashPanelClick;
            manager.Add(splashPanel);

            splashImage = new ImageBox(manager);
            splashImage.Init();
            splashImage.Parent = splashPanel;
            splashImage.Image = guiPrefs.SplashImage;
            splashImage.Width = splashImage.Image.Width;
            splashImage.Height = splashImage.Image.Height;
            splashImage.Left = splashImage.Parent.Width/2 - splashImage.Width/2;
            splashImage.Top = splashImage.Parent.Height/2 - splashImage.Height/2;
            splashImage.Passive = true;

            gameLogo = new ImageBox(manager);
            gameLogo.Init();
            gameLogo.Image = guiPrefs.GameLogo;
            gameLogo.Width = gameLogo.Image.Width;
            gameLogo.Height = gameLogo.Image.Height;
            gameLogo.Left = manager.ScreenWidth/2 - gameLogo.Width/2;
            gameLogo.Top = manager.ScreenHeight/2 - 250;
            gameLogo.Passive = true;
            manager.Add(gameLogo);

            // Leaves the screen invisible and disabled, with no map work, until Enter calls
            // ShowAll. This matters because the map does not exist until Initialize runs.
            HideAll();
        }

        /// <summary>
        /// Frees the map and stops the music cue when the screen is collected. The IsDisposed check
        /// avoids calling Stop on a cue that has already been disposed.
        /// </summary>
        ~MainMenuScreen()
        {
            if (m_map != null)
            {
                m_map.Dispose();
                m_map = null;
            }
            if (m_menuMusic != null)
            {
                if (!m_menuMusic.IsDisposed)
                {
                    m_menuMusic.Stop(AudioStopOptions.Immediate);
                }
                m_menuMusic = null;
            }
        }

        public override void Initialize()
        {
            base.Initialize();

            m_spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // Aspect ratio comes from the configured width and height, with a float cast so
            // integer division does not truncate it. Update keeps increasing Phi from this
            // starting angle of -π/4.
            m_camera = new ArcCamera(Config.Width/(float) Config.Height, Config.Fov);
            m_camera.Viewport = GraphicsDevice.Viewport;
            ((ArcCamera) m_camera).Phi = -MathHelper.PiOver4;

            // The background scene is loaded here rather than in the constructor because it needs
            // the Game's graphics services. Linking it to the camera lets Render and Update use
            // the orbiting view.
            m_map = Map.LoadMap(GameConfig.CurrentConfig.GUIPrefabs.MainMenuBackgroundMapPath, Game, m_materialManager,
                                m_resourceManager);
            m_map.Initialize(Game, m_materialManager, m_resourceManager);
            m_map.SceneGraph.ActiveCamera = m_camera;
        }

        /// <summary>
        /// I wanted to have sounds to load only when menu screen appears for real, not when skins are loading.
        /// </summary>
        public void SetupMusic()
        {
            // SafeGetCue may hand back null, and the null check skips playback in that case. The
            // sound name is taken from the resource manager under the "Sound" category.
            m_menuMusic =
                EngineHelper.SafeGetCue(
                    (string) m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.MainMenuMusicID, "Sound"));
            if (m_menuMusic != null)
            {
                m_menuMusic.Play();
            }
        }

        /// <summary>
        /// Stops the custom buttons from drawing and reacting by clearing the controls flag. The
        /// labels and logo stay visible but disabled, while the game logo is hidden. The map keeps
        /// drawing behind any overlay.
        /// </summary>
        private void DisableAllControls()
        {
            versionLabel.Enabled = false;
            welcomeClickLabel.Enabled = false;
            welcomeLabel.Enabled = false;
            companyLogo.Enabled = false;
            gameLogo.Visible = false;
            m_needToDrawAndUpdateControls = false;
        }

        /// <summary>
        /// Reverses DisableAllControls exactly, turning the buttons back on. It does not touch the
        /// map flag or the screen's own Enabled and Visible flags.
        /// </summary>
        private void EnableAllControls()
        {
            versionLabel.Enabled = true;
            welcomeClickLabel.Enabled = true;
            welcomeLabel.Enabled = true;
            companyLogo.Enabled = true;
            gameLogo.Visible = true;
            m_needToDrawAndUpdateControls = true;
        }

        /// <summary>
        /// Reapplies skin entries and the button font, so a skin change made on another screen
        /// shows up when the menu is shown again. The version label reuses the click label's skin
        /// entry.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(welcomeLabel, manager.Skin.Controls["Custom.Label.Welcome"]);
            Helper.SetSkin(welcomeClickLabel, manager.Skin.Controls["Custom.Label.Welcome.Click"]);
            Helper.SetSkin(versionLabel, manager.Skin.Controls["Custom.Label.Welcome.Click"]);
            campaignButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            settingsButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            helpButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            creditsButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            quitButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
        }

        /// <summary>
        /// With no current profile the welcome text is used alone. Otherwise the profile name is
        /// appended directly, so with a welcome string of "Welcome, " and a profile "Ann" the label
        /// reads "Welcome, Ann".
        /// </summary>
        private void RefreshTexts()
        {
            if (string.IsNullOrEmpty(GameConfig.CurrentConfig.ProfileManager.CurrentProfileName))
            {
                welcomeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("WelcomeLabel");
            }
            else
            {
                welcomeLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("WelcomeLabel") +
                                    GameConfig.CurrentConfig.ProfileManager.CurrentProfileName;
            }
        }

        /// <summary>
        /// Makes the screen and its manager controls visible and turns the background map on. It
        /// does not enable the buttons, so Enter calls EnableAllControls before it.
        /// </summary>
        private void ShowAll()
        {
            versionLabel.Visible = true;
            welcomeClickLabel.Visible = true;
            welcomeLabel.Visible = true;
            companyLogo.Visible = true;
            gameLogo.Visible = true;

            m_needToDrawAndUpdateMap = true;

            Enabled = true;
            Visible = true;

            RefreshAllControlsSkins();
            RefreshTexts();
        }

        /// <summary>
        /// Hides the manager controls but keeps the map running and the screen itself visible. The
        /// profile screen transition uses this so only the 3D background remains.
        /// </summary>
        private void HideAllControls()
        {
            versionLabel.Visible = false;
            welcomeClickLabel.Visible = false;
            welcomeLabel.Visible = false;
            companyLogo.Visible = false;
            gameLogo.Visible = false;
        }

        /// <summary>
        /// Does everything HideAllControls does, and also stops the map and disables and hides the
        /// whole screen. It is used at construction and when leaving for the campaign map.
        /// </summary>
        private void HideAll()
        {
            versionLabel.Visible = false;
            welcomeClickLabel.Visible = false;
            welcomeLabel.Visible = false;
            companyLogo.Visible = false;
            gameLogo.Visible = false;
            m_needToDrawAndUpdateMap = false;
            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// The state change alone triggers the move to the Map screen in GetTransition. HideAll
        /// stops rendering here meanwhile.
        /// </summary>
        private void campaignButtonClick()
        {
            state = MainMenuMenuState.Map;
            HideAll();
        }

        /// <summary>
        /// The menu stays visible, with the map still drawing, while the Settings transition is
        /// picked up.
        /// </summary>
        private void settingsButtonClick()
        {
            state = MainMenuMenuState.Settings;
            DisableAllControls();
        }

        private void helpButtonClick()
        {
            DisableAllControls();
            state = MainMenuMenuState.Help;
        }

        /// <summary>
        /// Credits open as an in-place overlay without changing state, so GetTransition does
        /// nothing and the menu stays current until the panel is clicked.
        /// </summary>
        private void creditsButtonClick()
        {
            DisableAllControls();
            creditsPanel.Visible = true;
        }

        private void creditsPanelClick(object sender, EventArgs e)
        {
            creditsPanel.Visible = false;
            EnableAllControls();
        }

        /// <summary>
        /// Opens the splash overlay the same way the credits button opens the credits overlay.
        /// </summary>
        private void splashButtonClick()
        {
            DisableAllControls();
            splashPanel.Visible = true;
        }

        /// <summary>
        /// When a profile still has to be created, the buttons stay disabled because Enter already
        /// set the CreateProfile state that GetTransition will act on.
        /// </summary>
        private void splashPanelClick(object sender, EventArgs e)
        {
            splashPanel.Visible = false;
            if (state != MainMenuMenuState.CreateProfile)
            {
                EnableAllControls();
            }
        }

        /// <summary>
        /// This label is not a GameButtonGUI and plays no built-in click sound, so the click sound
        /// is fetched by resource ID and played here.
        /// </summary>
        private void changeProfileButtonClick(object sender, EventArgs e)
        {
            state = MainMenuMenuState.ManageProfiles;
            DisableAllControls();
            HideAllControls();

            var sound = (string) m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedButtonSoundID,
                                                             "Sound");
            EngineHelper.PlaySound(sound);
        }

        private void quitButtonClick()
        {
            // The demo edition leaves through the BuyNowExit screen, which exits the game itself.
            if (GameConfig.CurrentConfig.IsDemo())
            {
                DisableAllControls();
                state = MainMenuMenuState.BuyNowExit;
                return;
            }
            Game.Exit();
        }

        /// <summary>
        /// The map and post effects draw only while the map flag is set. The buttons are drawn
        /// after them, so they sit on top of the processed scene. base.Draw comes last.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (m_needToDrawAndUpdateMap)
            {
                // Debug drawing is turned off only for this render and its previous value restored
                // afterwards, so the menu background never shows debug shapes while the global
                // setting is kept.
                bool oldDebugDrawValue = Config.DebugDraw;
                Config.DebugDraw = false;
                // The post effects draw the scene into their own targets, bloom's outermost.
                if (m_bloomEffect.Visible) m_bloomEffect.BeginDraw();
                if (m_glowEffect.Visible) m_glowEffect.BeginDraw();
                m_map.Render();
                Config.DebugDraw = oldDebugDrawValue;

                if (m_glowEffect.Visible)
                {
                    // The glow pass needs the glow buffer that the scene graph filled during
                    // Render, so this assignment must come after m_map.Render().
                    m_glowEffect.GlowTexture = m_map.SceneGraph.GlowBuffer;
                    m_glowEffect.Draw(gameTime);
                }

                if (m_bloomEffect.Visible)
                {
                    m_bloomEffect.Draw(gameTime);
                }
            }

            if (m_needToDrawAndUpdateControls)
            {
                // NonPremultiplied blending matches button textures whose colour is not multiplied
                // by alpha. Deferred mode draws the buttons in list order when End is called.
                m_spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                foreach (GameButtonGUI button in buttons)
                {
                    button.Draw(m_spriteBatch);
                }
                m_spriteBatch.End();
            }

            base.Draw(gameTime);
        }

        /// <summary>
        /// Map and button work each run only under their own flag, so the background can keep
        /// orbiting while an overlay has the buttons turned off.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            if (m_needToDrawAndUpdateMap)
            {
                ((ArcCamera) m_camera).Phi += 0.00005f;
                m_map.Update(gameTime);
            }

            if (m_needToDrawAndUpdateControls)
            {
                bool leftButton = InputService.IsMouseButtonPressed(MouseButtons.Left);
                int mouseX = InputService.MouseX;
                int mouseY = InputService.MouseY;

                // Relayout runs only when the mouse moved, so a still cursor keeps the current
                // sizes. The buttons still get the mouse state every frame for hover and click
                // detection.
                bool mouseChanged = InputService.MouseXDelta != 0 || InputService.MouseYDelta != 0;
                if (mouseChanged)
                {
                    UpdateLayout(mouseX, mouseY);
                }

                foreach (GameButtonGUI button in buttons)
                {
                    button.Update(mouseX, mouseY, leftButton);
                }
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Resizes and restacks every button from its distance to the cursor. Near buttons grow
        /// toward the Max settings and far ones shrink toward the Min settings. The horizontal
        /// centre comes from the live viewport, not the manager's screen size.
        /// </summary>
        private void UpdateLayout(int x, int y)
        {
            int screenWidth = Game.GraphicsDevice.Viewport.Width;
            int screenHeight = Game.GraphicsDevice.Viewport.Height;
            MainMenuSettings settings = GameConfig.CurrentConfig.GUIPrefabs.MainMenuSettings;

            int top = settings.ButtonsTop;
            for (int i = 0; i < buttons.Count; i++)
            {
                // Distance is measured to each button's centre from its current rectangle, so
                // sizes follow the layout from the previous call.
                int centerX = buttons[i].Rectangle.X + buttons[i].Rectangle.Width/2;
                int centerY = buttons[i].Rectangle.Y + buttons[i].Rectangle.Height/2;

                var radius = (float)Math.Sqrt((y - centerY) * (y - centerY) + (x - centerX) * (x - centerX));

                // A linear falloff clamped to 0..1. For example, with RadiusMin 50 and RadiusMax
                // 200, a cursor 125 pixels away gives (200-125)/150 = 0.5, and any distance of 50
                // or less gives 1.
                var scale = (settings.RadiusMax - radius) / (settings.RadiusMax - settings.RadiusMin);
                scale = scale > 1 ? 1 : scale < 0 ? 0 : scale;
                // Width, height and font scale are interpolated between Min and Max by the same
                // factor. With ButtonsWidthMin 200, ButtonsWidthMax 300 and a scale of 0.5 the
                // width is 250, truncated to an int.
                int buttonWidth = (int)(settings.ButtonsWidthMin * (1.0f - scale) + settings.ButtonsWidthMax * scale);
                int buttonHeight = (int)(settings.ButtonsHeightMin * (1.0f - scale) + settings.ButtonsHeightMax * scale);
                float buttonFontScale = settings.FontScaleMin * (1.0f - scale) + settings.FontScaleMax * scale;

                // The buttons above are stacked one after another from ButtonsTop. Buttons before
                // index i were already resized in this pass, so their new heights are used. With
                // ButtonsTop -100, spacing 10 and heights 40 and 50, the third button starts at
                // -100+50+60 = 10 below the screen centre.
                int cur = top;
                for (int j = 0; j < i; j++)
                {
                    cur += buttons[j].Rectangle.Height + settings.ButtonsSpacing;
                }

                // Each button is centred horizontally at its new width. Vertical positions are
                // offsets from the screen centre, which replaces the fixed offsets set in the
                // constructor.
                buttons[i].Rectangle = new Rectangle(screenWidth / 2 - buttonWidth / 2, screenHeight / 2 + cur,
                                                     buttonWidth, buttonHeight);
                buttons[i].FontScale = buttonFontScale;
            }
        }

        /// <summary>
        /// The order is important here. It restarts the music and resets the state, turns
        /// everything on, lays out the buttons around the cursor, and only then applies overlays or
        /// forced transitions that may disable the buttons again.
        /// </summary>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // A cue that is still playing is kept, so returning from another screen does not
            // restart the music. A stopped or missing cue is fetched again and played.
            if (m_menuMusic == null || !m_menuMusic.IsPlaying)
            {
                m_menuMusic =
                    EngineHelper.SafeGetCue(
                        (string) m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.MainMenuMusicID,
                                                             "Sound"));
                if (m_menuMusic != null)
                {
                    m_menuMusic.Play();
                }
            }
            state = MainMenuMenuState.None;

            EnableAllControls();
            ShowAll();

            int mouseX = InputService.MouseX;
            int mouseY = InputService.MouseY;
            UpdateLayout(mouseX, mouseY);

            // The splash overlay opens only when the splash image is wider than 512 pixels.
            // Otherwise the menu starts without it.
            if (splashImage.Image.Width > 512)
            {
                DisableAllControls();
                splashPanel.Visible = true;
            }

            // Having no current profile forces the CreateProfile transition. It also makes
            // splashPanelClick keep the buttons disabled after the splash is dismissed.
            if (string.IsNullOrEmpty(GameConfig.CurrentConfig.ProfileManager.CurrentProfileName))
            {
                state = MainMenuMenuState.CreateProfile;
                DisableAllControls();
            }

            // Arriving from the screen named "Congratulation" opens the credits overlay straight
            // away.
            if (previousScreen != null && previousScreen.Name == "Congratulation")
            {
                creditsButtonClick();
            }

            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Returns true in every case, but changes newScreen only when a click or Enter set a state
        /// other than None. The screen is looked up by the enum member's name.
        /// </summary>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (state != MainMenuMenuState.None)
            {
                newScreen = GameStateService.Screens[state.ToString()];
            }
            return true;
        }
    }
}

/*
 * Runs the game's host: it reads configuration, builds the window, graphics, input, audio, GUI and
 * game-state components, and loads options, localization, materials, resources and the saved
 * profile before registering every screen with the game-state component. Initialize does this in a
 * fixed order while a splash form runs on its own thread, and closes the splash once loading ends.
 * Update checks for a separate process, handles debug and console keys and drives tutorial
 * highlighting and materials. Draw renders the components and may save a screenshot flagged in the
 * previous Update. Unloading saves the profile and options, and exiting may launch a target read
 * from a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EngineCore.Rendering.Debug;
using EngineCore.Rendering.Materials;
using EngineCore.Rendering.Postprocess.Bloom;
using EngineCore.Rendering.Postprocess.Glow;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Properties;
using MonsterShooter.Screens;
using MonsterShooter.Screens.Demo;
using MonsterShooter.Screens.Tutorial;
using MonsterShooter.Gameplay.Tutorial;
using EngineCore.Common;
using EngineCore.Common.Localization;
using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;
using MonsterShooter.Gameplay.Common.Resources;
using MonsterShooter.Gameplay.Common.Scripts;
using Oops.Xna.Framework;
using Oops.Xna.Framework.Audio;
using Oops.Xna.Framework.GameState;
using Oops.Xna.Framework.Input;
using Oops.Xna.Framework.UI;
using TomShane.Neoforce.Controls;
using ResourceManager = EngineCore.Common.Resources.ResourceManager;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;

namespace MonsterShooter
{
    /// <summary>
    /// Game subclass that owns the shared services and components; most of its state is assigned in
    /// Initialize, so members that touch it must not run before then.
    /// </summary>
    public class MonsterShooterGame : Game
    {
        /// <summary>
        /// Win32 imports used only at the end of Initialize, and only on Windows, to raise the game
        /// window once loading is done.
        /// </summary>
        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        private SpriteBatch spriteBatch;
        private GraphicsDeviceManager graphics;

        private ScreenSpaceService screenSpace;
        private AudioComponent audio;
        private InputComponent input;
        private GameStateComponent gameState;

        private MaterialManager m_materialManager;
        private ResourceManager m_resourceManager;

        private BloomComponent m_bloomEffect;
        private GlowComponent m_glowEffect;

        private ScriptController m_scriptController;

        /// <summary>
        /// Console screen kept apart from the other screens so Update can open and close it over
        /// whichever screen is current.
        /// </summary>
        private GameConsole m_console;

        /// <summary>
        /// Neoforce Controls GUI manager.
        /// </summary>
        public Manager Manager { get; private set; }

        /// <summary>
        /// Swapping the controller removes the old one from Components and disposes it before the
        /// new one is added, so at most one controller gets updated. Assigning null just removes
        /// the current one.
        /// </summary>
        public ScriptController ScriptController
        {
            get { return m_scriptController; }
            set
            {
                if (m_scriptController != null)
                {
                    Components.Remove(m_scriptController);
                    m_scriptController.Dispose();
                    m_scriptController = null;
                }
                m_scriptController = value;
                if (m_scriptController != null)
                {
                    Components.Add(m_scriptController);
                }
            }
        }

        public MonsterShooterGame()
        {
            // Config must be loaded first, because the content manager's root directory on the
            // next line comes from it.
            Config.Load("Config.xml");

            // Set content directory: relative, so MonoGame reads it through TitleContainer, which takes
            // the code's backslash asset names (an absolute root goes to File.OpenRead as it is).
            Content = new ContentManager(Services, Config.ContentDir);
            // Set window options.
            Window.Title = "Alien Hallway";

            graphics = new GraphicsDeviceManager(this);
            // With vertical sync off, the frame rate is not tied to the display's refresh rate.
            graphics.SynchronizeWithVerticalRetrace = false;

            input = new InputComponent(this);
            audio = new AudioComponent(this);
            gameState = new GameStateComponent(this);

            Components.Add(input);
            Components.Add(audio);
            Components.Add(gameState);
            // The GUI manager is built on the same graphics device manager. The DrawOrder value
            // places it relative to the other drawable components, and its skins are read from the
            // GUI folder under the content root.
            Manager = new Manager(this, graphics, "Default");
            Manager.DrawOrder = 666;
            Manager.SkinDirectory = Path.Combine(Content.RootDirectory, "GUI");
            IsMouseVisible = true;
        }

        ~MonsterShooterGame()
        {
        }

        protected override void Initialize()
        {
            // The splash form gets its own Windows Forms message loop on this thread, so it keeps
            // painting while the long loading below blocks the game thread. Application.Run
            // returns once Application.Exit is called later in Initialize.
            Thread splashThread = new Thread(delegate()
            {
                SplashScreen form = new SplashScreen();
                form.Show();
                System.Windows.Forms.Application.Run(form);
                form.Dispose();
                form = null;
            });

            // A background thread, so the splash never keeps the process alive after the game.
            splashThread.IsBackground = true;
            splashThread.Start();

            spriteBatch = new SpriteBatch(GraphicsDevice);
            audio.SettingsFile = @"Content\Audio\Audio.xgs";

            // Setup effects.
            m_bloomEffect = new BloomComponent(this);
            m_bloomEffect.BloomQuality = 8;

            m_glowEffect = new GlowComponent(this);
            m_glowEffect.GlowQuality = 2;

            // Options have to be loaded before the back buffer settings below, which come from
            // them. They are also handed the audio, bloom and glow components so they can apply
            // their settings to them.
            GameOptions.Load();

            GameOptions.CurrentGameOptions.Initialize(audio, m_bloomEffect, m_glowEffect, GraphicsAdapter.DefaultAdapter);

            graphics.IsFullScreen = GameOptions.CurrentGameOptions.Fullscreen;
            graphics.PreferredBackBufferWidth = GameOptions.CurrentGameOptions.Width;
            graphics.PreferredBackBufferHeight = GameOptions.CurrentGameOptions.Height;
            // No multisampling: Mesa's llvmpipe crashes in multisampled shaders on arm64, whose 4x
            // sample table lies out of reach of their JIT code.
            graphics.PreferMultiSampling = false;

            // Config gets the same width and height as the back buffer, so anything reading Config
            // sees the chosen resolution.
            Config.Width = GameOptions.CurrentGameOptions.Width;
            Config.Height = GameOptions.CurrentGameOptions.Height;

            Config.Init(this);

            LocalizationManager.CurrentLocalization =
                LocalizationManager.Deserialize(@"Strings.xml");

            GameConfig.CurrentConfig =
                GameConfig.Deserialize(@"GameConfig.cfg");

            // Materials are deserialized from a path held in GameConfig, so GameConfig has to be
            // loaded on the line above first.
            m_materialManager =
                MaterialManager.Deserialize(GameConfig.CurrentConfig.Materials, this);

            m_resourceManager = new ResourceManager(this);
            // Object managers are registered under their type names before any content list is
            // read, so the lists can hand entries of those types to a registered manager.
            m_resourceManager.RegisterObjectManager(new EntitySettingsManager(this), "EntitySettings");
            m_resourceManager.RegisterObjectManager(new WeaponSettingsManager(this), "WeaponSettings");
            m_resourceManager.RegisterObjectManager(new PerkManager(this, m_resourceManager), "Perk");

            // Load resources

            ContentList resourcesContentList =
                ContentList.Deserialize(GameConfig.CurrentConfig.Resources);
            ContentList entitiesContentList =
                ContentList.Deserialize(GameConfig.CurrentConfig.Entities);
            ContentList soundsContentList =
                ContentList.Deserialize(GameConfig.CurrentConfig.Sounds);

            m_resourceManager.InitFromContentList(resourcesContentList);
            m_resourceManager.InitFromContentList(entitiesContentList);
            m_resourceManager.InitFromContentList(soundsContentList);

            // Initialize game
            GameConfig.CurrentConfig.Initialize(this, m_resourceManager);

            // Set manager for Game Config
            GameConfig.CurrentConfig.Manager = Manager;

            Manager.Initialize();

            // Load profile

            if (!String.IsNullOrEmpty(GameConfig.CurrentConfig.ProfileManager.CurrentProfileName))
            {
                // A profile is loaded only when a current profile name is set; with an empty or
                // null name the game starts with no profile.
                ProfileManager profileManager = GameConfig.CurrentConfig.ProfileManager;
                GameConfig.CurrentConfig.LoadProfile
                    (profileManager.GetProfileByName(profileManager.CurrentProfileName));
            }

            // The field is set directly rather than through the ScriptController property, so
            // nothing is removed or disposed here; the new controller is added to Components by
            // hand.
            m_scriptController = new ScriptController();

            m_scriptController.Initialize();

            Components.Add(m_scriptController);

            // Loading is done at this point, so the Windows Forms message loop is told to exit,
            // which ends the splash thread.
            System.Windows.Forms.Application.Exit();

            // Applies the fullscreen flag, the back buffer size and the multisampling choice made
            // above in one step.
            graphics.ApplyChanges();

            // Select bloom preset.
            m_bloomEffect.Settings = BloomSettings.PresetSettings[0];

            // Bloom and glow load their content after the graphics changes are applied. Their
            // visibility follows the options and is synced again on each Update.
            m_bloomEffect.LoadContent();
            m_bloomEffect.Visible = GameOptions.CurrentGameOptions.BloomEnabled;

            m_glowEffect.LoadContent();
            m_glowEffect.Visible = GameOptions.CurrentGameOptions.GlowEnabled;

            TutorialHighlighter.CurrentHighlighter = new TutorialHighlighter(this);

            // The brand screen is the only screen added already enabled and visible, so it is the
            // one shown first. The other screens start in their default state until the game-state
            // component switches to them.
            gameState.Screens.Add(new BrandScreen(this) { Enabled = true, Visible = true });
            var mainMenuScreen = new MainMenuScreen(this, m_materialManager, m_resourceManager, m_bloomEffect, m_glowEffect, m_scriptController);
            gameState.Screens.Add(mainMenuScreen);
            gameState.Screens.Add(new ManageProfilesScreen(this, m_resourceManager));
            gameState.Screens.Add(new GamePlayScreen(this, m_materialManager, m_resourceManager, m_bloomEffect, m_glowEffect));
            gameState.Screens.Add(new CreateProfileScreen(this, m_resourceManager));
            gameState.Screens.Add(new DefeatScreen(this, m_resourceManager));
            gameState.Screens.Add(new DeleteProfileScreen(this, m_resourceManager));
            gameState.Screens.Add(new MapScreen(this, m_materialManager, m_resourceManager, m_bloomEffect, m_glowEffect, m_scriptController));
            gameState.Screens.Add(new ChooseUnitsScreen(this, m_resourceManager, "ChooseUnits"));
            gameState.Screens.Add(new ChooseUnitsTutorialScreen(this, m_resourceManager, "ChooseUnitsTutorial"));
            gameState.Screens.Add(new PauseScreen(this, m_resourceManager));
            gameState.Screens.Add(new SettingsScreen(this, m_resourceManager));
            gameState.Screens.Add(new ShopScreen(this, m_resourceManager, "Shop"));
            gameState.Screens.Add(new ShopTutorialScreen(this, m_resourceManager, "ShopTutorial"));
            gameState.Screens.Add(new UpgradeScreen(this, m_resourceManager));
            gameState.Screens.Add(new VictoryScreen(this, m_resourceManager));
            gameState.Screens.Add(new CongratulationScreen(this, m_resourceManager));
            gameState.Screens.Add(new BuyNowScreen(this, m_resourceManager));
            gameState.Screens.Add(new BuyNowExitScreen(this, m_resourceManager));
            gameState.Screens.Add(new HelpScreen(this));
            // The console is registered like any other screen, with its background texture path
            // built under the content root.
            gameState.Screens.Add(m_console = new GameConsole(this, Path.Combine(Content.RootDirectory, "Textures", "Console.png"), "Console"));

            screenSpace = new ScreenSpaceService(this);
            QuadRender.Init(graphics.GraphicsDevice);
            AABBRender.Init(graphics.GraphicsDevice);
            ShapeRender.Init(graphics.GraphicsDevice);
            PhysicsRender.Init(graphics.GraphicsDevice);

            Config.Init(this);
            GameLog.WriteLine(LogLevel.Information, "Initializing...");

            // base.Initialize initializes every component added so far and then calls LoadContent,
            // so every screen above exists before any component initializes.
            base.Initialize();

            // Sound and wave banks are built after base.Initialize, using the audio component's
            // engine. Volume settings and the menu music are set up only after they exist.
            EngineHelper.MainSoundBank = new SoundBank(audio.AudioEngine, @"Content\Audio\Sound Bank.xsb");
            EngineHelper.MainWaveBank = new WaveBank(audio.AudioEngine, @"Content\Audio\Wave Bank.xwb");

            GameOptions.CurrentGameOptions.ApplyVolumeSettings();

            mainMenuScreen.SetupMusic();

            GameConfig.CurrentConfig.GameHUD.UpdateLayout();
            GameConfig.CurrentConfig.GameToolbar.UpdateLayout();
            if (OperatingSystem.IsWindows())
            {
                // hWndInsertAfter 0 is the top of the Z-order; the flags 0x0001 and 0x0002 are
                // SWP_NOSIZE and SWP_NOMOVE, so the window keeps its size and position and is only
                // raised, then given focus.
                SetWindowPos(Window.Handle, 0, 0, 0, 0, 0, 0x0001 | 0x0002);
                SetForegroundWindow(Window.Handle);
            }
        }

        protected override void LoadContent()
        {
            GameLog.WriteLine(LogLevel.Information, "Loading prefabs...");

            base.LoadContent();
        }

        /// <summary>
        /// Saves the profile and options before the effects unload, so settings are written even if
        /// unloading later fails.
        /// </summary>
        protected override void UnloadContent()
        {
            // Save profile
            GameConfig.CurrentConfig.SaveProfile();

            GameOptions.CurrentGameOptions.Save();

            if (m_glowEffect != null)
            {
                m_glowEffect.UnloadContent();
            }

            if (m_bloomEffect != null)
            {
                m_bloomEffect.UnloadContent();
            }

            GameLog.WriteLine(LogLevel.Information, "Unloading prefabs...");
            GameLog.WriteLine(LogLevel.Information, "Exiting...");

            base.UnloadContent();
        }

        /// <summary>
        /// Debug toggles: each of F4 to F7 flips one Config flag every time its key press is seen,
        /// so pressing the same key twice restores the flag.
        /// </summary>
        protected void UpdateConfigParameters()
        {
            if (input.IsKeyPressed(Keys.F4))
            {
                Config.EnableSounds = !Config.EnableSounds;
            }
            if (input.IsKeyPressed(Keys.F5))
            {
                Config.EnableCustomEffects = !Config.EnableCustomEffects;
            }
            if (input.IsKeyPressed(Keys.F6))
            {
                Config.EnableParticleEffects = !Config.EnableParticleEffects;
            }
            if (input.IsKeyPressed(Keys.F7))
            {
                Config.DynamicLighting = !Config.DynamicLighting;
            }
        }

        protected override void Update(GameTime gameTime)
        {
            var timeSpan = gameTime.TotalGameTime;
            double totalSeconds = timeSpan.TotalSeconds;
            // The scan runs on every Update during each second whose whole part is a multiple of
            // 4. For example, at 4.3 s (int)4.3 is 4 and 4 % 4 is 0, so it runs; at 5.1 s it does
            // not. It also runs from the very first frame, at 0 s.
            if ((int)totalSeconds % 4 == 0)
            {
                bool preloaderRunning = false;
                Process[] process = Process.GetProcesses();
                foreach (Process prc in process)
                {
                    if (prc.ProcessName.Contains("Preloader"))
                    {
                        preloaderRunning = true;
                        break;
                    }
                }
                if (!preloaderRunning)
                {
                    // When no running process has "Preloader" in its name, the game exits.
                    Exit();
                }
            }

            // Visibility is copied from the options every frame, so changes made on the settings
            // screen take effect without extra calls.
            m_glowEffect.Visible = GameOptions.CurrentGameOptions.GlowEnabled;
            m_bloomEffect.Visible = GameOptions.CurrentGameOptions.BloomEnabled;

            // Input handling

            if (input.IsKeyPressed(Keys.F12))
            {
                // The flag is only set here; the screenshot is taken in the next Draw, after that
                // frame has been rendered.
                m_takeScreen = true;
            }

            UpdateConfigParameters();

            // The tilde key opens the console over the current screen. While it is shown, the
            // console reads the same key to slide out, and its transition hides it again.
            GameScreen currentScreen = gameState.CurrentScreen;
            if (m_console.Visible)
            {
                m_console.GetTransition(gameTime, ref currentScreen);
            }
            else if (input.IsKeyPressed(Keys.OemTilde))
            {
                m_console.Enter(gameTime, ref currentScreen);
            }

            // The console is opened or closed before base.Update, so the components update in the
            // same frame the console appears or disappears.
            base.Update(gameTime);

            TutorialHighlighter.CurrentHighlighter.Update(gameTime);

            if (m_materialManager != null)
            {
                // Materials advance by the frame's elapsed time in seconds, after all the
                // components have updated.
                m_materialManager.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        protected override void OnDeactivated(object sender, System.EventArgs args)
        {
            // The mute flag is forced on only while the volumes are applied, then set back, so the
            // stored option stays as it was. OnActivated reapplies the volumes with the real
            // setting when the window regains focus.
            bool prevMute = GameOptions.CurrentGameOptions.Mute;
            GameOptions.CurrentGameOptions.Mute = true;
            GameOptions.CurrentGameOptions.ApplyVolumeSettings();
            GameOptions.CurrentGameOptions.Mute = prevMute;

            base.OnDeactivated(sender, args);
        }

        protected override void OnActivated(object sender, System.EventArgs args)
        {
            // MonoGame raises Activated before Initialize has loaded the options.
            GameOptions.CurrentGameOptions?.ApplyVolumeSettings();

            base.OnActivated(sender, args);
        }

        /// <summary>
        /// Reads the whole file named "link" in the working directory and hands its text to the
        /// shell to open. Any exception, such as a missing file, is caught and ignored, so exiting
        /// goes on either way.
        /// </summary>
        protected void tryOpenLink()
        {
            try
            {
                using (System.IO.StreamReader sr = new System.IO.StreamReader("link"))
                {
                    string line = sr.ReadToEnd();
                    System.Diagnostics.Process.Start(new ProcessStartInfo(line) { UseShellExecute = true });
                }
            }
            catch (Exception) { }
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            tryOpenLink();
            base.OnExiting(sender, args);
        }

        /// <summary>
        /// Set by F12 in Update and cleared after the screenshot is written in Draw.
        /// </summary>
        bool m_takeScreen;

        /// <summary>
        /// Everything is drawn first, including the tutorial highlight, so the screenshot taken
        /// afterwards holds the finished frame.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            base.Draw(gameTime);

            TutorialHighlighter.CurrentHighlighter.Draw();

            if (m_takeScreen)
            {
                // The screenshot texture uses the back buffer's own size and format, so the
                // back buffer data fits it.
                PresentationParameters pp = GraphicsDevice.PresentationParameters;

                int width = pp.BackBufferWidth;
                int height = pp.BackBufferHeight;
                SurfaceFormat format = pp.BackBufferFormat;

                using Texture2D screenshotTexture =
                    new Texture2D(GraphicsDevice, width, height, false, format);

                string file = EngineHelper.GetFilenameWithDate("Screen_", ".png");

                file = Path.Combine(PathHelper.ScreensDirectory, file);

                // One Color per pixel. For a 1280×720 back buffer that is 921,600 entries, which
                // are read from the back buffer, copied into the texture and written as a PNG in
                // the screens directory under a name that starts with "Screen_" and carries the
                // date.
                Color[] data = new Color[width * height];
                GraphicsDevice.GetBackBufferData(data);
                screenshotTexture.SetData(data);
                using FileStream stream = File.Create(file);
                screenshotTexture.SaveAsPng(stream, width, height);

                // Cleared after the file is written, so one F12 press gives one screenshot.
                m_takeScreen = false;
            }
        }
    }
}

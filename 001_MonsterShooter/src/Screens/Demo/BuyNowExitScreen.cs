namespace MonsterShooter.Screens.Demo
{
    using EngineCore.Common;
    using EngineCore.Common.Localization;
    using EngineCore.Common.Resources;
    using Gameplay.Common;
    using Gameplay.Common.GUI;
    using Input;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Oops.Xna.Framework.GameState;
    using System.Diagnostics;
    using TomShane.Neoforce.Controls;
    using EventArgs = TomShane.Neoforce.Controls.EventArgs;

    /// <summary>
    /// Defines state of game.
    /// </summary>
    internal class BuyNowExitScreen : GameScreen
    {
        /// <summary>
        /// Control manager.
        /// </summary>
        private Manager manager;

        /// <summary>
        /// Panel.
        /// </summary>
        private Panel panel;

        /// <summary>
        /// Nag screen 1.
        /// </summary>
        private ImageBox nagScreen1;

        /// <summary>
        /// Nag screen 2.
        /// </summary>
        private ImageBox nagScreen2;

        /// <summary>
        /// Nag screen 3.
        /// </summary>
        private ImageBox nagScreen3;

        /// <summary>
        /// Background.
        /// </summary>
        private ImageBox background;

        /// <summary>
        /// Exit button.
        /// </summary>
        private SoundButton exitButton;

        /// <summary>
        /// Buy button.
        /// </summary>
        private SoundButton buyButton;

        /// <summary>
        /// Timer.
        /// </summary>
        private float timer;

        /// <summary>
        /// Help image index.
        /// </summary>
        int helpImageIndex;

        /// <summary>
        /// Time to wait.
        /// </summary>
        private float timeToWait = 15.0f;

        /// <summary>
        /// Represents buttons width.
        /// </summary>
        private int buttonsWidth = 190;

        /// <summary>
        /// Represents buttons height.
        /// </summary>
        private int buttonsHeight = 30;

        /// <summary>
        /// Represents buttons top.
        /// </summary>
        private int buttonTop = 473;

        /// <summary>
        /// Represents buttons height spacing.
        /// </summary>
        private int buttonsHeightSpacing = 7;

        /// <summary>
        /// Represents button right.
        /// </summary>
        private int buttonRight = 42;

        /// <summary>
        /// Initializes a new instance of the BuyNowExitScreen class.
        /// </summary>
        public BuyNowExitScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "BuyNowExit")
        {
            manager = game.Manager;
            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

            // The panel covers the whole screen with a fully transparent color, so the stretched
            // background image supplies what is seen behind the reminder images.
            panel = new Panel(manager);
            panel.Init();
            panel.Top = 0;
            panel.Left = 0;
            panel.Width = manager.ScreenWidth;
            panel.Height = manager.ScreenHeight;
            panel.Color = new Color(255, 255, 255, 0);
            panel.Visible = false;
            manager.Add(panel);

            background = new ImageBox(manager);
            background.Init();
            background.Parent = panel;
            background.SizeMode = SizeMode.Stretched;
            background.Image = guiPrefabs.OpaqueGrayForHelpImage;
            background.Width = manager.ScreenWidth;
            background.Height = manager.ScreenHeight;
            background.Left = 0;
            background.Top = 0;
            background.Passive = true;

            nagScreen1 = new ImageBox(manager);
            nagScreen1.Init();
            nagScreen1.Parent = panel;
            nagScreen1.Image = guiPrefabs.NagScreen1;
            nagScreen1.Width = nagScreen1.Image.Width;
            nagScreen1.Height = nagScreen1.Image.Height;
            // Each image is centered in the panel, using integer halves of the panel size and the
            // image size.
            nagScreen1.Left = nagScreen1.Parent.Width / 2 - nagScreen1.Width / 2;
            nagScreen1.Top = nagScreen1.Parent.Height / 2 - nagScreen1.Height / 2;
            nagScreen1.StayOnTop = true;
            nagScreen1.Passive = true;

            nagScreen2 = new ImageBox(manager);
            nagScreen2.Init();
            nagScreen2.Parent = panel;
            nagScreen2.Image = guiPrefabs.NagScreen2;
            nagScreen2.Width = nagScreen2.Image.Width;
            nagScreen2.Height = nagScreen2.Image.Height;
            nagScreen2.Left = nagScreen2.Parent.Width / 2 - nagScreen2.Width / 2;
            nagScreen2.Top = nagScreen2.Parent.Height / 2 - nagScreen2.Height / 2;
            nagScreen2.StayOnTop = true;
            nagScreen2.Passive = true;

            nagScreen3 = new ImageBox(manager);
            nagScreen3.Init();
            nagScreen3.Parent = panel;
            nagScreen3.Image = guiPrefabs.NagScreen3;
            nagScreen3.Width = nagScreen3.Image.Width;
            nagScreen3.Height = nagScreen3.Image.Height;
            nagScreen3.Left = nagScreen3.Parent.Width / 2 - nagScreen3.Width / 2;
            nagScreen3.Top = nagScreen3.Parent.Height / 2 - nagScreen3.Height / 2;
            nagScreen3.StayOnTop = true;
            nagScreen3.Passive = true;
            
            buyButton = new SoundButton(manager, resourceManager);
            buyButton.Init();
            buyButton.Parent = panel;
            buyButton.StayOnTop = true;
            buyButton.Width = buttonsWidth;
            buyButton.Height = buttonsHeight;
            // Both buttons are right-aligned to the first image: its right edge minus 42 minus the
            // button width of 190. They are placed relative to the first image only, which assumes
            // all three images are the same size.
            buyButton.Left = nagScreen1.Left + nagScreen1.Width - buttonRight - buttonsWidth;
            buyButton.Top = nagScreen1.Top + buttonTop;
            buyButton.Text = LocalizationManager.CurrentLocalization.GetStringById("BuyExitButtonText");
            buyButton.Click += new EventHandler(buyButton_Click);            

            exitButton = new SoundButton(manager, resourceManager);
            exitButton.Init();
            exitButton.Parent = panel;
            exitButton.StayOnTop = true;
            exitButton.Width = buttonsWidth;
            exitButton.Height = buttonsHeight;
            exitButton.Left = nagScreen1.Left + nagScreen1.Width - buttonRight - buttonsWidth;
            // The exit button sits one button height plus a spacing below the buy button: 473 + 30
            // + 7 = 510 pixels below the image's top edge.
            exitButton.Top = nagScreen1.Top + buttonTop + buttonsHeight + buttonsHeightSpacing;
            exitButton.Text = LocalizationManager.CurrentLocalization.GetStringById("QuitGameLabel");
            exitButton.Click += new EventHandler(exitButton_Click);

            HideAllControls();
        }

        /// <summary>
        /// Refresh all control skins from manager controls.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(buyButton, manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(exitButton, manager.Skin.Controls["Custom.Button.Blue"]);
        }

        /// <summary>
        /// Shows All controls.
        /// </summary>
        private void ShowAllControls()
        {
            panel.Visible = true;
            panel.Focused = true;

            RefreshAllControlsSkins();

            Visible = true;
        }

        /// <summary>
        /// Hides All controls.
        /// </summary>
        private void HideAllControls()
        {
            panel.Visible = false;
            Visible = false;
        }

        /// <summary>
        /// Handles the buy button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void buyButton_Click(object sender, EventArgs e)
        {
            // The buy link is read from the localized string table under "CompanyURL". The process
            // is started with that text, and the game exits right after.
            ProcessStartInfo Info = new ProcessStartInfo(LocalizationManager.CurrentLocalization.GetStringById("CompanyURL")) { UseShellExecute = true };
            Process.Start(Info);
            Game.Exit();            
        }

        /// <summary>
        /// Handles the exit button click control event.
        /// </summary>
        /// <param name="sender">Sender control.</param>
        /// <param name="e">Click UI control event argument.</param>
        private void exitButton_Click(object sender, EventArgs e)
        {
            Game.Exit();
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
            ShowAllControls();
            // The countdown starts at the full period of 15 seconds, so the first image shows
            // first on every entry.
            timer = timeToWait;            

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
            // The timer runs down from 15 to zero and then wraps back to 15, making each image
            // cycle last about 15 seconds.
            if (timer > 0.0f)
            {
                timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                timer = timeToWait;                
            }

            // These checks run in order, so the last condition that holds wins. With a 15-second
            // period, a timer above 10 shows image 0, above 5 shows image 1, and 5 or less shows
            // image 2.
            if (timer <= timeToWait)
            {
                helpImageIndex = 0;
            }

            if (timer <= timeToWait * 2.0f / 3.0f)
            {
                helpImageIndex = 1;
            }

            if (timer <= timeToWait * 1.0f / 3.0f)
            {
                helpImageIndex = 2;
            }


            // GetTransition never changes newScreen, so this screen only ever ends through
            // Game.Exit.
            UpdateImages();
            return true;
        }

        /// <summary>
        /// Update images depending on helpImageIndex.
        /// </summary>
        private void UpdateImages()
        {
            // Exactly one image is visible for each index. Any index other than 0, 1 or 2 leaves
            // visibility unchanged.
            switch (helpImageIndex)
            {
                case 0:
                    nagScreen1.Visible = true;
                    nagScreen2.Visible = false;
                    nagScreen3.Visible = false;
                    break;
                case 1:
                    nagScreen1.Visible = false;
                    nagScreen2.Visible = true;
                    nagScreen3.Visible = false;
                    break;
                case 2:
                    nagScreen1.Visible = false;
                    nagScreen2.Visible = false;
                    nagScreen3.Visible = true;
                    break;                
                default:
                    break;
            }
        }        
    }
}

/*
 * A full-screen help overlay that pages through three centered images, one per click, then returns
 * to the screen that opened it. The constructor builds a transparent panel holding a stretched
 * gray background and the three images, then hides it all. Enter resets the state, shows the first
 * image and stores the previous screen. Panel clicks advance helpImageIndex, and after the third
 * image they set state to Back. GetTransition then hands back the stored previous screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Common;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;

namespace MonsterShooter.Screens
{
    class HelpScreen : GameScreen
    {
        enum HelpMenuState
        { None, Back};

        HelpMenuState state;
        GameScreen previousScreen;
        Manager manager;

        Panel helpPanel;
        ImageBox helpImage1;
        ImageBox helpImage2;
        ImageBox helpImage3;
        ImageBox background;
        /// <summary>
        /// Which image is showing: ShowAllControls sets it to 0, and each click adds one. Values 1
        /// and 2 select the second and third image; anything higher closes the overlay.
        /// </summary>
        int helpImageIndex;

        public HelpScreen(MonsterShooterGame game)
            : base(game, "Help")
        {
            manager = game.Manager;

            var gui = GameConfig.CurrentConfig.GUIPrefabs;

            helpPanel = new Panel(manager);
            helpPanel.Init();
            helpPanel.Top = 0;
            helpPanel.Left = 0;
            helpPanel.Width = manager.ScreenWidth;
            helpPanel.Height = manager.ScreenHeight;
            // The panel's own color has zero alpha, so the visible backdrop comes from the
            // background image added below.
            helpPanel.Color = new Color(255, 255, 255, 0);
            helpPanel.Visible = false;
            // The background and the images are all Passive, so a click anywhere on the screen is
            // handled by the panel.
            helpPanel.Click += helpPanelClick;
            manager.Add(helpPanel);

            background = new ImageBox(manager);
            background.Init();
            background.Parent = helpPanel;
            background.SizeMode = SizeMode.Stretched;
            background.Image = gui.OpaqueGrayForHelpImage;
            background.Width = manager.ScreenWidth;
            background.Height = manager.ScreenHeight;
            background.Left = 0;
            background.Top = 0;
            background.Passive = true;

            helpImage1 = new ImageBox(manager);
            helpImage1.Init();
            helpImage1.Parent = helpPanel;
            helpImage1.Image = gui.HelpImage1;
            helpImage1.Width = helpImage1.Image.Width;
            helpImage1.Height = helpImage1.Image.Height;
            // Centers the image in the panel. For example, a panel 800 wide and an image 400 wide
            // give Left = 400 - 200 = 200.
            helpImage1.Left = helpImage1.Parent.Width / 2 - helpImage1.Width / 2;
            helpImage1.Top = helpImage1.Parent.Height / 2 - helpImage1.Height / 2;
            helpImage1.StayOnTop = true;
            helpImage1.Passive = true;

            helpImage2 = new ImageBox(manager);
            helpImage2.Init();
            helpImage2.Parent = helpPanel;
            helpImage2.Image = gui.HelpImage2;
            helpImage2.Width = helpImage2.Image.Width;
            helpImage2.Height = helpImage2.Image.Height;
            helpImage2.Left = helpImage2.Parent.Width / 2 - helpImage2.Width / 2;
            helpImage2.Top = helpImage2.Parent.Height / 2 - helpImage2.Height / 2;
            helpImage2.StayOnTop = true;
            helpImage2.Passive = true;

            helpImage3 = new ImageBox(manager);
            helpImage3.Init();
            helpImage3.Parent = helpPanel;
            helpImage3.Image = gui.HelpImage3;
            helpImage3.Width = helpImage3.Image.Width;
            helpImage3.Height = helpImage3.Image.Height;
            helpImage3.Left = helpImage3.Parent.Width / 2 - helpImage3.Width / 2;
            helpImage3.Top = helpImage3.Parent.Height / 2 - helpImage3.Height / 2;
            helpImage3.StayOnTop = true;
            helpImage3.Passive = true;

            // The controls start hidden; Enter shows them through ShowAllControls.
            HideAllControls();

        }

        private void ShowAllControls()
        {
            helpPanel.Visible = true;
            helpPanel.Focused = true;
            // Reset so that each visit starts on the first image.
            helpImageIndex = 0;
            helpImage1.Visible = true;
            helpImage2.Visible = false;
            helpImage3.Visible = false;

            Visible = true;
        }

        private void HideAllControls()
        {
            helpPanel.Visible = false;
            Visible = false;
        }

        void helpPanelClick(object sender, EventArgs e)
        {
            // Trace: the first click gives 1 and shows image 2. The second gives 2 and shows image
            // 3. The third gives 3, falls to default, hides the overlay and sets Back.
            helpImageIndex++;
            switch (helpImageIndex)
            {
                case 1:
                    helpImage1.Visible = false;
                    helpImage2.Visible = true;
                    helpImage3.Visible = false;
                    break;
                case 2:
                    helpImage1.Visible = false;
                    helpImage2.Visible = false;
                    helpImage3.Visible = true;
                    break;
                default:
                    HideAllControls();
                    state = HelpMenuState.Back;
                    break;
            }
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Clears a Back left from an earlier visit. Without this, GetTransition would leave at
            // once on re-entry.
            state = HelpMenuState.None;

            ShowAllControls();

            // Kept so that GetTransition can return to this screen once the images are done.
            this.previousScreen = previousScreen;

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            switch (state)
            {
                case HelpMenuState.Back:
                    // While the state is None, newScreen keeps the value it was passed. The method
                    // returns true in both cases.
                    newScreen = previousScreen;
                    break;
                case HelpMenuState.None:
                    break;
            }

            return true;
        }
    }
}

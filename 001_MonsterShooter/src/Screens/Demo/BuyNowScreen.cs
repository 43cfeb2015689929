/*
 * Shows a window offering the full product, with an OK button that returns to whichever screen
 * opened it and a buy button that opens a localized link and exits the game. The constructor
 * builds the Neoforce window, label and two sound buttons once and hides them. Enter resets the
 * state, shows the window and remembers the previous screen. The OK click only sets a state flag,
 * and GetTransition reads that flag on a later pass to hand control back and hide the controls
 * again.
 */
using System;
using System.Windows.Forms;
using EngineCore.Common.Localization;
using EngineCore.Common.Resources;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using Button = TomShane.Neoforce.Controls.Button;
using ComboBox = TomShane.Neoforce.Controls.ComboBox;
using Label = TomShane.Neoforce.Controls.Label;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;

namespace MonsterShooter.Screens.Demo
{
    internal class BuyNowScreen : GameScreen
    {
        /// <summary>
        /// Set to Back by the OK button and reset to None on every Enter; GetTransition switches
        /// screens only while it is Back.
        /// </summary>
        private BuyNowMenuState state;

        /// <summary>
        /// Captured in Enter and handed back as the new screen when the player presses OK.
        /// </summary>
        private GameScreen previousScreen;
        private Manager manager;
        private Window window;
        private Input.SoundButton okButton;
        private Input.SoundButton buyButton;
        private Label label;

        private int windowWidth = 600;
        private int windowHeight = 300;

        private int labelHeight = 150;
        private int labelTop = 20;
        private int labelWidthSpacing = 20;

        private int buttonsBottom = 30;
        private int buttonsWidth = 150;
        private int buttonsHeight = 30;

        private int buttonsLeft = 30;
        /// <summary>
        /// Gap kept between the OK button's right edge and the window's client right edge; the buy
        /// button instead sits buttonsLeft in from the left edge.
        /// </summary>
        private int buttonsRight = 76;

        public BuyNowScreen(MonsterShooterGame game, ResourceManager resourceManager)
            : base(game, "BuyNow")
        {
            manager = game.Manager;
            window = new Window(manager);
            window.Init();
            window.Width = windowWidth;
            window.Height = windowHeight;
            window.Center();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("BuyNowWindowTitle");
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            window.Passive = false;
            window.Shadow = false;
            manager.Add(window);

            label = new Label(manager);
            label.Init();
            label.Parent = window;
            label.StayOnTop = true;
            label.Alignment = Alignment.MiddleCenter;
            // Leaves labelWidthSpacing on each side: with the 600-wide window the label is 600 - 2
            // * 20 = 560 wide.
            label.Width = label.Parent.Width - labelWidthSpacing * 2;
            label.Height = labelHeight;
            label.Top = labelTop;
            label.Left = label.Parent.ClientWidth / 2 - label.Width / 2 - 20;
            label.Text = LocalizationManager.CurrentLocalization.GetStringById("BuyNowWindowText");

            okButton = new Input.SoundButton(manager, resourceManager);
            okButton.Init();
            okButton.Parent = window;
            okButton.Width = buttonsWidth;
            okButton.Height = buttonsHeight;
            // Right-aligns the OK button: its left edge sits buttonsWidth + buttonsRight, that is
            // 150 + 76 = 226, in from the client width.
            okButton.Left = okButton.Parent.ClientWidth - okButton.Width - buttonsRight;
            // Both buttons share this top, so their bottom edges stay buttonsBottom (30) above the
            // client bottom.
            okButton.Top = okButton.Parent.ClientHeight - buttonsBottom - buttonsHeight;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Click += okButton_Click;

            buyButton = new Input.SoundButton(manager, resourceManager);
            buyButton.Init();
            buyButton.Parent = window;
            buyButton.Width = buttonsWidth;
            buyButton.Height = buttonsHeight;
            buyButton.Left = buttonsLeft;
            buyButton.Top = buyButton.Parent.ClientHeight - buttonsBottom - buttonsHeight;
            buyButton.Text = LocalizationManager.CurrentLocalization.GetStringById("BuyButtonText");
            buyButton.Click += buyButton_Click;

            // The window is built hidden and only becomes visible when Enter calls
            // ShowAllControls.
            HideAllControls();
        }

        /// <summary>
        /// Runs every time ShowAllControls runs, so the custom skins are reapplied on each visit,
        /// not only at construction.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(label, manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(okButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(buyButton, manager.Skin.Controls["Custom.Button.Green"]);
        }

        private void ShowAllControls()
        {
            window.Visible = true;
            window.Focused = true;

            RefreshAllControlsSkins();

            // This is the screen's own Visible flag, separate from the window's.
            Visible = true;
        }

        private void HideAllControls()
        {
            window.Visible = false;

            Visible = false;
        }

        private void buyButton_Click(object sender, EventArgs e)
        {
            // UseShellExecute lets the shell open the localized target with its default handler,
            // and the game exits right after the launch request.
            var process = new System.Diagnostics.ProcessStartInfo(LocalizationManager.CurrentLocalization.GetStringById("BuyURL")) { UseShellExecute = true };
            System.Diagnostics.Process.Start(process);
            Game.Exit();
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // Only records the request; the actual screen change happens in GetTransition.
            state = BuyNowMenuState.Back;
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            state = BuyNowMenuState.None;

            ShowAllControls();

            this.previousScreen = previousScreen;

            base.Enter(gameTime, ref previousScreen);
        }

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // None keeps the current screen and Back hands back the screen saved in Enter. The
            // state is not cleared here, so Enter's reset to None is what keeps a later visit from
            // leaving at once.
            switch (state)
            {
                case BuyNowMenuState.None:
                    break;
                case BuyNowMenuState.Back:
                    newScreen = previousScreen;

                    HideAllControls();
                    break;
            }

            // Returns true whether or not newScreen was changed.
            return true;
        }

        enum BuyNowMenuState
        {
            None,
            Back
        }
    }
}

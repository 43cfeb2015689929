/*
 * Shows a window on top describing one unit's upgrade, CurrentUnit, and lets the player buy it
 * with Ok or leave with Cancel. The constructor builds every control once and hides them. Enter
 * resets the state, fills and shows the window from CurrentUnit and remembers the previous screen.
 * The Ok and Cancel handlers hide the window and set the Back state; they can be reached by mouse,
 * or by Enter and Escape while this is the current screen. GetTransition then returns to the
 * remembered screen. Ok also calls CurrentUnit.Buy before hiding.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Input;
using MonsterShooter.Gameplay.Common;
using EngineCore.Common.Localization;
using GameScreen = Oops.Xna.Framework.GameState.GameScreen;
namespace MonsterShooter.Screens
{
    class UpgradeScreen : GameScreen
    {
        /// <summary>
        /// None while the window is open; Back after Ok or Cancel, which makes GetTransition return
        /// to the previous screen.
        /// </summary>
        enum UpgradeMenuState
        {
            None,
            Back
        }

        UpgradeMenuState state;

        /// <summary>
        /// Window size in pixels; the button and label positions below are offsets inside it.
        /// </summary>
        int upgradeWindowWidth = 600;
        int upgradeWindowHeight = 300;

        /// <summary>
        /// Horizontally Ok spans 370 to 520 and Cancel 20 to 170; vertically both span 210 to 240
        /// in the 600 by 300 window.
        /// </summary>
        int okButtonWidth = 150;
        int okButtonHeight = 30;
        int okButtonTop = 210;
        int okButtonLeft = 370;

        int cancelButtonWidth = 150;
        int cancelButtonHeight = 30;
        int cancelButtonTop = 210;
        int cancelButtonLeft = 20;

        /// <summary>
        /// Left edge of the label column, to the right of the unit picture, which spans 50 to 133
        /// from the client left.
        /// </summary>
        int labelsLeft = 160;

        /// <summary>
        /// Captured in Enter; the screen returns to it once state becomes Back.
        /// </summary>
        GameScreen m_previousScreen;

        /// <summary>
        /// Must be set before Enter, because showing the window reads its image, title, cost,
        /// upgrade description and IsNew flag.
        /// </summary>
        public MonsterShooter.Gameplay.Entities.UnitInfo CurrentUnit { get; set; }


        Manager manager;

        Window window; 
        ImageBox backImage;
        ImageBox image;

        ImageBox newImage;

        #region Labels
        //Title
        Label title;

        //Cost
        Label costLabel;

        //Description
        Label description;

        //Additional description
        Label additionalDescription;
        #endregion

        #region Buttons
        //Ok and cancel button
        SoundButton okButton;
        SoundButton cancelButton;
        #endregion

        public UpgradeScreen(MonsterShooterGame game, EngineCore.Common.Resources.ResourceManager resourceManager) : base(game, "Upgrade") {
            
            manager = game.Manager;

            window = new Window(manager);
            window.Init();
            window.Width = upgradeWindowWidth;
            window.Height = upgradeWindowHeight;
            // Centred once at the size set above; the window cannot be moved or resized and stays
            // on top.
            window.Center();
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.IconVisible = false;
            window.CloseButtonVisible = false;
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("UpgradeUnitWindowTitle");

            manager.Add(window);

            #region Images and labels

            #region Image
            backImage = new ImageBox(manager);
            backImage.Init();
            backImage.Parent = window;
            backImage.Passive = true;
            backImage.Image = MonsterShooter.Gameplay.Common.GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureNormal;
            backImage.SizeMode = SizeMode.Stretched;

            // The background frame is 83 by 87 pixels at (50, 40) from the window's client origin;
            // the unit picture is a child that fills it.
            backImage.Width = 83;
            backImage.Height = 87;
            backImage.Top = backImage.Parent.ClientTop + 40;
            backImage.Left = backImage.Parent.ClientLeft + 50;

            image = new ImageBox(manager);
            image.Init();
            image.Parent = backImage;
            image.Passive = true;
            image.SizeMode = SizeMode.Stretched;

            // The unit picture fills the background's client area and is stretched to it.
            image.Width = image.Parent.ClientWidth;
            image.Height = image.Parent.ClientHeight;
            image.Top = image.Parent.ClientTop;
            image.Left = image.Parent.ClientLeft;
            #endregion

            #region newImage
            newImage = new ImageBox(manager);
            newImage.Init();
            newImage.Parent = window;
            newImage.Passive = true;
            newImage.Image = MonsterShooter.Gameplay.Common.GameConfig.CurrentConfig.GUIPrefabs.NewTexture;
            newImage.SizeMode = SizeMode.Stretched;

            // The "new" badge is 50 by 50 at (50, 50) from the frame's corner. It covers the lower
            // right of the 83 by 87 frame and reaches 17 pixels past its right edge and 13 pixels
            // past its bottom.
            newImage.Left = backImage.Left + 50;
            newImage.Top = backImage.Top + 50;
            newImage.Width = 50;
            newImage.Height = 50;
            #endregion

            #region Title
            
            title = new Label(manager);
            title.Init();
            title.Name = "Title";

            title.Parent = window;
            title.Passive = true;
            title.Left = labelsLeft;
            // Label rows: title at 40, cost at 64, description from 90 to 150, additional
            // description from 150, all starting at labelsLeft.
            title.Top = 40;
            title.Width = 300;
            title.Height = 30;
            #endregion

            #region Cost
            costLabel = new Label(manager);
            costLabel.Init();

            costLabel.Parent = window;
            costLabel.Passive = true;
            costLabel.Left = labelsLeft;
            costLabel.Top = 64;
            costLabel.Width = 300;
            costLabel.Height = 30;
            #endregion

            #region Description
            description = new Label(manager);
            description.Init();

            description.Parent = window;
            description.Passive = true;

            description.Left = labelsLeft;
            description.Top = 90;
            description.Width = 400;
            description.Height = 60;

            #endregion

            #region Additional description
            additionalDescription = new Label(manager);
            additionalDescription.Init();

            additionalDescription.Parent = window;
            additionalDescription.Passive = true;

            additionalDescription.Left = labelsLeft;
            additionalDescription.Top = 150;
            additionalDescription.Width = 400;
            additionalDescription.Height = 30;
            #endregion
            #endregion

            #region Buttons
            //Ok and cancel buttons
            okButton = new SoundButton(manager, resourceManager);
            okButton.Init();
            okButton.Parent = window;
            okButton.Text = LocalizationManager.CurrentLocalization.GetStringById("OkButtonText");
            okButton.Width = okButtonWidth;
            okButton.Height = okButtonHeight;
            okButton.Top = okButtonTop;
            okButton.Left = okButtonLeft;
            okButton.Click += okButton_Click;


            cancelButton = new SoundButton(manager, resourceManager);
            cancelButton.Init();
            cancelButton.Parent = window;
            cancelButton.Text = LocalizationManager.CurrentLocalization.GetStringById("CancelButtonText");
            cancelButton.Width = cancelButtonWidth;
            cancelButton.Height = cancelButtonHeight;
            cancelButton.Top = cancelButtonTop;
            cancelButton.Left = cancelButtonLeft;
            cancelButton.Click += cancelButton_Click;
            #endregion

            // Everything starts hidden; Enter shows the window.
            HideAllControls();
        }

        private void ShowAllControls()
        {
            window.Visible = true;
            window.Focused = true;
            this.Visible = true;
            // Skins are applied again and the content refreshed on every show, so each visit
            // reflects the current CurrentUnit.
            RefreshAllControlsSkins();
            RefreshAllControls();
        }

        private void HideAllControls()
        {
            window.Visible = false;
            // Hides the screen itself as well as its window.
            this.Visible = false;
        }

        private void RefreshAllControlsSkins()
        {
            // Skins are looked up by name in the manager's skin: the orange button style for Ok,
            // the blue one for Cancel and the base label style for every label.
            Helper.SetSkin(window , this.manager.Skin.Controls["Custom.Window"]);
            Helper.SetSkin(okButton, this.manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(cancelButton, this.manager.Skin.Controls["Custom.Button.Blue"]);

            Helper.SetSkin(title, this.manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(costLabel, this.manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(description, this.manager.Skin.Controls["Custom.Label.Base"]);
            Helper.SetSkin(additionalDescription, this.manager.Skin.Controls["Custom.Label.Base"]);
        }

        private void RefreshAllControls()
        {
            // Title and description come from the localization table by ID; cost and additional
            // description are text formatted by CurrentUnit.
            image.Image = CurrentUnit.Image;
            title.Text = LocalizationManager.CurrentLocalization.GetStringById(CurrentUnit.UnitTitleID);
            costLabel.Text = CurrentUnit.DescriptionCostForShop();
            description.Text = LocalizationManager.CurrentLocalization.GetStringById(CurrentUnit.Upgrade.DescriptionID);
            additionalDescription.Text = CurrentUnit.AdditionalDescriptionForShop();

            // The "new" badge shows only for units flagged IsNew.
            if (CurrentUnit.IsNew)
                newImage.Visible = true;
            else
                newImage.Visible = false;
        }

        void cancelButton_Click(object sender, EventArgs e)
        {
            HideAllControls();
            state = UpgradeMenuState.Back;
        }

        void okButton_Click(object sender, EventArgs e)
        {
            // Buys the unit before hiding; GetTransition then switches back through the Back
            // state.
            CurrentUnit.Buy();
            HideAllControls();
            state = UpgradeMenuState.Back;
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Resetting to None is needed: a state left at Back from the last visit would send the
            // screen straight back.
            state = UpgradeMenuState.None;

            // ShowAllControls reads CurrentUnit, so it must be set before this point.
            ShowAllControls();

            m_previousScreen = previousScreen;

            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Enter and Escape act only while this is the current screen. They call the click handlers
        /// with null sender and arguments, which the handlers do not read.
        /// </summary>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            //Ok and Cancel buttons for keyboard
            if (InputService.IsKeyPressed(Keys.Enter) && GameStateService.CurrentScreen == this)
                okButton_Click(null, null);

            if (InputService.IsKeyPressed(Keys.Escape) && GameStateService.CurrentScreen == this)
                cancelButton_Click(null, null);
                

            // Returns true on every call; newScreen is changed only once state is Back.
            if (state == UpgradeMenuState.Back)
            {
                newScreen = m_previousScreen;
            }

            return true;
        }
    }
}

/*
 * Builds a tabbed shop in which each unit from the configured unit list is a button showing its
 * icon, title, level and cost, beside a money counter and a back button, and picks the next screen
 * from what the player clicks. The constructor creates every control and then hides them. Enter
 * resets the choice, re-enables, shows and refreshes them. Click handlers only record a
 * ShopMenuState, and GetTransition reads it to hand back the Upgrade, BuyNow or previous screen.
 * Each button carries its UnitInfo in Tag, and the refresh and skin code finds a button's child
 * controls by the Name strings set when the button is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Oops.Xna.Framework.GameState;
using Oops.Xna.Framework.Input;
using TomShane.Neoforce.Controls;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Entities;
using EngineCore.Common.Localization;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Input;
using EngineCore.Common.Resources;
namespace MonsterShooter.Screens
{
    internal class ShopScreen : GameScreen
    {

        /// <summary>
        /// Layout of the two-column shop grid inside each tab's panel. The second column starts at
        /// 10 + 360 + 30 = 400 px, and each row is 105 + 10 = 115 px below the previous one.
        /// </summary>
        private static int leftShopItemIndent = 10;
        private static int topShopItemIndent = 0;
        private static int horizontalDistanceBetweenShopItemButtons = 30;
        private static int verticalDistanceBetweenShopItemButtons = 10;

        private static int shopItemButtonWidth = 360;
        private static int shopItemButtonHeight = 105;

        /// <summary>
        /// When true, pressing Escape in GetTransition acts like clicking Back. It is protected so
        /// a derived screen can turn it off.
        /// </summary>
        protected bool m_shouldBackWithEscape = true;

        private int backButtonWidth = 150;
        private int backButtonHeight = 30;
        #region Descriptions

        /// <summary>
        /// Set by the click handlers and read by GetTransition. None leaves newScreen untouched, so
        /// the shop stays current.
        /// </summary>
        private enum ShopMenuState
        {
            None,
            Upgrade,
            Back,
            BuyNow
        }

        /// <summary>
        /// Tab page indexes, in the order InitFromList creates the pages.
        /// </summary>
        protected enum ShopTabs
        {
            Units,
            Skills
        }

        private ShopMenuState state;

        /// <summary>
        /// Screen that Back returns to. Enter does not overwrite it when coming back from Upgrade
        /// or BuyNow, so Back still leads past those sub-screens.
        /// </summary>
        private GameScreen previousScreen;

        private ResourceManager m_resourceManager;

        #region Components
        protected Manager manager;
        protected TabControl tabs;
        protected SoundButton backButton;

        private ImageBox moneyImage;
        private Label moneyLabel;

        /// <summary>
        /// One button per UnitInfo, in list order. Refresh and skin passes walk this list rather
        /// than the tab pages.
        /// </summary>
        protected List<Button> shopItems;
      
        #endregion

        #endregion

        /// <summary>
        /// Last key matched in the money cheat key sequence. Keys.None means no progress yet.
        /// </summary>
        private Keys oldMoneyCheatKey = Keys.None;

        public ShopScreen(MonsterShooterGame game, ResourceManager resourceManager, string title)
            : base(game, title)
        {
            manager = game.Manager;
            m_resourceManager = resourceManager;
            tabs = new TabControl(manager);
            tabs.Init();
            
            #region TabControl
            {
                tabs.Width = 900;
                tabs.Height = 490;
                // Centres the tab control horizontally, then lifts it 50 px above vertical centre.
                // On a 1280x720 screen, Left = 640 - 450 = 190 and Top = 360 - 245 - 50 = 65.
                tabs.Left = manager.ScreenWidth / 2 - tabs.Width / 2;
                tabs.Top = (manager.ScreenHeight / 2 - tabs.Height / 2) - 50;
                tabs.Anchor = (Anchors.Left | Anchors.Top | Anchors.Right | Anchors.Bottom);
                tabs.Passive = false;
                tabs.Skin = new SkinControl(manager.Skin.Controls["Custom.TabControl"]);
                tabs.PageChanged += new TomShane.Neoforce.Controls.EventHandler(tabs_PageChanged);
                manager.Add(tabs);
            }
            #endregion

            #region MoneyImage
            moneyImage = new ImageBox(manager);
            moneyImage.Init();
            {
                moneyImage.Top = manager.ScreenHeight / 2 - 295;
                moneyImage.Left = manager.ScreenWidth / 2 + 100;
                moneyImage.Height = 64;
                moneyImage.Width = 64;
                moneyImage.Image = GameConfig.CurrentConfig.GUIPrefabs.MoneyIcon;
                moneyImage.SizeMode = TomShane.Neoforce.Controls.SizeMode.Stretched;
                manager.Add(moneyImage);
            }
            #endregion
            #region MoneyLabel
            moneyLabel = new Label(manager);
            moneyLabel.Init();
            {
                moneyLabel.Top = manager.ScreenHeight / 2 - 275;
                moneyLabel.Left = manager.ScreenWidth / 2 + 170;
                moneyLabel.Height = 30;
                moneyLabel.Width = 220;
                moneyLabel.Text = GameConfig.CurrentConfig.Money.ToString();
                manager.Add(moneyLabel);
            }
            #endregion

            #region BackButton
            backButton = new SoundButton(manager, resourceManager);
            backButton.Init();
            {
                backButton.Parent = tabs;
                backButton.Width = backButtonWidth;
                backButton.Height = backButtonHeight;
                // Placed 15 px below the tab control's bottom edge and shifted left of the screen
                // centre by its own width plus 300.
                backButton.Top = (tabs.Top + tabs.Height) + 15;
                backButton.Left = manager.ScreenWidth / 2 - backButtonWidth - 300;
                backButton.StayOnTop = true;
                backButton.Text = LocalizationManager.CurrentLocalization.GetStringById("BackButtonText");
                backButton.Click += new TomShane.Neoforce.Controls.EventHandler(backButton_Click);
                manager.Add(backButton);
            }

            #endregion

            #region ShopItems
            shopItems = new List<Button>();
            // Only the units list fills the shop. Tab pages appear in the order their TabNameID
            // first occurs in that list.
            InitFromList(GameConfig.CurrentConfig.UnitsInfo);
            #endregion

            // Controls stay hidden until Enter shows them.
            HideAllControls();
        }
        /// <summary>
        /// For each unit, creates a button and finds the tab page whose text equals the unit's
        /// localized tab name. If there is none, it adds a page holding one auto-scrolling Panel
        /// that fills the page's client area. Later code reaches that panel through
        /// Controls.First() on every page, so each page's first control must be this panel. The
        /// button then gets its grid slot, a background with an icon, a "new" badge and three
        /// labels, all as named children.
        /// </summary>
        private void InitFromList(List<UnitInfo> items)
        {
            foreach (UnitInfo item in items)
            {
                SoundButton button = new SoundButton(manager, m_resourceManager);
                button.Init();

                #region Button

                {
                    button.Tag = item;
                    button.Text = "";
                    button.Width = shopItemButtonWidth;
                    button.Height = shopItemButtonHeight;
                    shopItems.Add(button);
                    button.Click += new TomShane.Neoforce.Controls.EventHandler(upgradeButton_Click);

                    TabPage tabPage;
                    // First throws when no page text matches. The catch turns that into null,
                    // which means a new page must be created.
                    try
                    {
                        tabPage = tabs.TabPages.First(x => x.Text == LocalizationManager.CurrentLocalization.GetStringById(item.TabNameID));
                    }catch (Exception e)
                    {
                        tabPage = null;
                    }
                    
                    if (tabPage != null)
                        button.Parent = tabPage.Controls.First() as Panel;
                    else
                    {
                        tabs.AddPage(LocalizationManager.CurrentLocalization.GetStringById(item.TabNameID));
                        Panel panel = new Panel(manager);
                        panel.Init();
                        panel.Skin = new SkinControl(manager.Skin.Controls["Custom.Panel"]);
                        panel.Parent = tabs.TabPages.Last();
                        panel.AutoScroll = true;
                        panel.Passive = false;
                        panel.Left = panel.Parent.ClientLeft;
                        panel.Top = panel.Parent.ClientTop;
                        panel.Width = panel.Parent.ClientWidth;
                        panel.Height = panel.Parent.ClientHeight;
                        button.Parent = panel;
                    }

                    // Counted after Parent is assigned, so the count includes this button and
                    // count - 1 is its zero-based slot in the panel.
                    int numOfPanelControls = (button.Parent as ClipBox).Controls.Count();
                    // Even slots take the left column and odd slots the right. For example, slot 2
                    // gets Left 10 and slot 3 gets Left 400.
                    button.Left = ((numOfPanelControls - 1) % 2 == 0) ? leftShopItemIndent : leftShopItemIndent + shopItemButtonWidth + horizontalDistanceBetweenShopItemButtons;
                    // Row is slot / 2. Slot 2 or 3 gives Top = 0 + 115 * 1 = 115, and slots 0 and
                    // 1 stay at the top indent.
                    button.Top = ((numOfPanelControls - 1) / 2 == 0) ? topShopItemIndent : topShopItemIndent + (shopItemButtonHeight + verticalDistanceBetweenShopItemButtons) * ((numOfPanelControls - 1) / 2);

                }
                #endregion

                #region BackgroundImage
                // The Name values given to these children are the keys RefreshMoneyAndShopItems
                // and RefreshAllControlsSkins use to find them. Renaming one makes their First()
                // lookups throw.
                ImageBox backgroundTextureImage = new ImageBox(manager);
                backgroundTextureImage.Init();
                {
                    backgroundTextureImage.Name = "Background Image";
                    backgroundTextureImage.Parent = button;
                    // Passive, so this decoration does not take input itself.
                    backgroundTextureImage.Passive = true;
                    backgroundTextureImage.Image = GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureNormal;
                    backgroundTextureImage.SizeMode = TomShane.Neoforce.Controls.SizeMode.Stretched;
                    backgroundTextureImage.Width = 83;
                    backgroundTextureImage.Height = 87;
                    backgroundTextureImage.Top = backgroundTextureImage.Parent.ClientTop + 10;
                    backgroundTextureImage.Left = backgroundTextureImage.Parent.ClientLeft + 8;
                    #endregion

                    #region ImageIcon
                    ImageBox iconImage = new ImageBox(manager);
                    iconImage.Init();
                    {
                        iconImage.Name = "Icon Image";
                        // The icon is a child of the background image, not of the button, and
                        // fills its client area. The refresh code therefore looks it up under the
                        // background.
                        iconImage.Parent = backgroundTextureImage;
                        iconImage.Passive = true;
                        iconImage.Image = item.Image;
                        iconImage.SizeMode = TomShane.Neoforce.Controls.SizeMode.Stretched;
                        iconImage.Width = iconImage.Parent.ClientWidth;
                        iconImage.Height = iconImage.Parent.ClientHeight;
                        iconImage.Top = iconImage.Parent.ClientTop;
                        iconImage.Left = iconImage.Parent.ClientLeft;
                    }

                    #endregion

                    #region NewImage
                    ImageBox newImage = new ImageBox(manager);
                    newImage.Init();
                    {
                        newImage.Name = "New Image";
                        newImage.Parent = button;
                        newImage.Passive = true;
                        newImage.Image = GameConfig.CurrentConfig.GUIPrefabs.NewTexture;
                        newImage.SizeMode = TomShane.Neoforce.Controls.SizeMode.Stretched;
                        // The badge overlaps the lower right of the icon background, offset by 50
                        // px across and 45 px down.
                        newImage.Left = backgroundTextureImage.Left + 50;
                        newImage.Top = backgroundTextureImage.Top + 45;
                        newImage.Width = 50;
                        newImage.Height = 46;
                    }

                    #endregion

                    #region TitleLabel
                    Label titleLabel = new Label(manager);
                    titleLabel.Init();
                    {
                        titleLabel.Name = "Title";
                        titleLabel.Parent = button;
                        titleLabel.Passive = true;
                        titleLabel.Left = 115;
                        titleLabel.Top = titleLabel.Parent.ClientTop + 15;
                        titleLabel.Width = 280;
                        titleLabel.Height = 30;
                        titleLabel.Text = LocalizationManager.CurrentLocalization.GetStringById(item.UnitTitleID);


                    }
                    #endregion
                    #region LevelDescriptionLabel
                    Label levelDescription = new Label(manager);
                    levelDescription.Init();
                    {
                        levelDescription.Name = "LevelDescription";
                        levelDescription.Parent = button;
                        levelDescription.Passive = true;
                        levelDescription.Left = 115;
                        levelDescription.Top = levelDescription.Parent.ClientTop + 40;
                        levelDescription.Width = 280;
                        levelDescription.Height = 30;
                        levelDescription.Text = item.DescriptionLevelForShop();
                        
                    }

                    #endregion


                    #region CostDescriptionLabel
                    Label costDescriptionLabel = new Label(manager);
                    costDescriptionLabel.Init();
                    {
                        costDescriptionLabel.Name = "CostDescription";
                        costDescriptionLabel.Parent = button;
                        costDescriptionLabel.Passive = true;
                        costDescriptionLabel.Left = 115;
                        // titleLabel.Parent is the same button, so this lines up with the other
                        // labels at 65 px below its client top.
                        costDescriptionLabel.Top = titleLabel.Parent.ClientTop + 65;
                        costDescriptionLabel.Width = 280;
                        costDescriptionLabel.Height = 30;
                        costDescriptionLabel.Text = item.DescriptionCostForShop();
                    }

                    #endregion
                }
            }
        }
        /// <summary>
        /// Rewrites every button's texts and picks its look and clickability from current money,
        /// upgrade level and lock state, then updates the money label. Called when the screen is
        /// shown, when the tab page changes and after the cheat adds money.
        /// </summary>
        private void RefreshMoneyAndShopItems()
        {

            moneyLabel.Text = GameConfig.CurrentConfig.Money.ToString();
            foreach (var button in shopItems)
            {
                UnitInfo item = button.Tag as UnitInfo;
                GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

                LocalizationManager localizationManager = EngineCore.Common.Localization.LocalizationManager.CurrentLocalization;

                var title = button.Controls.First(x => x.Name == "Title") as Label;
                title.Text = localizationManager.GetStringById(item.UnitTitleID);


                var levelDescription = button.Controls.First(x => x.Name == "LevelDescription") as Label;
                levelDescription.Text = item.DescriptionLevelForShop();


                var costDescription = button.Controls.First(x => x.Name == "CostDescription") as Label;
                costDescription.Text = item.DescriptionCostForShop();


                var backgroundImage = button.Controls.First(x => x.Name == "Background Image") as ImageBox;

                // A unit is greyed out when it costs more than the player has or is already at max
                // level. With 400 money and a cost of 500, the unavailable texture is used and the
                // button is disabled.
                if (item.Cost() > GameConfig.CurrentConfig.Money || item.Upgrade.CurrentLevel == item.Upgrade.MaxLevel)
                {
                    backgroundImage.Image = guiPrefabs.ButtonBackTextureUnavailable;
                    button.Enabled = false;
                }
                else
                {
                    backgroundImage.Image = guiPrefabs.ButtonBackTextureNormal;
                    button.Enabled = true;
                }

                var newImage = button.Controls.First(x => x.Name == "New Image") as ImageBox;
                // The "new" badge shows only for units that are new and not locked.
                newImage.Visible = (item.IsNew && !item.IsLocked);

                // Applied after the cost check, so a locked unit stays disabled even when
                // affordable.
                button.Enabled &= !item.IsLocked;

                if (item.IsLocked)
                {
                    var iconImage = backgroundImage.Controls.First(x => x.Name == "Icon Image") as ImageBox;
                    iconImage.Image = guiPrefabs.NotAvaliableTexture;
                    // Locked units show the not-available icon and no cost text. Their title is
                    // set again from the localized title.
                    costDescription.Text = "";
                    title.Text = localizationManager.GetStringById(item.UnitTitleID);
                }
                else
                {
                    var iconImage = backgroundImage.Controls.First(x => x.Name == "Icon Image") as ImageBox;
                    iconImage.Image = item.Image;
                }
            }

            // After the labels change, each page's panel (its first control) is refreshed.
            foreach ( TabPage tab in tabs.TabPages )
            {
                Panel panel = tab.Controls.First() as Panel;

                panel.Refresh();
            }
        }

        /// <summary>
        /// Reapplies the custom skins each time the screen is shown. Shop buttons use the shop
        /// button skin, labels the base label skin and the back button the blue button skin.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            foreach (TabPage tabPage in tabs.TabPages)
            {
                Helper.SetSkin(tabPage.Controls.First() as Panel, manager.Skin.Controls["Custom.Panel"]);
            }

            foreach (var button in shopItems)
            {
                var title = button.Controls.First(x => x.Name == "Title") as Label;
                var levelDescription = button.Controls.First(x => x.Name == "LevelDescription") as Label;
                var costDescription = button.Controls.First(x => x.Name == "CostDescription") as Label;

                Helper.SetSkin(button,  manager.Skin.Controls["Custom.Button.Shop"]);
                Helper.SetSkin(title,   manager.Skin.Controls["Custom.Label.Base"]);
                Helper.SetSkin(levelDescription,    manager.Skin.Controls["Custom.Label.Base"]);
                Helper.SetSkin(costDescription, manager.Skin.Controls["Custom.Label.Base"]);
            }
            Helper.SetSkin(tabs, manager.Skin.Controls["Custom.TabControl"]);

            Helper.SetSkin(backButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(moneyLabel , manager.Skin.Controls["Custom.Label.Base"]);
        }
        /// <summary>
        /// Disables the top-level controls but leaves them visible. Used while an upgrade choice is
        /// pending, and undone by EnableAllControls in Enter.
        /// </summary>
        private void DisableAllControls()
        {
            tabs.Enabled = false;

            moneyLabel.Enabled = false;

            backButton.Enabled = false;
            moneyImage.Enabled = false;
        }
        private void EnableAllControls()
        {
            tabs.Enabled = true;

            moneyLabel.Enabled = true;

            backButton.Enabled = true;
            moneyImage.Enabled = true;
        }
        /// <summary>
        /// Makes the top-level controls and the screen visible, then refreshes skins before money
        /// and item state.
        /// </summary>
        private void ShowAllControls()
        {
            moneyLabel.Visible = true;
            moneyLabel.Focused = true;
            moneyImage.Visible = true;
            moneyImage.Focused = true;
            backButton.Visible = true;
            backButton.Focused = true;
            tabs.Visible = true;
            tabs.Focused = true;

            // Visibility of the screen itself, alongside its controls.
            this.Visible = true;

            RefreshAllControlsSkins();
            RefreshMoneyAndShopItems();
        }
        /// <summary>
        /// Hides the top-level controls and the screen. Used by the constructor and by Back.
        /// </summary>
        private void HideAllControls()
        {
            tabs.Visible = false;

            moneyLabel.Visible = false;
            moneyImage.Visible = false;
            backButton.Visible = false;

            this.Visible = false;
        }

        /// <summary>
        /// Reads the clicked button's UnitInfo. In the demo, a unit already at level 1 or above
        /// leads to BuyNow. Otherwise the unit is handed to the upgrade screen as CurrentUnit
        /// before the state is set. The shop is then disabled and faded to alpha 30 behind the next
        /// screen, and Enter restores alpha 255.
        /// </summary>
        private void upgradeButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {

            // The sender must be one of the shop buttons, whose Tag was set to its UnitInfo in
            // InitFromList.
            UnitInfo item = (sender as Button).Tag as UnitInfo;
            
            if (GameConfig.CurrentConfig.IsDemo())
            {
                if (item.Upgrade.CurrentLevel >= 1)
                { 
                    state = ShopMenuState.BuyNow;
                }
                else
                {
                    (GameStateService.Screens["Upgrade"] as UpgradeScreen).CurrentUnit = item;
                    state = ShopMenuState.Upgrade;
                }
            }
            else
            {   
                (GameStateService.Screens["Upgrade"] as UpgradeScreen).CurrentUnit = item;
                state = ShopMenuState.Upgrade;
            }



            DisableAllControls();
            tabs.Alpha = 30;
            backButton.Alpha = 30;
            moneyImage.Alpha = 30;
            moneyLabel.Alpha = 30;
        }
        /// <summary>
        /// Hides the shop, and GetTransition then returns the saved previous screen. GetTransition
        /// also calls this with null arguments when Escape is pressed.
        /// </summary>
        private void backButton_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            state = ShopMenuState.Back;

            HideAllControls();
        }
        /// <summary>
        /// Virtual so derived screens can change what happens when the tab page changes. Here it
        /// refreshes items so the newly shown page is current.
        /// </summary>
        virtual public void tabs_PageChanged(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            RefreshMoneyAndShopItems();
        }
       
        /// <summary>
        /// Clears any earlier choice so GetTransition does not leave again at once. It then
        /// restores full opacity faded out by a click, re-enables and refreshes the controls, and
        /// calls the base Enter last.
        /// </summary>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            state = ShopMenuState.None;
            // Returning from Upgrade or BuyNow keeps the original caller as the Back target.
            if (previousScreen.Name != "Upgrade"
                && previousScreen.Name != "BuyNow")
            {
                this.previousScreen = previousScreen;
            }
            
            EnableAllControls();
            ShowAllControls();
            tabs.Alpha = 255;
            backButton.Alpha = 255;
            moneyImage.Alpha = 255;
            moneyLabel.Alpha = 255;
            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Advances one step per call through the keys C, H, E, A, T when each is pressed after the
        /// one before. Pressing M after T resets progress and returns true. In the else branch, any
        /// key held while the last matched key is not down resets progress to Keys.None. For
        /// example, pressing X after C with C released starts the sequence over.
        /// </summary>
        private bool isCheatMoney()
        {
            if ((InputService.IsKeyPressed(Keys.C)) && oldMoneyCheatKey == Keys.None)
            {
                oldMoneyCheatKey = Keys.C;
            }
            else  if ((InputService.IsKeyPressed(Keys.H)) && oldMoneyCheatKey == Keys.C)
            {
                oldMoneyCheatKey = Keys.H;
            }
            else if ((InputService.IsKeyPressed(Keys.E)) && oldMoneyCheatKey == Keys.H)
            {
                oldMoneyCheatKey = Keys.E;
            }
            else if ((InputService.IsKeyPressed(Keys.A)) && oldMoneyCheatKey == Keys.E)
            {
                oldMoneyCheatKey = Keys.A;
            }
            else if ((InputService.IsKeyPressed(Keys.T)) && oldMoneyCheatKey == Keys.A)
            {
                oldMoneyCheatKey = Keys.T;
            }
            else
            {
                if ((InputService.IsKeyPressed(Keys.M)) && oldMoneyCheatKey == Keys.T)
                {
                    oldMoneyCheatKey = Keys.None;
                    return true;
           
                }

                // Reads the raw keyboard state directly, not InputService, to tell whether any key
                // at all is held.
                if (Keyboard.GetState().GetPressedKeys().Length > 0 && !InputService.IsKeyDown(oldMoneyCheatKey))
                {
                    oldMoneyCheatKey = Keys.None;
                }
            }

            return false;
        }

        /// <summary>
        /// Checks Escape, scrolls the selected page's panel by the mouse wheel and checks the money
        /// cheat, then maps the recorded state to newScreen. It returns true in every case. When
        /// the state is None, newScreen is left as passed in.
        /// </summary>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            // Escape counts only while this screen is current and escape-back is allowed.
            if (InputService.IsKeyPressed(Keys.Escape) && (GameStateService.CurrentScreen == this) && m_shouldBackWithEscape)
            {
                backButton_Click(null, null);
            }

            // The selected page's first control is the panel InitFromList created. The wheel delta
            // is added to its vertical scroll offset, and the horizontal offset is kept.
            Panel panel = tabs.SelectedPage.Controls.First() as Panel;
            ScrollBarValue value = panel.ScrollBarValue;

            panel.ScrollTo(value.Horizontal, value.Vertical + InputService.MouseWheelDelta);

            // The cheat is ignored in the demo. Otherwise it adds 50000 money and refreshes, so
            // buttons the player can now afford become enabled.
            if (isCheatMoney() && !GameConfig.CurrentConfig.IsDemo())
            {
                GameConfig.CurrentConfig.Money += 50000;
                RefreshMoneyAndShopItems();
            }
            switch (state)
            {
                case ShopMenuState.Upgrade:
                    {
                        // UpgradeScreen.CurrentUnit was already set in upgradeButton_Click before
                        // this state was chosen.
                        newScreen = GameStateService.Screens["Upgrade"];
                        break;
                    }
                case ShopMenuState.Back:
                    {
                        newScreen = previousScreen;
                        break;
                    }
                case ShopMenuState.BuyNow:
                    {
                        newScreen = GameStateService.Screens["BuyNow"];
                        break;
                    }
            }

            return true;
        }
    }
}

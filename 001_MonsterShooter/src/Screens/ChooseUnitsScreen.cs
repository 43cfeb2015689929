/*
 * Builds and runs a unit-selection screen: a fixed window holding a scrolling two-column grid of
 * unit buttons, plus Play, Shop and Back buttons, all created once in the constructor and then
 * hidden. Enter records which screen opened this one, shows and reskins the controls, refreshes
 * every unit button from its UnitInfo and the shared game toolbar, and resets that toolbar.
 * Clicking a unit adds it to a toolbar slot, right-clicking removes one, and each change is
 * followed by RefreshButtons so that locked units, slotted units and units past a full toolbar
 * stay disabled. Clicks and keys only set the state field; GetTransition then switches to the
 * screen registered under that enum value's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using MonsterShooter.Input;
using EngineCore.Common.Resources;
using EngineCore.Common.Localization;
using EventHandler = TomShane.Neoforce.Controls.EventHandler;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;
using Microsoft.Xna.Framework.Audio;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Oops.Xna.Framework.Input;
using MouseButtons = Oops.Xna.Framework.Input.MouseButtons;
using MonsterShooter.Gameplay;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common;
using DrawingColor = System.Drawing.Color;
using Image = TomShane.Neoforce.Controls.Image;


namespace MonsterShooter.Screens
{
    /// <summary>
    /// Unit selection screen. Its controls live in the shared Neoforce manager for the whole game,
    /// so it shows and hides them rather than recreating them.
    /// </summary>
    class ChooseUnitsScreen : GameScreen
    {
        /// <summary>
        /// Created in Initialize and used by Draw, so Initialize must run before the first Draw.
        /// </summary>
        private SpriteBatch m_batch;
        /// <summary>
        /// Requested next screen. Enter sets it to None; clicks and keys set it, and GetTransition
        /// looks up a screen by its name.
        /// </summary>
        protected ChooseUnitsMenuState state;
        private ResourceManager m_resourceManager;
        /// <summary>
        /// Screen that opened this one, set in Enter. Back and Play compare its name to decide
        /// whether the gameplay screen needs a Reset. It is null until the first Enter.
        /// </summary>
        protected GameScreen m_previousScreen;

        protected Manager manager;
        protected Window window;
        protected SoundButton startButton;
        protected SoundButton shopButton;
        protected SoundButton backButton;
        Panel unitsPanel;
        /// <summary>
        /// One button per entry in UnitsInfo whose IsUnit is true, in list order. Each button's Tag
        /// holds its UnitInfo.
        /// </summary>
        protected List<Button> unitItems;


        /// <summary>
        /// Grid metrics for unit buttons inside the panel. The second column starts at 10 + 360 +
        /// 30 = 400, and each row is 105 + 10 = 115 pixels below the previous one.
        /// </summary>
        static int leftUnitItemIndent = 10;
        static int topUnitItemIndent = 0;
        static int horizontalDistanceBetweenUnitItemButtons = 30;
        static int verticalDistanceBetweenUnitItemButtons = 10;
        static int unitItemButtonWidth = 360;
        static int unitItemButtonHeight = 105;

        /// <summary>
        /// Space and Escape act as Play and Back only while this is true.
        /// </summary>
        protected bool m_keyboardInputEnabled = true;

        private int windowWidth = 900;
        private int windowHeight = 450;
        /// <summary>
        /// Window top as an offset from the vertical screen centre. On a 720-pixel-high screen the
        /// window starts at 360 - 300 = 60, and the bottom buttons sit at 60 + 450 + 5 = 515.
        /// </summary>
        private int windowTop = -300;
        private int buttonsWidth = 150;
        private int buttonsHeight = 30;
        private int buttonsHeightSpacing = 5;
        /// <summary>
        /// Horizontal offsets from the screen centre. Play's left edge is 250 pixels right of
        /// centre, and Back's left edge is 150 + 250 = 400 pixels left of it. With a
        /// 1280-pixel-wide screen, Back is at 240, Shop at 565 and Play at 890.
        /// </summary>
        private int startButtonLeft = 250;
        private int backButtonLeft = -250;

        private int unitsPanelTop = 40;
        private int unitsPanelLeft = 20;
        private int unitsPanelWidth = 800;
        private int unitsPanelHeight = 375;

        /// <summary>
        /// Prefix used only for the description text built in InitFromList. RefreshUnitItems
        /// overwrites it with localized text.
        /// </summary>
        string descriptionText = "Level";

        /// <summary>
        /// Value names other than None must match the keys of GameStateService.Screens, because
        /// GetTransition uses state.ToString() as the key.
        /// </summary>
        protected enum ChooseUnitsMenuState
        {
            None,
            Map,
            Shop,
            ShopTutorial,
            GamePlay,
            BuyNow
        }

        /// <summary>
        /// Builds every control once, registers the window and the three buttons with the manager,
        /// and ends hidden. Controls become visible only after Enter calls ShowAllControls.
        /// </summary>
        public ChooseUnitsScreen(MonsterShooterGame game, ResourceManager resourceManager, string title)
            : base(game, title)
        {
            m_resourceManager = resourceManager;
            m_batch = null;
            manager = game.Manager;
            window = new Window(manager);
            window.Init();
            window.Text = LocalizationManager.CurrentLocalization.GetStringById("ChooseUnitsWindowTitle");
            window.Width = windowWidth;
            window.Height = windowHeight;
            // Position is computed from the screen size at construction time, so it is not updated
            // if the screen size changes later.
            window.Top = manager.ScreenHeight / 2 + windowTop;
            window.Left = manager.ScreenWidth / 2 - windowWidth / 2;
            window.Visible = true;
            window.Movable = false;
            window.Resizable = false;
            window.StayOnTop = true;
            window.CloseButtonVisible = false;
            window.IconVisible = false;
            window.AutoScroll = false;

            manager.Add(window);


            startButton = new SoundButton(manager, resourceManager);
            startButton.Init();
            startButton.StayOnTop = true;
            startButton.Width = buttonsWidth;
            startButton.Height = buttonsHeight;
            // All three buttons share one row just below the window, separated from it by
            // buttonsHeightSpacing.
            startButton.Top = window.Top + window.Height + buttonsHeightSpacing;
            startButton.Left = manager.ScreenWidth / 2 + startButtonLeft;
            startButton.Text = LocalizationManager.CurrentLocalization.GetStringById("PlayButtonText");
            startButton.Click += new EventHandler(startButtonClick);
            manager.Add(startButton);

            shopButton = new SoundButton(manager, resourceManager);
            shopButton.Init();
            shopButton.StayOnTop = true;
            shopButton.Width = buttonsWidth;
            shopButton.Height = buttonsHeight;
            shopButton.Left = manager.ScreenWidth / 2 - buttonsWidth / 2;
            shopButton.Top = window.Top + window.Height + buttonsHeightSpacing;
            shopButton.Text = LocalizationManager.CurrentLocalization.GetStringById("ShopButtonText");
            shopButton.Click += new EventHandler(shopButtonClick);
            manager.Add(shopButton);

            backButton = new SoundButton(manager, resourceManager);
            backButton.Init();
            backButton.StayOnTop = true;
            backButton.Width = buttonsWidth;
            backButton.Height = buttonsHeight;
            backButton.Top = window.Top + window.Height + buttonsHeightSpacing;
            backButton.Left = manager.ScreenWidth / 2 - buttonsWidth + backButtonLeft;
            backButton.Text = LocalizationManager.CurrentLocalization.GetStringById("BackButtonText");
            backButton.Click += new EventHandler(backButtonClick);
            manager.Add(backButton);

            unitsPanel = new Panel(manager);
            unitsPanel.Init();
            // Parenting the panel to the window makes the unit grid move and clip with the window.
            unitsPanel.Parent = window;
            unitsPanel.AutoScroll = true;
            unitsPanel.Passive = false;
            unitsPanel.Left = unitsPanelLeft;
            unitsPanel.Top = unitsPanelTop;
            unitsPanel.Width = unitsPanelWidth;
            unitsPanel.Height = unitsPanelHeight;

            unitItems = new List<Button>();
            InitFromList(GameConfig.CurrentConfig.UnitsInfo);

            HideAllControls();
        }

        /// <summary>
        /// Creates one button per playable unit, with named child controls. RefreshButtons,
        /// RefreshUnitItems and RefreshAllControlsSkins look these children up by name, so renaming
        /// one breaks those lookups.
        /// </summary>
        void InitFromList(List<UnitInfo> items)
        {
            SoundButton item;
            int controlCount;
            ImageBox backgroundImage;
            ImageBox iconImage;
            ImageBox newImage;
            Label titleLabel;
            Label descriptionLabel;

            foreach (UnitInfo unitInfo in items)
            {
                if (unitInfo.IsUnit == false)
                {
                    continue;
                }

                item = new SoundButton(manager, m_resourceManager);
                item.Init();
                item.Parent = unitsPanel;
                item.Tag = unitInfo;
                item.Text = "";
                unitItems.Add(item);
                item.Click += new EventHandler(chooseUnitButtonClick);

                item.Width = unitItemButtonWidth;
                item.Height = unitItemButtonHeight;

                // The panel's control count right after parenting gives the new button's position
                // index, counted from zero, when the panel holds only unit buttons. Even indices
                // go in the left column and odd ones in the right. The row is the index divided by
                // 2. For example, a count of 4 gives index 3, so left is 400 and top is 115.
                controlCount = (item.Parent as ClipBox).Controls.Count();
                item.Left = (controlCount - 1) % 2 == 0
                                    ? leftUnitItemIndent
                                    : leftUnitItemIndent + unitItemButtonWidth + horizontalDistanceBetweenUnitItemButtons;
                item.Top = (controlCount - 1) / 2 == 0
                                   ? topUnitItemIndent
                                   : topUnitItemIndent + (unitItemButtonHeight + verticalDistanceBetweenUnitItemButtons) *
                                                   ((controlCount - 1) / 2);

                backgroundImage = new ImageBox(manager);
                backgroundImage.Init();
                backgroundImage.Name = "Background Image";
                backgroundImage.Parent = item;
                backgroundImage.Passive = true;
                backgroundImage.Image = GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureNormal;
                backgroundImage.SizeMode = SizeMode.Stretched;
                backgroundImage.Width = 83;
                backgroundImage.Height = 87;
                // Background is offset inside the button. The icon is a child of it and fills its
                // client area, so swapping the background texture leaves the icon in place.
                backgroundImage.Top = backgroundImage.Parent.ClientTop + 12;
                backgroundImage.Left = backgroundImage.Parent.ClientLeft + 8;

                iconImage = new ImageBox(manager);
                iconImage.Init();
                iconImage.Name = "Icon Image";
                iconImage.Parent = backgroundImage;
                iconImage.Passive = true;
                iconImage.Image = unitInfo.Image;
                iconImage.SizeMode = SizeMode.Stretched;
                iconImage.Width = iconImage.Parent.ClientWidth;
                iconImage.Height = iconImage.Parent.ClientHeight;
                iconImage.Top = iconImage.Parent.ClientTop;
                iconImage.Left = iconImage.Parent.ClientLeft;

                newImage = new ImageBox(manager);
                newImage.Init();
                newImage.Name = "New Image";
                newImage.Parent = item;
                newImage.Passive = true;
                newImage.Image = GameConfig.CurrentConfig.GUIPrefabs.NewTexture;
                newImage.SizeMode = SizeMode.Stretched;
                // The "new" badge overlaps the lower-right part of the icon background.
                // RefreshButtons controls whether it is visible.
                newImage.Left = backgroundImage.Left + 50;
                newImage.Top = backgroundImage.Top + 45;
                newImage.Width = 50;
                newImage.Height = 46;

                titleLabel = new Label(manager);
                titleLabel.Init();
                titleLabel.Name = "Title";
                titleLabel.Parent = item;
                titleLabel.Passive = true;
                titleLabel.Left = 115;
                titleLabel.Top = titleLabel.Parent.ClientTop + 30;
                titleLabel.Width = 250;
                titleLabel.Height = 30;
                titleLabel.Text = LocalizationManager.CurrentLocalization.GetStringById(unitInfo.UnitTitleID); ;

                descriptionLabel = new Label(manager);
                descriptionLabel.Init();
                descriptionLabel.Name = "Description";
                descriptionLabel.Parent = item;
                descriptionLabel.Passive = true;
                descriptionLabel.Left = 115;
                // Places the description in the lower half of the button, at half the button's
                // client height.
                descriptionLabel.Top = titleLabel.Parent.ClientHeight / 2;
                descriptionLabel.Width = 250;
                descriptionLabel.Height = 30;
                descriptionLabel.Text = descriptionText + " " + unitInfo.Upgrade.CurrentLevel;
            }
        }

        /// <summary>
        /// Rewrites title and description text in the current localization. The level shown is
        /// CurrentLevel + 1, so a unit at level 0 reads as level 1.
        /// </summary>
        void RefreshUnitItems()
        {
            UnitInfo unitInfo;
            Label titleLabel;
            Label descriptionLabel;

            foreach (Button unitItemButton in unitItems)
            {
                // Tag is the UnitInfo set in InitFromList. The UnitInfo and the named children are
                // assumed present, since First throws when no match exists.
                unitInfo = unitItemButton.Tag as UnitInfo;

                titleLabel = unitItemButton.Controls.First(x => x.Name == "Title") as Label;
                titleLabel.Text = LocalizationManager.CurrentLocalization.GetStringById(unitInfo.UnitTitleID);

                descriptionLabel = unitItemButton.Controls.First(x => x.Name == "Description") as Label;
                descriptionLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("UnitLevelDescriptionText") + (unitInfo.Upgrade.CurrentLevel + 1).ToString();
            }
        }

        /// <summary>
        /// Recomputes each unit button's enabled state and images. The first loop resets every
        /// button from its lock and new flags, so buttons disabled by an earlier toolbar state
        /// become enabled again. The toolbar checks after it can only disable further.
        /// </summary>
        protected void RefreshButtons()
        {
            GameToolbar gameToolbarManager = GameConfig.CurrentConfig.GameToolbar;
            GameToolbarSettings gameToolbarSettings = GameConfig.CurrentConfig.GUIPrefabs.GameToolbarSettings;
            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;
            UnitInfo unitInfo;
            Label titleLabel;
            Label descriptionLabel;
            ImageBox backgroundImage;
            ImageBox newImage;
            ImageBox iconControl;

            foreach (Button item in unitItems)
            {
                unitInfo = item.Tag as UnitInfo;
                titleLabel = item.Controls.First(x => x.Name == "Title") as Label;
                descriptionLabel = item.Controls.First(x => x.Name == "Description") as Label;

                item.Enabled = !unitInfo.IsLocked;

                backgroundImage = item.Controls.First(x => x.Name == "Background Image") as ImageBox;
                backgroundImage.Image = unitInfo.IsLocked ? GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureUnavailable : GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureNormal;
                newImage = item.Controls.First(x => x.Name == "New Image") as ImageBox;
                // Shows the badge only for units that are unlocked and still flagged as new.
                // chooseUnitButtonClick clears the flag once the unit is picked.
                newImage.Visible = (unitInfo.IsNew && unitInfo.IsLocked == false);

                item.Enabled &= !unitInfo.IsLocked;

                // Locked units show the not-available icon and an empty description. Unlocked
                // units get their own icon restored below, which undoes a lock shown by an earlier
                // call.
                if (unitInfo.IsLocked)
                {
                    iconControl = backgroundImage.Controls.First(x => x.Name == "Icon Image") as ImageBox;
                    iconControl.Image = guiPrefabs.NotAvaliableTexture;
                    descriptionLabel.Text = "";
                    titleLabel.Text = LocalizationManager.CurrentLocalization.GetStringById(unitInfo.UnitTitleID);

                    continue;
                }

                iconControl = backgroundImage.Controls.First(x => x.Name == "Icon Image") as ImageBox;
                iconControl.Image = unitInfo.Image;
            }

            // The toolbar is full when the used slots equal the usable ones. For example, MaxSlots
            // 6 with 2 locked slots is full at 4, and then every unit button is disabled.
            if (gameToolbarManager.Slots.Count == gameToolbarSettings.MaxSlots - gameToolbarManager.LockedSlots)
            {
                foreach (Button item in unitItems)
                {
                    backgroundImage = item.Controls.First(x => x.Name == "Background Image") as ImageBox;
                    backgroundImage.Image = GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureUnavailable; ;

                    item.Enabled = false;
                }
            }
            else
            {
                // When the toolbar is not full, only units already in a slot are disabled, so the
                // same unit cannot be added twice.
                foreach (GameButton slot in gameToolbarManager.Slots)
                {
                    if (unitItems.Exists(x => (x.Tag as UnitInfo) == slot.UnitInfo))
                    {
                        Button item = unitItems.First(x => (x.Tag as UnitInfo) == slot.UnitInfo);

                        item.Enabled = false;

                        backgroundImage = item.Controls.First(x => x.Name == "Background Image") as ImageBox;
                        backgroundImage.Image = GameConfig.CurrentConfig.GUIPrefabs.ButtonBackTextureUnavailable; ;
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls vertically to each unlocked new unit in list order, keeping the horizontal
        /// scroll. The last matching unit is where the panel ends up.
        /// </summary>
        void ScrollToNewUnits()
        {
            UnitInfo unitInfo;

            foreach (Button item in unitItems)
            {
                unitInfo = item.Tag as UnitInfo;
                if (unitInfo.IsNew && unitInfo.IsLocked == false)
                {
                    ScrollBarValue scroll = unitsPanel.ScrollBarValue;
                    unitsPanel.ScrollTo(scroll.Horizontal, item.Top);
                }
            }
        }

        public override void Initialize()
        {
            // Create the sprite batch used to draw the toolbar
            m_batch = new SpriteBatch(Game.GraphicsDevice);

            base.Initialize();
        }

        /// <summary>
        /// Reapplies named skins from the manager's skin on every show. Skin names must exist in
        /// manager.Skin.Controls, or the lookup throws.
        /// </summary>
        void RefreshAllControlsSkins()
        {
            Helper.SetSkin(startButton, manager.Skin.Controls["Custom.Button.Orange"]);
            Helper.SetSkin(shopButton, manager.Skin.Controls["Custom.Button.Green"]);
            Helper.SetSkin(backButton, manager.Skin.Controls["Custom.Button.Blue"]);
            Helper.SetSkin(unitsPanel, manager.Skin.Controls["Custom.Panel"]);
            Helper.SetSkin(window, manager.Skin.Controls["Custom.Window"]);

            Label titleLabel;
            Label descriptionLabel;
            foreach (Button unitItemButton in unitItems)
            {
                titleLabel = unitItemButton.Controls.First(x => x.Name == "Title") as Label;
                descriptionLabel = unitItemButton.Controls.First(x => x.Name == "Description") as Label;

                Helper.SetSkin(unitItemButton, manager.Skin.Controls["Custom.Button.Shop"]);
                Helper.SetSkin(titleLabel, manager.Skin.Controls["Custom.Label.Base"]);
                Helper.SetSkin(descriptionLabel, manager.Skin.Controls["Custom.Label.Base"]);
            }
        }

        /// <summary>
        /// Order matters. Alpha and visibility are restored first, then skins, text and enabled
        /// states are refreshed, and the panel is refreshed before scrolling to new units.
        /// </summary>
        void ShowAllControls()
        {
            EnableAllControls();

            window.Visible = true;
            startButton.Visible = true;
            shopButton.Visible = true;
            backButton.Visible = true;

            window.Focused = true;
            Enabled = true;
            Visible = true;

            RefreshAllControlsSkins();
            RefreshUnitItems();
            RefreshButtons();

            unitsPanel.Refresh();
            ScrollToNewUnits();
        }

        /// <summary>
        /// Hides only the window and the three top-level buttons, and disables the screen itself.
        /// </summary>
        protected void HideAllControls()
        {
            window.Visible = false;
            startButton.Visible = false;
            shopButton.Visible = false;
            backButton.Visible = false;

            Enabled = false;
            Visible = false;
        }

        /// <summary>
        /// Only restores full opacity and undoes the dimming from DisableAllControls.
        /// ShowAllControls handles visibility separately.
        /// </summary>
        private void EnableAllControls()
        {
            window.Alpha = 255;
            startButton.Alpha = 255;
            shopButton.Alpha = 255;
            backButton.Alpha = 255;
        }

        /// <summary>
        /// Dims the controls to alpha 30 and disables the screen without hiding anything. It is
        /// used while the buy-now state is pending.
        /// </summary>
        protected void DisableAllControls()
        {
            window.Alpha = 30;
            startButton.Alpha = 30;
            shopButton.Alpha = 30;
            backButton.Alpha = 30;

            Enabled = false;
        }

        /// <summary>
        /// Also called from Escape with null arguments, so it must not use sender or e. Coming back
        /// from Defeat, Victory or Pause resets the gameplay screen before the map is shown.
        /// </summary>
        private void backButtonClick(Object sender, EventArgs e)
        {
            if (m_previousScreen.Name == "Defeat" || m_previousScreen.Name == "Victory" || m_previousScreen.Name == "Pause")
            {
                (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
            }

            GameStateService.Screens["GamePlay"].Visible = false;
            state = ChooseUnitsMenuState.Map;
            HideAllControls();
        }

        /// <summary>
        /// Hides the shared toolbar as well, since Enter shows it again only when this screen is
        /// re-entered.
        /// </summary>
        protected virtual void shopButtonClick(Object sender, EventArgs e)
        {
            state = ChooseUnitsMenuState.Shop;
            GameConfig.CurrentConfig.GameToolbar.Visible = false;
            HideAllControls();
        }

        /// <summary>
        /// Also called from Space with null arguments. Like Back, it resets gameplay when arriving
        /// from Defeat, Victory or Pause, and it hides the map screen.
        /// </summary>
        private void startButtonClick(Object sender, EventArgs e)
        {
            state = ChooseUnitsMenuState.GamePlay;
            HideAllControls();

            if (m_previousScreen.Name == "Defeat" || m_previousScreen.Name == "Victory" || m_previousScreen.Name == "Pause")
            {
                (GameStateService.Screens["GamePlay"] as GamePlayScreen).Reset();
            }

            GameStateService.Screens["Map"].Visible = false;
        }

        /// <summary>
        /// In demo mode only the flamethrower and rifle marines can be chosen. Any other unit
        /// switches to the BuyNow screen with this screen dimmed, leaving the toolbar unchanged.
        /// </summary>
        private void chooseUnitButtonClick(Object sender, EventArgs e)
        {
            UnitInfo unitInfo = (sender as Button).Tag as UnitInfo;

            if (unitInfo.EntitySettignsID != "ID_FlamethrowerMarine" && unitInfo.EntitySettignsID != "ID_RifleMarine"
                && GameConfig.CurrentConfig.IsDemo())
            {
                state = ChooseUnitsMenuState.BuyNow;
                DisableAllControls();

                return;
            }

            unitInfo.IsNew = false;
            // RefreshButtons then disables the newly slotted unit, or every unit if this filled
            // the toolbar.
            GameConfig.CurrentConfig.GameToolbar.AddSlot(unitInfo, true);

            RefreshButtons();
        }

        #region IGameLoopObject Members

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // Kept so Back and Play know whether the gameplay screen needs a reset; a return from
            // the shop or the buy-now prompt keeps the screen that opened this one.
            if (previousScreen.Name != "Shop" && previousScreen.Name != "ShopTutorial" && previousScreen.Name != "BuyNow")
                m_previousScreen = previousScreen;
            // Clears any state left from the last visit, so GetTransition does not immediately
            // leave again.
            state = ChooseUnitsMenuState.None;

            ShowAllControls();

            // Prepares the shared toolbar for editing outside gameplay: layout rects are
            // recomputed, then it is reset and shown.
            GameConfig.CurrentConfig.GameToolbar.IsInGame = false;
            GameConfig.CurrentConfig.GameToolbar.UpdateSlotRects();
            GameConfig.CurrentConfig.GameToolbar.Reset();
            GameConfig.CurrentConfig.GameToolbar.Visible = true;

            // Call the base Enter() method.
            base.Enter(gameTime, ref previousScreen);
        }

        /// <summary>
        /// Runs every frame. The mouse wheel delta is added to the panel's vertical scroll.
        /// Keyboard shortcuts fire only while this is the current screen. Any state other than None
        /// selects the next screen by name. The method always returns true.
        /// </summary>
        public override Boolean GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            ScrollBarValue scroll = unitsPanel.ScrollBarValue;
            unitsPanel.ScrollTo(scroll.Horizontal, scroll.Vertical + InputService.MouseWheelDelta);

            if (GameStateService.CurrentScreen == this)
            {
                if (InputService.IsKeyPressed(Keys.Space) && m_keyboardInputEnabled == true)
                {
                    startButtonClick(null, null);
                }
                if (InputService.IsKeyPressed(Keys.Escape) && m_keyboardInputEnabled == true)
                {
                    backButtonClick(null, null);
                }
            }

            if (state != ChooseUnitsMenuState.None)
            {
                newScreen = GameStateService.Screens[state.ToString()];
            }

            return true;
        }

        #endregion

        #region Draw and Update
        /// <summary>
        /// Draw the game toolbar and then the BasicScreen sub-screen.
        /// </summary>
        /// <param name="gameTime">Time passed since the last call to Draw.</param>
        public override void Draw(GameTime gameTime)
        {
            // Draws the toolbar with this screen's sprite batch before the base screen drawing.
            GameConfig.CurrentConfig.GameToolbar.Draw(m_batch);
            base.Draw(gameTime);
        }


        public override void Update(GameTime gameTime)
        {
            // A right click removes the toolbar slot under the cursor, if any. Refreshing
            // afterwards re-enables the freed unit's button.
            if (InputService.IsMouseButtonPressed(MouseButtons.Right))
            {
                GameConfig.CurrentConfig.GameToolbar.TryToRemoveSlot(InputService.MouseX, InputService.MouseY);
                RefreshButtons();
            }

            base.Update(gameTime);
        }
        #endregion
    }
}

/*
 * Shows a 3D planet map with a camera aimed at one planet at a time. Around it are a column of
 * level labels for that planet's level range, an info window with stars, a description and enemy
 * previews, and custom-drawn buttons to change planet, go back or play. The constructor builds
 * every control once and leaves the screen hidden, and Initialize loads the map scene, the camera
 * and the planet animations. Enter picks a planet and a level, Update eases the camera between two
 * planets while scrollTimer counts down and re-shows the controls when it runs out, and
 * GetTransition reads keys and the mouse wheel. Once a button callback sets state to anything but
 * None, GetTransition hands back the screen registered under that state's name. The selected level
 * lives in GameConfig.CurrentConfig.CurrentLevelIndex, shared with other screens, and
 * MaxLevelIndex decides which levels are enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Oops.Xna.Framework;
using Oops.Xna.Framework.GameState;
using Oops.Xna.Framework.Input;


using EngineCore.Scene;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Common;
using EngineCore.Common;
using EngineCore.Scene.Nodes;
using EngineCore.Rendering.Materials;
using EngineCore.Rendering.Postprocess;
using EngineCore.Rendering.Postprocess.Bloom;
using EngineCore.Common.Cameras;
using MonsterShooter.Gameplay.Common.Scripts;
using EngineCore.Rendering.Postprocess.Glow;
using MonsterShooter.Gameplay.Common.GUI;
using EngineCore.Common.Localization;
using MonsterShooter.Helpers;
using TomShane.Neoforce.Controls;

namespace MonsterShooter.Screens
{
    /// <summary>
    /// Game screen registered under the name "Map". Two flags let the map scene and the controls be
    /// drawn and updated independently, so the map can keep rendering while the controls are hidden
    /// during a planet scroll.
    /// </summary>
    class MapScreen : GameScreen
    {
        #region Mission Info

        /// <summary>
        /// Set by the button callbacks and read in GetTransition, which uses state.ToString() as
        /// the key into GameStateService.Screens, so every value but None must match a registered
        /// screen name; None means stay here.
        /// </summary>
        private MapMenuState state;
        #endregion

        /// <summary>
        /// Scene loaded in Initialize; Update, Draw, goToPlanet and Enter all look up planet nodes
        /// in its SceneGraph by name.
        /// </summary>
        private Map m_map;
        private ArcCamera m_camera;
        private MaterialManager m_materialManager;
        private ResourceManager m_resourceManager;
        private BloomComponent m_bloomEffect;
        private GlowComponent m_glowEffect;
        private ScriptController m_scriptController;

        private SpriteBatch m_spriteBatch;
        
        /// <summary>
        /// Taken from GameConfig.Planets; each entry covers the inclusive level range
        /// StartLevelIndex..EndLevelIndex and names the scene node the camera aims at.
        /// </summary>
        private List<PlanetInfo> m_planets;

        /// <summary>
        /// Gates map rendering and updating; ShowAll sets it and HideAll clears it.
        /// </summary>
        private bool m_needToDrawAndUpdateMap;
        /// <summary>
        /// Gates the custom buttons' drawing and input and also decides whether the planet buttons
        /// may be visible in RefreshButtons.
        /// </summary>
        private bool m_needToDrawAndUpdateControls;

        enum MapMenuState
        {
            None,
            MainMenu,
            ChooseUnits,
            ChooseUnitsTutorial,
            GamePlay
        };

        /// <summary>
        /// Planet the camera scrolls away from; Update blends from it toward currentPlanetIndex.
        /// </summary>
        private int previousPlanetIndex;
        private int currentPlanetIndex;

        /// <summary>
        /// Seconds left of the current camera scroll: positive while scrolling, exactly 0 when
        /// idle. GetTransition only reads input when it is 0.
        /// </summary>
        private float scrollTimer;

        /// <summary>
        /// Length of a planet-to-planet scroll in seconds, read from MissionScreenSettings.
        /// </summary>
        private float m_scrollTime;

        #region GUI for level selection
        private Manager manager;
        /// <summary>
        /// These buttons are not added to the Neoforce manager; Draw and Update walk this list by
        /// hand.
        /// </summary>
        private List<GameButtonGUI> buttons = new List<GameButtonGUI>();
        private GameButtonGUI backButton;
        private GameButtonGUI playButton;
        private GameButtonGUI nextPlanetButton;
        private GameButtonGUI previousPlanetButton;

        /// <summary>
        /// Number of label and passed-image slots. A planet whose range holds more levels than this
        /// would index past the slot lists in RefreshLevelsLabels.
        /// </summary>
        private int maxLevelsCount = 7;

        private List<Label> levelLabels = new List<Label>();
        private List<ImageBox> levelIsPassedImages = new List<ImageBox>();

        private Label nextPlanetLabel;
        private Label previousPlanetLabel;

        private ImageBox selectedLevelBackground;

        /// <summary>
        /// Pixel margins and sizes for the button layout; buttonsTop is the distance from the top
        /// edge and buttonsBottom from the bottom edge.
        /// </summary>
        private int buttonsTop = 30;
        private int buttonsBottom = 50;
        private int buttonsWidth = 156;
        private int buttonsHeight = 57;
        private int topButtonsLeft = 60;
        private int topButtonsRight = 60;
        private int bottomButtonsLeft = 70;
        private int bottomButtonsRight = 70;

        /// <summary>
        /// Gap between a planet button and its label, and the label width.
        /// </summary>
        private int labelsPlanetSpacing = 10;
        private int labelsPlanetWidth = 200;

        /// <summary>
        /// Level label slot size, right margin and vertical gap in pixels.
        /// </summary>
        private int levelLabelWidth = 200;
        private int levelLabelHeight = 50;
        private int levelLabelRight = 70;
        private int levelLabelSpacing = 1;
        #endregion

        #region GUI for descriptions
        private Panel panel;
        private Window infoWindow;

        private bool isLevelSelected;

        private List<ImageBox> stars = new List<ImageBox>();
        private List<ImageBox> enemiesImages = new List<ImageBox>();
        private List<Label> enemiesCountLabels = new List<Label>();

        /// <summary>
        /// Pixel layout of the info window and its content, all relative to the window's client
        /// area.
        /// </summary>
        private int infoWindowWidth = 550;
        private int infoWindowHeight = 370;
        private int starsTop = 20;
        private int starsSpacing = 10;
        private int starsCount = 5;
        private int starsWidth = 45;
        private int starsHeight = 45;
        private int infoLabelHeight = 200;
        private int infoLabelWidthSpacing = 20;
        private int enemiesImagesWidth = 50;
        private int enemiesImagesHeight = 90;
        private int enemiesImagesWidthSpacing = 10;
        /// <summary>
        /// Negative spacing pushes each enemy image 5 pixels down over its count label: with the
        /// values here, the image bottom lands at ClientHeight - 45 while the label top is at
        /// ClientHeight - 50.
        /// </summary>
        private int enemiesImagesHeightSpacing = -5;
        private int enemiesLabelsBottom = 20;
        private int enemiesLabelsHeight = 30;

        private Label infoLabel;
        #endregion

        /// <summary>
        /// Last key matched in the unlock key sequence; None means no part of the sequence has been
        /// matched yet.
        /// </summary>
        Microsoft.Xna.Framework.Input.Keys oldUnlockCheatKey = Microsoft.Xna.Framework.Input.Keys.None;

        /// <summary>
        /// Stores the shared services, builds every control once and ends hidden; nothing here
        /// touches the map scene, which Initialize loads.
        /// </summary>
        public MapScreen(MonsterShooterGame game,
            MaterialManager materialManager,
            ResourceManager resourceManager,
            BloomComponent bloomEffect,
            GlowComponent glowEffect,
            ScriptController scriptController) : base(game, "Map")
        {
            m_materialManager = materialManager;
            m_resourceManager = resourceManager;
            m_bloomEffect = bloomEffect;
            m_glowEffect = glowEffect;
            m_scriptController = scriptController;
            
            manager = game.Manager;
            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

            MissionScreenSettings missionScreenSettings = guiPrefabs.MissionScreenSettings;
            m_scrollTime = missionScreenSettings.ScrollTime;
            
            LocalizationManager localization = LocalizationManager.CurrentLocalization;
            int windowWidth = manager.ScreenWidth;
            int windowHeight = manager.ScreenHeight;

            // Full-screen, fully transparent container for all Neoforce controls, so hiding this
            // one panel hides them all at once.
            panel = new Panel(manager);
            panel.Init();
            panel.Top = 0;
            panel.Left = 0;
            panel.Width = windowWidth;
            panel.Height = windowHeight;
            panel.Color = new Color(255, 255, 255, 0);
            panel.Click += panelClick;
            manager.Add(panel);

            #region nextPlanetButton
            {
                nextPlanetButton = new GameButtonGUI(m_resourceManager);
                nextPlanetButton.ActiveTexture = guiPrefabs.NextPlanetButtonActive;
                nextPlanetButton.HoveredTexture = guiPrefabs.NextPlanetButtonHovered;
                nextPlanetButton.ClickedTexture = guiPrefabs.NextPlanetButtonClicked;
                // Set button`s dest rectangle
                Rectangle buttonRectangle = new Rectangle();
                // Right-aligned: for example a 1280-wide screen, the 60-pixel margin and a
                // 100-pixel texture give X = 1120.
                buttonRectangle.X = windowWidth - topButtonsRight - nextPlanetButton.ActiveTexture.Width;
                buttonRectangle.Y = buttonsTop;
                buttonRectangle.Width = nextPlanetButton.ActiveTexture.Width;
                buttonRectangle.Height = nextPlanetButton.ActiveTexture.Height;
                nextPlanetButton.Rectangle = buttonRectangle;
                nextPlanetButton.OnClick += new GameButtonGUIClick(nextPlanetButtonClick);
                // Added to the hand-drawn button list rather than the manager, so its visibility
                // only matters through Draw, Update and GetTransition.
                buttons.Add(nextPlanetButton);
            }
            #endregion

            #region previousPlanetButton
            {
                previousPlanetButton = new GameButtonGUI(m_resourceManager);
                previousPlanetButton.ActiveTexture = guiPrefabs.PreviousPlanetButtonActive;
                previousPlanetButton.HoveredTexture = guiPrefabs.PreviousPlanetButtonHovered;
                previousPlanetButton.ClickedTexture = guiPrefabs.PreviousPlanetButtonClicked;
                // Set button`s dest rectangle
                Rectangle buttonRectangle = new Rectangle();
                buttonRectangle.X = topButtonsLeft;
                buttonRectangle.Y = buttonsTop;
                buttonRectangle.Width = previousPlanetButton.ActiveTexture.Width;
                buttonRectangle.Height = previousPlanetButton.ActiveTexture.Height;
                previousPlanetButton.Rectangle = buttonRectangle;
                previousPlanetButton.OnClick += new GameButtonGUIClick(previousPlanetButtonClick);
                buttons.Add(previousPlanetButton);
            }
            #endregion

            #region previousPlanetLabel
            previousPlanetLabel = new Label(manager);
            previousPlanetLabel.Init();
            previousPlanetLabel.Parent = panel;
            previousPlanetLabel.Text = localization.GetStringById("PreviousLabelText") + "\n" + localization.GetStringById("PlanetLabel");
            previousPlanetLabel.Alignment = Alignment.MiddleLeft;
            previousPlanetLabel.Width = labelsPlanetWidth;
            // Height matches the button so the text is vertically centred beside it.
            previousPlanetLabel.Height = previousPlanetButton.Rectangle.Height;
            previousPlanetLabel.Top = buttonsTop;
            // Starts just right of the previous-planet button, labelsPlanetSpacing pixels after
            // its right edge.
            previousPlanetLabel.Left = topButtonsLeft + previousPlanetButton.Rectangle.Width + labelsPlanetSpacing;
            #endregion

            #region nextPlanetLabel
            nextPlanetLabel = new Label(manager);
            nextPlanetLabel.Init();
            nextPlanetLabel.Parent = panel;
            nextPlanetLabel.Text = localization.GetStringById("NextLabelText") + "\n" + localization.GetStringById("PlanetLabel");
            nextPlanetLabel.Alignment = Alignment.MiddleRight;
            nextPlanetLabel.Width = labelsPlanetWidth;
            nextPlanetLabel.Height = nextPlanetButton.Rectangle.Height;
            nextPlanetLabel.Top = buttonsTop;
            // Mirror of the previous label: its right edge ends labelsPlanetSpacing pixels left of
            // the next-planet button.
            nextPlanetLabel.Left = windowWidth - topButtonsRight - nextPlanetButton.Rectangle.Width - labelsPlanetSpacing - labelsPlanetWidth;
            #endregion

            #region backButton
            {
                backButton = new GameButtonGUI(m_resourceManager);
                backButton.ActiveTexture = guiPrefabs.BlueButtonActive;
                backButton.HoveredTexture = guiPrefabs.BlueButtonHovered;
                backButton.ClickedTexture = guiPrefabs.BlueButtonClicked;
                // Set button`s dest rectangle
                Rectangle buttonRectangle = new Rectangle();
                buttonRectangle.X = bottomButtonsLeft;
                // Bottom-anchored: on a 720-high screen Y = 720 - 50 - 57 = 613.
                buttonRectangle.Y = windowHeight - buttonsBottom - buttonsHeight;
                buttonRectangle.Width = buttonsWidth;
                buttonRectangle.Height = buttonsHeight;
                backButton.Rectangle = buttonRectangle;
                backButton.Text = localization.GetStringById("MainMenuButtonText");
                // The font is set again in RefreshAllControlsSkins each time the screen is shown.
                backButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
                backButton.OnClick += new GameButtonGUIClick(backButtonClick);
                buttons.Add(backButton);
            }
            #endregion

            #region playButton
            {
                playButton = new GameButtonGUI(m_resourceManager);
                playButton.ActiveTexture = guiPrefabs.GreenButtonActive;
                playButton.HoveredTexture = guiPrefabs.GreenButtonHovered;
                playButton.ClickedTexture = guiPrefabs.GreenButtonClicked;
                // Set button`s dest rectangle
                Rectangle buttonRectangle = new Rectangle();
                // Right-anchored at the same height as the back button: on a 1280-wide screen X =
                // 1280 - 70 - 156 = 1054.
                buttonRectangle.X = windowWidth - bottomButtonsRight - buttonsWidth;
                buttonRectangle.Y = windowHeight - buttonsBottom - buttonsHeight;
                buttonRectangle.Width = buttonsWidth;
                buttonRectangle.Height = buttonsHeight;
                playButton.Rectangle = buttonRectangle;
                playButton.Text = localization.GetStringById("PlayButtonText");
                playButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
                playButton.OnClick += new GameButtonGUIClick(playButtonClick);
                buttons.Add(playButton);
            }
            #endregion

            #region selectedLevelBackground
            selectedLevelBackground = new ImageBox(manager);
            selectedLevelBackground.Init();
            selectedLevelBackground.Parent = panel;
            // Passive and hidden until selectLevelLabel places it over the chosen level label.
            selectedLevelBackground.Passive = true;
            selectedLevelBackground.Visible = false;
            selectedLevelBackground.Image = guiPrefabs.SelectedLevelBackground;
            // CreateLevels reads this width to centre the passed-level images, so the size must be
            // set before CreateLevels runs.
            selectedLevelBackground.Width = guiPrefabs.SelectedLevelBackground.Width;
            selectedLevelBackground.Height = guiPrefabs.SelectedLevelBackground.Height;
            #endregion

            // Order matters: CreateLevels needs selectedLevelBackground sized, and HideAll comes
            // last so the screen starts hidden and disabled.
            CreateInfoWindow();
            CreateLevels(manager);
            HideAll();
        }

        #region descriptions

        /// <summary>
        /// Builds the fixed, non-movable info window with its row of stars and its description
        /// label. Enemy previews are added later by RefreshInfoWindow.
        /// </summary>
        private void CreateInfoWindow()
        {
            infoWindow = new Window(manager);
            infoWindow.Init();
            infoWindow.Parent = panel;
            infoWindow.Visible = true;
            infoWindow.Resizable = false;
            infoWindow.StayOnTop = true;
            infoWindow.IconVisible = false;
            infoWindow.CloseButtonVisible = false;
            infoWindow.Movable = false;
            infoWindow.Text = "";

            // Vertically centred: on a 720-high screen Top = 0.5 * (720 - 370) = 175.
            infoWindow.Top = (int)(0.5f * (manager.ScreenHeight - infoWindowHeight));
            infoWindow.Left = bottomButtonsLeft;
            infoWindow.Width = infoWindowWidth;
            infoWindow.Height = infoWindowHeight;

            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;
            // Total row width, e.g. 5 * 45 + 4 * 10 = 265 pixels.
            int starsWidthSum = starsCount * starsWidth + (starsCount - 1) * starsSpacing;

            for (int i = 0; i < starsCount; ++i)
            {
                ImageBox star = new ImageBox(manager);
                star.Init();
                star.Parent = infoWindow;

                star.Image = guiPrefabs.EmptyStar;
                star.Width = starsWidth;
                star.Height = starsHeight;
                star.Top = starsTop;
                // Centres the row in the client area: star i sits at ClientWidth / 2 - 132 + i *
                // 55 (265 / 2 is 132 in integer division).
                star.Left = star.Parent.ClientWidth / 2 - starsWidthSum / 2 + i * (starsWidth + starsSpacing);
                star.SizeMode = SizeMode.Stretched;

                stars.Add(star);
            }

            // info label
            {
                infoLabel = new Label(manager);
                infoLabel.Init();
                infoLabel.Parent = infoWindow;

                infoLabel.Alignment = Alignment.MiddleCenter;
                infoLabel.Tag = "Info Label";
                infoLabel.Height = infoLabelHeight;
                infoLabel.Width = infoWindowWidth - infoLabelWidthSpacing * 2;
                // Placed directly under the stars.
                infoLabel.Top = starsTop + starsHeight;
                infoLabel.Left = infoLabelWidthSpacing;
                infoLabel.Text = "";
            }
        }

        /// <summary>
        /// Fills the info window for GameConfig.CurrentLevelIndex: gold stars, the localized
        /// description and one preview image plus count label per monster. The enemy controls are
        /// rebuilt from scratch on every call, even while the window is hidden.
        /// </summary>
        private void RefreshInfoWindow()
        {
            GameConfig config = GameConfig.CurrentConfig;
            LocalizationManager localization = LocalizationManager.CurrentLocalization;

            infoWindow.Visible = isLevelSelected;

            Texture2D goldStarTexture = config.GUIPrefabs.GoldStar;
            Texture2D emptyStarTexture = config.GUIPrefabs.EmptyStar;

            // Star i is gold when i < GoldStars, so 3 gives three gold and two empty stars, any
            // value of 5 or more gives all gold, and 0 or less gives none.
            int goldStarCount = config.GameLevelsDescriptions[config.CurrentLevelIndex].GoldStars;

            for (int i = 0; i < starsCount; ++i)
            {
                stars[i].Image = (i < goldStarCount) ? goldStarTexture : emptyStarTexture;
            }

            infoLabel.Text = localization.GetStringById(config.GameLevelsDescriptions[config.CurrentLevelIndex].LevelDescriptionId);

            //enemies
            {
                // Clears the previous level's previews first so repeated calls do not stack
                // controls.
                RemoveEnemiesRenderBoxes();

                List<MonsterDescription> monstersInfo = config.GameLevelsDescriptions[config.CurrentLevelIndex].GUIMonstersInfo;

                // Row width, e.g. 3 monsters give 3 * 50 + 2 * 10 = 170. An empty list gives -10,
                // but then the loop below adds nothing.
                int imagesWidthSum = monstersInfo.Count * enemiesImagesWidth + (monstersInfo.Count - 1) * enemiesImagesWidthSpacing;

                int monstersInfoCounter = 0;
                foreach (MonsterDescription monsterInfo in monstersInfo)
                {
                    // images
                    {
                        // Each preview is built for the monster's ID with the shared material and
                        // resource managers, and is disposed on the next refresh or when
                        // GetTransition leaves the screen.
                        EnemyRenderBox monsterImage = new EnemyRenderBox(manager, enemiesImagesWidth, enemiesImagesHeight, 
                            monsterInfo.ID, m_materialManager, m_resourceManager);
                        monsterImage.Init();
                        monsterImage.Parent = infoWindow;

                        monsterImage.Width = enemiesImagesWidth;
                        monsterImage.Height = enemiesImagesHeight;
                        // Anchored to the bottom of the client area, above the count labels, with
                        // the negative spacing making the two overlap.
                        monsterImage.Top = monsterImage.Parent.ClientHeight - enemiesLabelsBottom - enemiesLabelsHeight
                            - enemiesImagesHeightSpacing - enemiesImagesHeight;
                        // Uses the same Left formula as the count label below, so each count sits
                        // centred under its image.
                        monsterImage.Left = monsterImage.Parent.ClientWidth / 2 - imagesWidthSum / 2
                            + monstersInfoCounter * (enemiesImagesWidth + enemiesImagesWidthSpacing);

                        enemiesImages.Add(monsterImage);
                    }

                    // count labels
                    {
                        Label monsterCountLabel = new Label(manager);
                        monsterCountLabel.Init();
                        monsterCountLabel.Parent = infoWindow;

                        monsterCountLabel.Width = enemiesImagesWidth;
                        monsterCountLabel.Height = enemiesLabelsHeight;
                        monsterCountLabel.Top = monsterCountLabel.Parent.ClientHeight - enemiesLabelsBottom - enemiesLabelsHeight;
                        monsterCountLabel.Left = monsterCountLabel.Parent.ClientWidth / 2 - imagesWidthSum / 2
                            + monstersInfoCounter * (enemiesImagesWidth + enemiesImagesWidthSpacing);

                        monsterCountLabel.Alignment = Alignment.MiddleCenter;
                        Helper.SetSkin(monsterCountLabel, manager.Skin.Controls["Custom.Label.Enemy"]);
                        // The count is turned into text by the prefab settings rather than printed
                        // as a number.
                        monsterCountLabel.Text = config.GUIPrefabs.GetDescriptionForCount(monsterInfo.Count);

                        enemiesCountLabels.Add(monsterCountLabel);
                    }

                    ++monstersInfoCounter;
                }
            }
        }

        /// <summary>
        /// Detaches, disposes and forgets every enemy preview and count label. It is called on each
        /// info refresh and when GetTransition leaves the screen.
        /// </summary>
        private void RemoveEnemiesRenderBoxes()
        {
            foreach (Control enemiesImage in enemiesImages)
            {
                infoWindow.Remove(enemiesImage);
                enemiesImage.Dispose();
                enemiesImage.Visible = false;
            }
            foreach (Control enemiesCountLabel in enemiesCountLabels)
            {
                infoWindow.Remove(enemiesCountLabel);
                enemiesCountLabel.Dispose();
                enemiesCountLabel.Visible = false;
            }

            // Emptied so the next refresh starts with fresh lists.
            enemiesImages.Clear();
            enemiesCountLabels.Clear();
        }

        #endregion

        /// <summary>
        /// Releases the map scene when this object is finalized, if Initialize loaded one.
        /// </summary>
        ~MapScreen()
        {
            if (m_map != null)
            {
                m_map.Dispose();
                m_map = null;
            }
        }

        /// <summary>
        /// Creates maxLevelsCount label slots stacked and vertically centred at the right edge,
        /// each with a passed-level image at the same height. RefreshLevelsLabels later fills them
        /// with the current planet's levels.
        /// </summary>
        private void CreateLevels(Manager manager)
        {
            // Centres the whole stack: 7 * 50 + 6 * 1 = 356 pixels tall, so on a 720-high screen
            // topStart = 182.
            int topStart = (int)(0.5f * (manager.ScreenHeight - maxLevelsCount * levelLabelHeight
                - (maxLevelsCount - 1) * levelLabelSpacing));

            for (int i = 0; i < maxLevelsCount; ++i)
            {
                Label newLevelLabel = new Label(manager);
                newLevelLabel.Init();
                newLevelLabel.Parent = panel;
                newLevelLabel.Width = levelLabelWidth;
                newLevelLabel.Height = levelLabelHeight;
                // Slot i starts at topStart + i * 51, e.g. slot 2 at 284.
                newLevelLabel.Top = topStart + i * (levelLabelHeight + levelLabelSpacing);
                newLevelLabel.Left = manager.ScreenWidth - levelLabelRight - levelLabelWidth;
                newLevelLabel.Passive = false;
                // Placeholder only; RefreshLevelsLabels replaces it with the localized level
                // title.
                newLevelLabel.Text = "Level " + (i + 1);
                // Starts as the slot index, but RefreshLevelsLabels overwrites it with the
                // absolute level index, which is what labelClick and selectLevelLabel read.
                newLevelLabel.Tag = i;
                newLevelLabel.Alignment = Alignment.MiddleLeft;
                newLevelLabel.Click += labelClick;
                newLevelLabel.DoubleClick += labelDoubleClick;
                levelLabels.Add(newLevelLabel);

                // passed level image
                ImageBox newLevelImageBox = new ImageBox(manager);
                newLevelImageBox.Init();
                newLevelImageBox.Parent = panel;

                newLevelImageBox.Image = GameConfig.CurrentConfig.GUIPrefabs.PassedLevelImage;
                newLevelImageBox.Width = GameConfig.CurrentConfig.GUIPrefabs.PassedLevelImage.Width;
                newLevelImageBox.Height = GameConfig.CurrentConfig.GUIPrefabs.PassedLevelImage.Height;
                newLevelImageBox.Top = newLevelLabel.Top;
                // Centred on the label using the selection highlight's width, matching where
                // selectLevelLabel puts the highlight.
                newLevelImageBox.Left = newLevelLabel.Left + newLevelLabel.Width / 2 - selectedLevelBackground.Width / 2;

                levelIsPassedImages.Add(newLevelImageBox);
            }
        }

        /// <summary>
        /// Creates the sprite batch and camera, loads and initializes the planet map, and starts
        /// each planet's animation. It must run before Enter, Update or Draw, which all use m_map
        /// and m_planets.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            m_spriteBatch = new SpriteBatch(Game.GraphicsDevice);

            // Aspect ratio and field of view come from the engine Config, not from the viewport.
            m_camera = new ArcCamera((float)Config.Width / (float)Config.Height, Config.Fov);
            m_camera.Viewport = GraphicsDevice.Viewport;
            // Starting orbit; goToPlanet and Update overwrite Lookup and R, which are the values
            // that place the camera on a planet.
            m_camera.Alpha = 0;
            m_camera.Phi = 0;
            m_camera.R = 10;

            // Load and Initialize are separate calls on the map; both run before the camera is
            // attached.
            m_map = Map.LoadMap(GameConfig.CurrentConfig.GUIPrefabs.PlanetsMapPath, Game, m_materialManager, m_resourceManager);

            m_map.Initialize(Game, m_materialManager, m_resourceManager);
            m_map.SceneGraph.ActiveCamera = m_camera;

            currentPlanetIndex = 0;
            m_planets = GameConfig.CurrentConfig.Planets;
            foreach (PlanetInfo planet in m_planets)
            {
                // The as-cast yields null if the node is missing or is not a ModelNode, and the
                // next line would then throw.
                ModelNode node = m_map.SceneGraph.FindByName(planet.PlanetNodeName) as ModelNode;
                node.Model.AnimationPlayer.StartAnimation(planet.AnimationName, planet.AnimationSpeed);
            }
        }

        /// <summary>
        /// Highlights the visible label whose Tag equals levelIndex, shows the play button and
        /// marks a level selected. If no visible label matches, it clears the selection. Either way
        /// it refreshes the labels and the info window.
        /// </summary>
        private void selectLevelLabel(int levelIndex)
        {
            // Hidden slots can still carry tags from another planet, so visibility is part of the
            // match.
            if (levelLabels.Exists(x => ((int)(x.Tag) == levelIndex) && (x.Visible == true)))
            {  
                Label selectedLabel = levelLabels.Find(x => ((int)(x.Tag) == levelIndex));

                selectedLevelBackground.Top = selectedLabel.Top;
                // Centres the highlight on the label, the same rule used for the passed-level
                // images.
                selectedLevelBackground.Left = selectedLabel.Left + selectedLabel.Width / 2 - selectedLevelBackground.Width / 2;
                selectedLevelBackground.Visible = true;

                playButton.Visible = true;
                isLevelSelected = true;
            }
            else
            {
                selectedLevelBackground.Visible = false;
                playButton.Visible = false;
                isLevelSelected = false;
            }

            // Runs after isLevelSelected is updated so the selected level's passed image is hidden
            // this time round.
            RefreshLevelsLabels();
            // The info window reads CurrentLevelIndex directly, so that index must be valid for
            // GameLevelsDescriptions even when no label matched.
            RefreshInfoWindow();
        }

        #region show/hide
        /// <summary>
        /// Reapplies named skin entries and button fonts. ShowAll calls it every time the screen is
        /// shown.
        /// </summary>
        private void RefreshAllControlsSkins()
        {
            Helper.SetSkin(infoWindow, manager.Skin.Controls["Custom.Window.Mission"]);
            Helper.SetSkin(previousPlanetLabel, manager.Skin.Controls["Custom.Label.Planet"]);
            Helper.SetSkin(nextPlanetLabel, manager.Skin.Controls["Custom.Label.Planet"]);
            Helper.SetSkin(infoLabel, manager.Skin.Controls["Custom.Label.Base"]);
            backButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;
            playButton.Font = GameConfig.CurrentConfig.Manager.Skin.Fonts["Custom.Font.Button"].Resource;

            foreach (Label levelLabel in levelLabels)
            {
                Helper.SetSkin(levelLabel, manager.Skin.Controls["Custom.Label.Planet"]);
            }
        }

        #endregion

        /// <summary>
        /// Jumps the camera straight to a planet without a scroll. Update rewrites Lookup and R
        /// each frame, but with scrollTimer at 0 the blend weight is 0, so the camera stays on this
        /// planet.
        /// </summary>
        private void goToPlanet(int planetIndex)
        {
            currentPlanetIndex = planetIndex;

            Vector3 planetPosition = m_map.SceneGraph.FindByName(m_planets[currentPlanetIndex].PlanetNodeName).Position;
            float planetZoom = m_planets[currentPlanetIndex].Zoom;
            m_camera.Lookup = planetPosition;
            m_camera.R = planetZoom;

            RefreshButtons();
            RefreshLevelsLabels();
        }

        /// <summary>
        /// The next button hides on the last planet and the previous button on the first, so a
        /// single planet hides both. Otherwise they follow the controls flag, which keeps them
        /// hidden during a scroll.
        /// </summary>
        private void RefreshButtons()
        {
            if (currentPlanetIndex == m_planets.Count - 1)
            {
                nextPlanetButton.Visible = false;
                nextPlanetLabel.Visible = false;
            }
            else
            {
                nextPlanetButton.Visible = m_needToDrawAndUpdateControls;
                nextPlanetLabel.Visible = m_needToDrawAndUpdateControls;
            }

            if (currentPlanetIndex == 0)
            {
                previousPlanetButton.Visible = false;
                previousPlanetLabel.Visible = false;
            }
            else
            {
                previousPlanetButton.Visible = m_needToDrawAndUpdateControls;
                previousPlanetLabel.Visible = m_needToDrawAndUpdateControls;
            }
        }

        /// <summary>
        /// Fills slots from the current planet's StartLevelIndex to EndLevelIndex inclusive and
        /// hides the rest. For example, a planet with levels 7..13 fills slots 0..6, with slot i
        /// showing level 7 + i.
        /// </summary>
        private void RefreshLevelsLabels()
        {
            int levelIndex = m_planets[currentPlanetIndex].StartLevelIndex;
            int i = 0;

            while (levelIndex <= m_planets[currentPlanetIndex].EndLevelIndex)
            {
                // Levels past MaxLevelIndex are still listed but disabled and get no passed image.
                if (levelIndex > GameConfig.CurrentConfig.MaxLevelIndex)
                {
                    levelIsPassedImages[i].Visible = false;
                    levelLabels[i].Enabled = false;
                }
                else
                {
                    // Every unlocked level below MaxLevelIndex counts as passed. The level equal
                    // to MaxLevelIndex is the furthest unlocked one and gets no mark.
                    if (levelIndex != GameConfig.CurrentConfig.MaxLevelIndex)
                    {
                        levelIsPassedImages[i].Visible = true;
                    }
                    else
                    {
                        levelIsPassedImages[i].Visible = false;
                    }

                    levelLabels[i].Enabled = true;
                }

                // The highlight replaces the passed image on the selected level.
                if ((levelIndex == GameConfig.CurrentConfig.CurrentLevelIndex) && (isLevelSelected == true))
                {
                    levelIsPassedImages[i].Visible = false;
                }

                levelLabels[i].Visible = true;
                // The slot now stands for this absolute level index, which the click handlers and
                // selectLevelLabel read.
                levelLabels[i].Tag = levelIndex;
                // label text
                {
                    // GameLevelsDescriptions must have an entry for every level index in the
                    // planet's range.
                    string levelTitleId = GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].LevelTitleId;
                    levelLabels[i].Text = LocalizationManager.CurrentLocalization.GetStringById(levelTitleId);
                }

                ++levelIndex;
                ++i;
            }

            // Slots beyond the planet's range are hidden, which also stops selectLevelLabel from
            // matching them.
            for (; i < maxLevelsCount; ++i)
            {
                levelLabels[i].Visible = false;
                levelIsPassedImages[i].Visible = false;
            }
        }
        
        /// <summary>
        /// Hides the whole Neoforce panel and the custom buttons; the map keeps drawing, since its
        /// flag is untouched.
        /// </summary>
        private void HideAllControls()
        {
            panel.Visible = false;
            m_needToDrawAndUpdateControls = false;
        }

        /// <summary>
        /// Shows the controls again and chooses a level for the current planet. It is called from
        /// Enter and when a scroll finishes in Update.
        /// </summary>
        private void ShowAllControls()
        {
            panel.Visible = true;
            m_needToDrawAndUpdateControls = true;

            // select label
            {
                GameConfig config = GameConfig.CurrentConfig;
                PlanetInfo planetInfo = m_planets[currentPlanetIndex];
                // Only planets with at least one unlocked level move the selection. For example, a
                // planet with levels 7..13, MaxLevelIndex 9 and CurrentLevelIndex 3 sets the index
                // to 7. On a fully locked planet the index is left alone and no visible label
                // matches it.
                if (config.MaxLevelIndex >= planetInfo.StartLevelIndex)
                {
                    if ((config.CurrentLevelIndex < planetInfo.StartLevelIndex) || (config.CurrentLevelIndex > planetInfo.EndLevelIndex))
                    {
                        config.CurrentLevelIndex = planetInfo.StartLevelIndex;
                    }
                }
                selectLevelLabel(config.CurrentLevelIndex);
            }
        }

        /// <summary>
        /// Enables the screen and map rendering but not the controls, which ShowAllControls adds
        /// separately.
        /// </summary>
        public void ShowAll()
        {
            m_needToDrawAndUpdateMap = true;
            Enabled = true;
            Visible = true;
            RefreshAllControlsSkins();
        }

        // default state is hidden
        public void HideAll()
        {
            // Hides the controls first, then stops the map and disables the screen itself.
            HideAllControls();
            m_needToDrawAndUpdateMap = false;

            Enabled = false;
            Visible = false;
        }

        public override void Draw(GameTime gameTime)
        {
            if (m_needToDrawAndUpdateMap)
            {
                // Debug drawing is switched off only around the map render and then restored, so
                // the menu map is drawn without it.
                bool oldDebugDrawValue = Config.DebugDraw;
                Config.DebugDraw = false;
                // The post effects draw the scene into their own targets, bloom's outermost.
                if (m_bloomEffect.Visible) m_bloomEffect.BeginDraw();
                if (m_glowEffect.Visible) m_glowEffect.BeginDraw();
                m_map.Render();
                Config.DebugDraw = oldDebugDrawValue;

                if (m_glowEffect.Visible)
                {
                    // The glow pass uses the glow buffer the scene graph filled during Render, so
                    // it has to come after m_map.Render().
                    m_glowEffect.GlowTexture = m_map.SceneGraph.GlowBuffer;
                    m_glowEffect.Draw(gameTime);
                }

                if (m_bloomEffect.Visible)
                {
                    m_bloomEffect.Draw(gameTime);
                }
            }
                    
            // The custom buttons are drawn after the post effects so they are not bloomed, in
            // their own batch with non-premultiplied blending.
            if(m_needToDrawAndUpdateControls)
            {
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
        /// Blends the camera between the previous and current planet, runs the scroll countdown,
        /// updates the map and custom buttons when enabled, and refreshes the planet buttons and
        /// level labels every frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            Vector3 prevPlanetPosition = m_map.SceneGraph.FindByName(m_planets[previousPlanetIndex].PlanetNodeName).Position;
            Vector3 currPlanetPosition = m_map.SceneGraph.FindByName(m_planets[currentPlanetIndex].PlanetNodeName).Position;
            float prevZoom = m_planets[previousPlanetIndex].Zoom;
            float currZoom = m_planets[currentPlanetIndex].Zoom;

            // Eased weight for the previous planet: with s = scrollTimer / m_scrollTime running
            // from 1 to 0, the weight (sin(s*PI - PI/2) + 1) / 2 goes 1 at s = 1, 0.5 at s = 0.5
            // and 0 at s = 0, so the move starts and ends slowly.
            float relativeScrollTimer = (float)(Math.Sin((scrollTimer / m_scrollTime) * Math.PI - (Math.PI / 2.0)) + 1.0) / 2.0f;
            m_camera.Lookup = prevPlanetPosition * relativeScrollTimer + currPlanetPosition * (1f - relativeScrollTimer);
            m_camera.R = prevZoom * relativeScrollTimer + currZoom * (1f - relativeScrollTimer);

            // Counting down overshoots below zero on the last step. The next frame then shows the
            // controls and resets the timer to exactly 0, which GetTransition tests for.
            if (scrollTimer > 0)
            {
                scrollTimer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }
            else if (scrollTimer < 0)
            {
                ShowAllControls();
                scrollTimer = 0;
            }
            
            if (m_needToDrawAndUpdateMap)
            {
                m_map.Update(gameTime);
            }

            if (m_needToDrawAndUpdateControls)
            {            
                // Every custom button gets the same mouse position and left-click state; a hidden
                // button's own Update decides what it does with them.
                bool clicked = InputService.IsMouseButtonPressed(MouseButtons.Left);
                int mousex = InputService.MouseX;
                int mousey = InputService.MouseY;
                for(int i = 0; i < buttons.Count; ++i)
                {
                    buttons[i].Update(mousex, mousey, clicked);
                }
            }

            // Running both refreshes every frame keeps labels, tags and planet buttons in step
            // with level changes made elsewhere.
            RefreshButtons();
            RefreshLevelsLabels();
            base.Update(gameTime);
        }

        /// <summary>
        /// The label's Tag holds the absolute level index. It becomes the current level before
        /// selection, so RefreshInfoWindow shows that level, and a click sound is then played.
        /// </summary>
        private void labelClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            Label tempLabel = sender as Label;
            GameConfig.CurrentConfig.CurrentLevelIndex = (int)(tempLabel.Tag);
            selectLevelLabel((int)(tempLabel.Tag));

            string sound = (string)m_resourceManager.GetObject(GameConfig.CurrentConfig.GUIPrefabs.ClickedButtonSoundID, "Sound");
            EngineHelper.PlaySound(sound);
        }

        /// <summary>
        /// Selects the level and then acts as if Play was pressed.
        /// </summary>
        private void labelDoubleClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            labelClick(sender, e);
            playButtonClick();
        }
        
        private void panelClick(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
        }

        #region Buttons`s callbacks
        /// <summary>
        /// Only sets the target state and hides everything; GetTransition performs the switch to
        /// the main menu screen.
        /// </summary>
        private void backButtonClick()
        {
            state = MapMenuState.MainMenu;
            HideAll();
        }

        /// <summary>
        /// Chooses the next screen from the level index, its PlayCount and the profile's tutorial
        /// flag, then hides the controls. The switch happens in GetTransition.
        /// </summary>
        private void playButtonClick()
        {
            GameConfig config = GameConfig.CurrentConfig;
            
            // The branches are tested in order and the first match wins. For example, level 0 with
            // PlayCount 0 goes straight to GamePlay whatever the tutorial flag says.
            if (config.CurrentLevelIndex == 0 && config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount == 0)
            {
                // Играем уже список юнитов (который предварительно заполнен)
                Visible = false;
                state = MapMenuState.GamePlay;
            }
            else if (config.CurrentLevelIndex == 0 && config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount >= 1 && !config.CurrentProfile.IsTutorialFinished)
            {
                // Если это первый уровень, и его уже играли, и не прошел до конца туториал
                // - то идем в туториал
                state = MapMenuState.ChooseUnitsTutorial;
            }
            else if (config.CurrentLevelIndex == 1 && config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount == 0 && !config.CurrentProfile.IsTutorialFinished)
            {
                // Если это второй уровень, и его еще не играли, и не прошел до конца туториал
                // - то идем в туториал
                state = MapMenuState.ChooseUnitsTutorial;
            }
            else
            {
                // Выбираем юнитов
                state = MapMenuState.ChooseUnits;
            }

            // Only the controls are hidden; the map keeps drawing until the screen changes.
            HideAllControls();
        }

        /// <summary>
        /// Starts a scroll to the next planet: remembers the old index, steps forward and fills the
        /// timer, while Update brings the controls back when it ends. Keeping the index in range
        /// depends on the button's visibility or on Enter's check.
        /// </summary>
        private void nextPlanetButtonClick()
        {
            previousPlanetIndex = currentPlanetIndex;
            currentPlanetIndex += 1;
            scrollTimer = m_scrollTime;
            HideAllControls();
        }

        /// <summary>
        /// Same as the next-planet scroll, stepping one planet back.
        /// </summary>
        private void previousPlanetButtonClick()
        {
            previousPlanetIndex = currentPlanetIndex;
            currentPlanetIndex -= 1;
            scrollTimer = m_scrollTime;
            HideAllControls();
        }
        #endregion

        /// <summary>
        /// Resets state and shows the screen. After a victory that moved the current level past
        /// this planet's range, with another planet left, it scrolls to the next planet; otherwise
        /// it jumps to the planet containing the current level.
        /// </summary>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            state = MapMenuState.None;
            ShowAll();

            GameConfig config = GameConfig.CurrentConfig;
            if (config.CurrentLevelIndex > m_planets[currentPlanetIndex].EndLevelIndex 
                && currentPlanetIndex < m_planets.Count - 1
                && (previousScreen.Name == "Victory"))
            {
                nextPlanetButtonClick();
            }
            else
            {
                // Falls back to planet 0 when no planet's range contains the current level;
                // otherwise it takes the first planet that does.
                int newPlanetIndex = 0;
                for (int i = 0; i < m_planets.Count; ++i)
                {
                    if ((m_planets[i].StartLevelIndex <= config.CurrentLevelIndex) && (config.CurrentLevelIndex <= m_planets[i].EndLevelIndex))
                    {
                        newPlanetIndex = i;
                        break;
                    }
                }
                goToPlanet(newPlanetIndex);
                ShowAllControls();
            }
            // previousScreen is cleared before the base Enter receives it.
            previousScreen = null;
            base.Enter(gameTime, ref previousScreen);
        }

        #region Cheats
        /// <summary>
        /// Steps a key-sequence matcher once per call: C, H, E, A, T and then U must be pressed in
        /// that order, and U returns true and restarts the sequence. Pressing keys while the last
        /// matched key is not held drops it back to the start.
        /// </summary>
        Boolean isCheatUnlock()
        {
            IInputService input = base.InputService;

            if (input.IsKeyPressed(Keys.C) && oldUnlockCheatKey == Keys.None)
            {
                oldUnlockCheatKey = Keys.C;
            }
            else if (input.IsKeyPressed(Keys.H) && oldUnlockCheatKey == Keys.C)
            {
                oldUnlockCheatKey = Keys.H;
            }
            else if (input.IsKeyPressed(Keys.E) && oldUnlockCheatKey == Keys.H)
            {
                oldUnlockCheatKey = Keys.E;
            }
            else if (input.IsKeyPressed(Keys.A) && oldUnlockCheatKey == Keys.E)
            {
                oldUnlockCheatKey = Keys.A;
            }
            else if (input.IsKeyPressed(Keys.T) && oldUnlockCheatKey == Keys.A)
            {
                oldUnlockCheatKey = Keys.T;
            }
            else if (input.IsKeyPressed(Keys.U) && oldUnlockCheatKey == Keys.T)
            {
                oldUnlockCheatKey = Keys.None;
                return true;
            }

            else if (Keyboard.GetState().GetPressedKeys().Length > 0 && !input.IsKeyDown(oldUnlockCheatKey))
            {
                oldUnlockCheatKey = Keys.None;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Input is read only when no scroll is running and this is the active screen. Keys mirror
        /// the buttons, and each one is checked against its button's visibility. The method always
        /// returns true and changes newScreen only once state has left None.
        /// </summary>
        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (scrollTimer == 0.0f && base.GameStateService.CurrentScreen == this)
            {
                // Keyboard checks
                if (base.InputService.IsKeyPressed(Keys.Escape) && backButton.Visible)
                {
                    backButtonClick();
                }
                if (base.InputService.IsKeyPressed(Keys.Space) && playButton.Visible)
                {
                    playButtonClick();
                }
                if (base.InputService.IsKeyPressed(Keys.D) && nextPlanetButton.Visible)
                {
                    nextPlanetButtonClick();
                }
                if (base.InputService.IsKeyPressed(Keys.A) && previousPlanetButton.Visible)
                {
                    previousPlanetButtonClick();
                }

                GameConfig gameConfig = GameConfig.CurrentConfig;
                int currentLevelIndex = gameConfig.CurrentLevelIndex;
                int maxLevelIndex = gameConfig.MaxLevelIndex;
                int startLevelIndex = m_planets[currentPlanetIndex].StartLevelIndex;
                int endLevelIndex = m_planets[currentPlanetIndex].EndLevelIndex;

                // S or wheel-up moves the selection one label down, bounded by both MaxLevelIndex
                // and the planet's last level. For example, on a planet with levels 7..13,
                // MaxLevelIndex 9 and current level 9, the next level 10 is refused.
                if (base.InputService.IsKeyPressed(Keys.S) || base.InputService.MouseWheelDelta > 0)
                {
                    if ((currentLevelIndex + 1 <= maxLevelIndex) && (currentLevelIndex + 1 <= endLevelIndex))
                    {
                        GameConfig.CurrentConfig.CurrentLevelIndex = currentLevelIndex + 1;
                        selectLevelLabel(GameConfig.CurrentConfig.CurrentLevelIndex);
                    }
                }

                // W or wheel-down moves the selection one label up, bounded only by the planet's
                // first level.
                if (base.InputService.IsKeyPressed(Keys.W) || base.InputService.MouseWheelDelta < 0)
                {
                    if (currentLevelIndex - 1 >= startLevelIndex)
                    {
                        GameConfig.CurrentConfig.CurrentLevelIndex = currentLevelIndex - 1;
                        selectLevelLabel(GameConfig.CurrentConfig.CurrentLevelIndex);
                    }
                }
            }


            //Unlock cheat
            if (isCheatUnlock())
            {
                // Outside demo mode the unlock raises MaxLevelIndex to 21 and refreshes the labels
                // at once.
                if (!GameConfig.CurrentConfig.IsDemo())
                {
                    GameConfig.CurrentConfig.MaxLevelIndex = 21;
                    RefreshLevelsLabels();
                }
            }

            // Switches to the screen named after the state and drops the enemy previews.
            if (state != MapMenuState.None)
            {
                newScreen = base.GameStateService.Screens[state.ToString()];
                RemoveEnemiesRenderBoxes();
            }
            return true;
        }
    }
}

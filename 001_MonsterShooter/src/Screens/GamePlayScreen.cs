/*
 * Runs a level from start to finish. On entry it builds a level and an orbit camera, and it wires
 * the HUD and toolbar button callbacks. Each frame it turns mouse and keyboard input into camera
 * moves, airstrike targeting and unit selection, and it draws the level through optional glow and
 * bloom passes. GetTransition picks the next screen on victory, defeat, pause or help, and on
 * victory it writes progress to the shared GameConfig.CurrentConfig profile. SetupScene does
 * nothing while m_loaded is set, so Reset or UnloadContent must run before the next Enter can
 * build a fresh level.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using TomShane.Neoforce.Controls;
using Utils = Oops.Xna.Framework.Utils;
using Oops.Xna.Framework;
using Oops.Xna.Framework.Input;
using Oops.Xna.Framework.GameState;
using Oops.Xna.Framework.Rendering;

using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Scene.Nodes;

using EngineCore;
using EngineCore.Rendering;
using EngineCore.Rendering.Debug;
using EngineCore.Rendering.Materials;
using EngineCore.Rendering.Effects;
using EngineCore.Rendering.Postprocess.Bloom;
using EngineCore.Rendering.Postprocess.Glow;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Common.Resources;


namespace MonsterShooter.Screens
{
	/// <summary>
	/// Registered under the name GamePlay and holds one level at a time in m_level, which Update
	/// and Draw assume is set.
	/// </summary>
	class GamePlayScreen : GameScreen
	{
		#region Fields
        /// <summary>
        /// Camera tuning: wheel delta is scaled by the zoom speed, and mouse or key rotation is
        /// read as degrees times the rotation speed. The scroll margin is in pixels from the
        /// viewport's left and right edges.
        /// </summary>
        static float CameraZoomSpeed = 0.02f;
        static float CameraRotationSpeed = 1.0f;
        static float CameraMovementSpeed = 1.0f;
        static float CameraDragSensitivity = 0.1f;
        static float CameraScrollEps = 10;

		#endregion

		private SpriteBatch m_spriteBatch = null;

        private GameLevel m_level = null;

        private MaterialManager m_materialManager = null;
		private ResourceManager m_resourceManager = null;
        private ArcCamera m_camera = null;

        private BloomComponent m_bloomEffect = null;
        private GlowComponent m_glowEffect = null;

        /// <summary>
        /// Each cheat detector keeps the last key it matched in its own field, and Keys.None means
        /// no progress yet.
        /// </summary>
        private Keys oldWinCheatKey = Keys.None;
        private Keys oldEnergyCheatKey = Keys.None;
        private Keys oldGodCheatKey = Keys.None;
        private Keys oldTimeCheatKey = Keys.None;

        private MonsterShooterGame m_game = null;

        /// <summary>
        /// Once set, god mode is reapplied every Update outside demo mode, so humans spawned later
        /// also become invulnerable. Reset clears it.
        /// </summary>
        bool isGodCheated = false;

        /// <summary>
        /// True while the player is choosing an airstrike target; unit purchases are refused during
        /// this time.
        /// </summary>
        private bool m_airstrikeMode = false;

        /// <summary>
        /// Keeps SetupScene from rebuilding the level when the screen is re-entered after Pause or
        /// Help.
        /// </summary>
        private bool m_loaded = false;
        private bool m_pause = false;

        #region Level Intro
        /// <summary>
        /// Slide position runs from 0 to just past 1 at m_slideSpeed per second, so with speed 2 a
        /// recentre takes about half a second. The old values are the start point and the defaults
        /// are the end point.
        /// </summary>
        private bool m_cameraSliding = false;
        private float m_currentSlidePos = 0.0f;
        private float m_slideSpeed = 2.0f;
        private float m_defaultR = 80.0f;
        private float m_defaultAlpha = MathHelper.ToRadians(45.0f);
        private float m_defaultPhi = MathHelper.ToRadians(0.0f);
        private float m_oldAlpha;
        private float m_oldPhi;
        private float m_oldR;
        #endregion

        /// <summary>
        /// Kept across SetupScene calls, so that replaying level 0 from the Victory screen straight
        /// after the tutorial builds the tutorial again.
        /// </summary>
        bool m_isTutorialLevel = false;
        GameScreen m_previousScreen = null;

        #region Initialization

		/// <summary>
		/// Only stores the shared managers and post effects; the level and camera are created later
		/// in SetupScene.
		/// </summary>
		public GamePlayScreen(MonsterShooterGame game, MaterialManager materialManager, ResourceManager resourceManager, BloomComponent bloomEffect, GlowComponent glowEffect)
			: base(game, @"GamePlay")
		{
            m_game = game;
            m_materialManager = materialManager;
			m_resourceManager = resourceManager;
            m_bloomEffect = bloomEffect;
            m_glowEffect = glowEffect;
		}

        /// <summary>
        /// Toolbar slot handler that spends slot.Cost crystals and spawns the unit named by id. It
        /// returns true only on a purchase. With no level, during airstrike targeting, or when
        /// crystals are below the cost, nothing is charged. Example: 50 crystals and cost 60 gives
        /// -10, so the click is refused; 60 and 60 is allowed and leaves 0.
        /// </summary>
        bool OnButtonClick(GameButton slot, string id)
        {
            if (m_level == null)
                return false;
            
            if (GameConfig.CurrentConfig.Crystals - slot.Cost < 0)
                return false;

            if (m_airstrikeMode == true)
                return false;

            GameConfig.CurrentConfig.Crystals -= slot.Cost;
            m_level.CreatePlayerUnit(id);
            return true;
        }

        /// <summary>
        /// Enters airstrike targeting and returns false in every case. Update also calls it with
        /// null arguments for the F key; the arguments are never read.
        /// </summary>
        bool OnAirstrikeClick(GameButton slot, string id)
        {
            if (m_level == null)
                return false;

            if (m_airstrikeMode == true)
                return false;

            m_airstrikeMode = true;
            return false;
        }

        void OnPauseButtonClick()
        {
            m_pause = true;
        }

        /// <summary>
        /// Starts a slide from the current camera angles and distance back to the defaults. A click
        /// during a slide is ignored, so the start point is not overwritten mid-slide.
        /// </summary>
        void OnCenterCameraClick()
        {
            if (m_cameraSliding == true)
                return;

            ResetSliding();

            m_cameraSliding = true;

            m_oldAlpha = m_camera.Alpha;
            m_oldPhi = m_camera.Phi;
            m_oldR = m_camera.R;
        }
 
        private void ShowAll()
        {
            Visible = true;
        }

        private void HideAll()
        {
            Visible = false;
        }

        /// <summary>
        /// Stores the previous screen before SetupScene runs, because SetupScene reads its Name;
        /// the base class then receives null. The tutorial highlighter is shown again here because
        /// GetTransition hides it whenever the screen is left.
        /// </summary>
        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            Enabled = true;
            m_pause = false;
            m_previousScreen = previousScreen;
            previousScreen = null;

            ShowAll();
                        
            // Do some setting up.
            SetupScene();
            
            if (m_level.IsTutorialLevel)
            {
                (m_level as TutorialLevel).TutorialHighlighterVisible = true;
            }
            base.Enter (gameTime, ref previousScreen);
        }

        #endregion

        /// <summary>
        /// Step machine for typing C, H, E, A, T, then W. Each call can advance one step, and only
        /// on a fresh press of the expected next key. If some other key is down while the last
        /// matched key is no longer held, progress returns to Keys.None. It returns true once, on
        /// the W press, and restarts.
        /// </summary>
        bool isCheatWin()
        {
            IInputService input = InputService;

            if (input.IsKeyPressed(Keys.C) && oldWinCheatKey == Keys.None)
                oldWinCheatKey = Keys.C;
            else if (input.IsKeyPressed(Keys.H) && oldWinCheatKey == Keys.C)
                oldWinCheatKey = Keys.H;
            else if (input.IsKeyPressed(Keys.E) && oldWinCheatKey == Keys.H)
                oldWinCheatKey = Keys.E;
            else if (input.IsKeyPressed(Keys.A) && oldWinCheatKey == Keys.E)
                oldWinCheatKey = Keys.A;
            else if (input.IsKeyPressed(Keys.T) && oldWinCheatKey == Keys.A)
                oldWinCheatKey = Keys.T;
            else if (input.IsKeyPressed(Keys.W) && oldWinCheatKey == Keys.T)
            {
                oldWinCheatKey = Keys.None;
                return true;
            }
            else
                if (Keyboard.GetState().GetPressedKeys().Length > 0 && input.IsKeyDown(oldWinCheatKey) == false)
                    oldWinCheatKey = Keys.None;
            return false;
        }

        /// <summary>
        /// Same step machine ending in E. The second E is told apart from the first by the key
        /// matched before it (H versus T).
        /// </summary>
        bool isCheatEnergy()
        {
            IInputService input = InputService;

            if (input.IsKeyPressed(Keys.C) && oldEnergyCheatKey == Keys.None)
                oldEnergyCheatKey = Keys.C;
            else if (input.IsKeyPressed(Keys.H) && oldEnergyCheatKey == Keys.C)
                oldEnergyCheatKey = Keys.H;
            else if (input.IsKeyPressed(Keys.E) && oldEnergyCheatKey == Keys.H)
                oldEnergyCheatKey = Keys.E;
            else if (input.IsKeyPressed(Keys.A) && oldEnergyCheatKey == Keys.E)
                oldEnergyCheatKey = Keys.A;
            else if (input.IsKeyPressed(Keys.T) && oldEnergyCheatKey == Keys.A)
                oldEnergyCheatKey = Keys.T;
            else if (input.IsKeyPressed(Keys.E) && oldEnergyCheatKey == Keys.T)
            {
                oldEnergyCheatKey = Keys.None;
                return true;
            }
            else
                if (Keyboard.GetState().GetPressedKeys().Length > 0 && input.IsKeyDown(oldEnergyCheatKey) == false)
                    oldEnergyCheatKey = Keys.None;
            return false;
        }

        /// <summary>
        /// Same step machine ending in G; its progress is tracked apart from the other cheats even
        /// though all read the same input.
        /// </summary>
        bool isCheatGod()
        {
            IInputService input = InputService;

            if (input.IsKeyPressed(Keys.C) && oldGodCheatKey == Keys.None)
                oldGodCheatKey = Keys.C;
            else if (input.IsKeyPressed(Keys.H) && oldGodCheatKey == Keys.C)
                oldGodCheatKey = Keys.H;
            else if (input.IsKeyPressed(Keys.E) && oldGodCheatKey == Keys.H)
                oldGodCheatKey = Keys.E;
            else if (input.IsKeyPressed(Keys.A) && oldGodCheatKey == Keys.E)
                oldGodCheatKey = Keys.A;
            else if (input.IsKeyPressed(Keys.T) && oldGodCheatKey == Keys.A)
                oldGodCheatKey = Keys.T;
            else if (input.IsKeyPressed(Keys.G) && oldGodCheatKey == Keys.T)
            {
                oldGodCheatKey = Keys.None;
                return true;
            }
            else
                if (Keyboard.GetState().GetPressedKeys().Length > 0 && input.IsKeyDown(oldGodCheatKey) == false)
                    oldGodCheatKey = Keys.None;
            return false;
        }

        /// <summary>
        /// Same step machine ending in R.
        /// </summary>
        bool isCheatTime()
        {
            IInputService input = InputService;

            if (input.IsKeyPressed(Keys.C) && oldTimeCheatKey == Keys.None)
                oldTimeCheatKey = Keys.C;
            else if (input.IsKeyPressed(Keys.H) && oldTimeCheatKey == Keys.C)
                oldTimeCheatKey = Keys.H;
            else if (input.IsKeyPressed(Keys.E) && oldTimeCheatKey == Keys.H)
                oldTimeCheatKey = Keys.E;
            else if (input.IsKeyPressed(Keys.A) && oldTimeCheatKey == Keys.E)
                oldTimeCheatKey = Keys.A;
            else if (input.IsKeyPressed(Keys.T) && oldTimeCheatKey == Keys.A)
                oldTimeCheatKey = Keys.T;
            else if (input.IsKeyPressed(Keys.R) && oldTimeCheatKey == Keys.T)
            {
                oldTimeCheatKey = Keys.None;
                return true;
            }
            else
                if (Keyboard.GetState().GetPressedKeys().Length > 0 && input.IsKeyDown(oldTimeCheatKey) == false)
                    oldTimeCheatKey = Keys.None;
            return false;
        }

		/// <summary>
		/// Checks run in order, and each later match overwrites newScreen. So in one frame Help
		/// beats the pause button, which beats Escape, which beats victory or defeat. It always
		/// returns true.
		/// </summary>
		public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
		{
            if (m_level != null)
            {
				// isCheatWin is called every frame so its sequence keeps advancing, but its result
				// is discarded in demo mode.
				bool victoryCheat			= isCheatWin() && !GameConfig.CurrentConfig.IsDemo();
				bool humanBaseDeadCheat		= false;
				bool enemyBaseDeadCheat		= false;

                if (GameStateService.CurrentScreen == this)
                {
					if (m_level.Victory() || victoryCheat)
                    {
                        Enabled = false;

						//Add stats --------------------------------------------------------------------------
						int levelIndex = GameConfig.CurrentConfig.CurrentLevelIndex;
						// PlayCount is counted only on victory, once per won level.
						GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].PlayCount++;

						//Improve progress percentage
						int currDifficultyLevel = GameConfig.CurrentConfig.CurrentDifficultyLevelIndex;
						int maxDifficultyLevel = GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].MaxDifficultyLevel;

						// Keeps the highest difficulty index ever won: a best of 2 and a win at 1
						// leaves 2.
						GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].MaxDifficultyLevel = Math.Max(maxDifficultyLevel, currDifficultyLevel);

						// Stars
						int lvlStars = GameConfig.CurrentConfig.CurrentLevel.GoldStars;
						// Only a strict improvement over the stored gold stars counts as new; the
						// result goes to VictoryScreen and to AddMoney.
						bool newStars = lvlStars > GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].GoldStars;
						if (newStars)
						{
							GameConfig.CurrentConfig.GameLevelsDescriptions[levelIndex].GoldStars = lvlStars;
						}

						// Any level before the last path unlocks the next one, raising
						// MaxLevelIndex and never lowering it. Example with 10 paths: index 9
						// takes the else branch, which sets MaxLevelIndex to 10 and shows
						// Congratulation.
						if (levelIndex < GameConfig.CurrentConfig.GameLevelsPaths.Count - 1)
						{
							if (levelIndex + 1 > GameConfig.CurrentConfig.MaxLevelIndex)
							{
								GameConfig.CurrentConfig.MaxLevelIndex = levelIndex + 1;
							}
							VictoryScreen victoryScreen = GameStateService.Screens["Victory"] as VictoryScreen;
							victoryScreen.NewStars = newStars;
							newScreen = victoryScreen;
						}
						else
						{
							GameConfig.CurrentConfig.MaxLevelIndex = levelIndex + 1; 
							newScreen = GameStateService.Screens["Congratulation"];
						}

						// Money is awarded and the profile saved after the next screen is chosen,
						// and the stats update follows the save.
						m_level.AddMoney(newStars);
						GameConfig.CurrentConfig.SaveProfile();
						Helpers.SteamAchievements.UpdateStats(m_level);
                    }
					else if (m_level.Defeat() || humanBaseDeadCheat)
                    {
                        Enabled = false;
                        newScreen = GameStateService.Screens["Defeat"];
                    }
					else if (enemyBaseDeadCheat)
                    {
                        Enabled = false;
                        newScreen = GameStateService.Screens["Congratulation"];
                    }
                }
            }

            // Escape and the HUD pause flag lead to Pause without the current-screen check used
            // for victory and Help.
            if (InputService.IsKeyPressed(Keys.Escape))
            {
                Enabled = false;
                newScreen = GameStateService.Screens["Pause"];
            }

            if (m_pause == true)
            {
                Enabled = false;
                newScreen = GameStateService.Screens["Pause"];
            }

            if ((InputService.IsKeyPressed(Keys.F1)) && (GameStateService.CurrentScreen == this))
            {
                Enabled = false;
                newScreen = GameStateService.Screens["Help"];
            }

            // Any transition hides the tutorial highlighter; Enter shows it again on return.
            if (newScreen != null)
                if (m_level.IsTutorialLevel)
                {
                    (m_level as TutorialLevel).TutorialHighlighterVisible = false;
                }

            return true;
		}

        /// <summary>
        /// Undoes SetupScene: disposes the level, replaces the script controller, zeroes crystals
        /// and clears m_loaded. It unhooks every callback that SetupScene and SetupToolbar add, so
        /// the next setup does not subscribe twice. GameButton.Speed goes back to 1 here, which is
        /// how the time cheat ends.
        /// </summary>
        public void Reset()
        {
            m_level.Dispose();
            m_game.ScriptController = new Gameplay.Common.Scripts.ScriptController();
            m_game.ScriptController.Initialize();
            GameConfig.CurrentConfig.Crystals = 0;
            m_loaded = false;
            m_pause = false;

            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.State = GameButtonState.Normal;
            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.CurrentTime = 0;
            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.OnClick -= OnAirstrikeClick;

            GameConfig.CurrentConfig.GameHUD.PauseButton.OnClick -= OnPauseButtonClick;
            GameConfig.CurrentConfig.GameHUD.CameraButton.OnClick -= OnCenterCameraClick;
            
            foreach (GameButton slot in GameConfig.CurrentConfig.GameToolbar.Slots)
            {
                slot.State = GameButtonState.Normal;
                slot.OnClick -= OnButtonClick;
            }
            isGodCheated = false; 

            GameButton.Speed = 1.0f;
        }

        /// <summary>
        /// Clears each slot's state and timer and subscribes the purchase handler; Reset holds the
        /// matching unsubscribe.
        /// </summary>
        void SetupToolbar()
        {
            foreach (GameButton slot in GameConfig.CurrentConfig.GameToolbar.Slots)
			{
                slot.State = GameButtonState.Normal;
                slot.CurrentTime = 0;
                slot.OnClick += OnButtonClick;
			}
        }

		/// <summary>
		/// Acts only on odd level indices above 2 (3, 5, 7 and on). Index 4 returns at the even
		/// test. On those levels it compares the third command-line argument with Hasher.Hash(),
		/// and the enemy base is made invulnerable whenever they differ.
		/// </summary>
		void DoLogic(GameLevel level)
		{
			if (GameConfig.CurrentConfig.CurrentLevelIndex <= 2)
			{
				return;
			}
			if (GameConfig.CurrentConfig.CurrentLevelIndex % 2 == 0)
			{
				return;
			}

			string oldMessage = Environment.GetCommandLineArgs()[2];
			string newMessage = Hasher.Hash();

			if (level.EnemyBase == null)
			{
				return;
			}
			level.EnemyBase.IsInvulnerable = oldMessage != newMessage;
		}

        /// <summary>
        /// Does nothing while m_loaded is set. Otherwise it builds the camera from Config width,
        /// height and field of view, hooks the HUD and toolbar callbacks, and creates the level.
        /// </summary>
        protected void SetupScene()
        {
			if(m_loaded == true)
				return;
			
			GameConfig config = GameConfig.CurrentConfig;

            m_game.ScriptController = new Gameplay.Common.Scripts.ScriptController();
            m_game.ScriptController.Initialize();

			m_camera = new ArcCamera((float)Config.Width / (float)Config.Height, Config.Fov);
            m_camera.Viewport = GraphicsDevice.Viewport;

            config.GameHUD.AirstrikeButton.OnClick += OnAirstrikeClick;
            config.GameHUD.PauseButton.OnClick += OnPauseButtonClick;
            config.GameHUD.CameraButton.OnClick += OnCenterCameraClick;
            SetupToolbar();
            config.GameToolbar.IsInGame = true;
            
			Config.DebugDraw = false;
						
			GameLevelDescription desc = config.GameLevelsDescriptions[config.CurrentLevelIndex];
			// The tutorial is used for level 0 when it has never been played, or when the last
			// level was the tutorial and the player arrives from Victory. The second test reads
			// m_previousScreen.Name only when the first fails.
			if ((config.CurrentLevelIndex == 0 && config.GameLevelsDescriptions[config.CurrentLevelIndex].PlayCount == 0) ||
                (config.CurrentLevelIndex == 0 && m_previousScreen.Name == "Victory" && m_isTutorialLevel == true))
			{
                m_isTutorialLevel = true;
				m_level = new TutorialLevel(desc, Game, m_materialManager, m_resourceManager, m_game.Manager, InputService);
			}
			else 
			{
                m_isTutorialLevel = false;
				m_level = new GameLevel(desc, Game, m_materialManager, m_resourceManager);
			}


			// Runs after the level exists and before the camera is attached, so it can change the
			// enemy base of the new level.
			DoLogic(m_level);

			m_level.Map.EditorMode = false;

            // add new camera
            m_level.Map.SceneGraph.ActiveCamera = m_camera;
            m_level.Map.SceneGraph.FillGlowBuffer = true;

            // Set before saving the profile; config.CurrentLevel is what GetTransition later reads
            // for gold stars.
            m_loaded = true;

			config.SaveProfile();

			config.CurrentLevel = m_level;
            config.GameToolbar.UpdateLayout(InputService.MouseX, InputService.MouseY);
        }

        protected override void Dispose(bool disposing)
        {		
            base.Dispose(disposing);
        }

		public override void Initialize()
		{
            base.Initialize();
			// The sprite batch is handed to the level's DrawUI every frame.
			m_spriteBatch = new SpriteBatch(Game.GraphicsDevice);
		}

        protected override void UnloadContent()
        {
            // Clearing the flag makes the next Enter rebuild the scene.
            m_loaded = false;
        }

        #region Update and Draw

        /// <summary>
        /// Zoom is rejected if it would bring R to zero or below. Example with speed 0.02: R 5 with
        /// wheel -240 gives 0.2 and is applied, while wheel -360 gives -2.2 and is dropped.
        /// </summary>
        private void UpdateCamera()
        {
			float mouseWheelDelta = InputService.MouseWheelDelta;
			if (m_camera.R + mouseWheelDelta * CameraZoomSpeed > 0)
				m_camera.R += mouseWheelDelta * CameraZoomSpeed;

            // Rotation needs the right mouse button or Q or E held; Q and E also add plus or minus
            // one degree per frame on top of mouse X motion.
            bool canRotate = InputService.IsMouseButtonDown(MouseButtons.Right) || InputService.IsKeyDown(Keys.Q) || InputService.IsKeyDown(Keys.E);

			float rot = InputService.MouseXDelta;
			rot += InputService.IsKeyDown(Keys.Q) ? 1.0f : 0.0f;
            rot -= InputService.IsKeyDown(Keys.E) ? 1.0f : 0.0f;
			if (canRotate && m_cameraSliding == false)
                m_camera.Phi += MathHelper.ToRadians(rot * CameraRotationSpeed);

			float pitch = InputService.MouseYDelta;
			// Pitch works only with left control held together with the rotation condition, and
			// never during a slide.
			if (canRotate && InputService.IsKeyDown(Keys.LeftControl) && m_cameraSliding == false)
                m_camera.Alpha += MathHelper.ToRadians(pitch * CameraRotationSpeed);

			// The view direction is flattened to the ground plane and normalised, so panning never
			// changes height. The sideways vector is that direction turned a right angle about Y.
			Vector3 lookVec = (m_camera.Lookup - m_camera.Position);
            lookVec.Y = 0;
            lookVec.Normalize();
            lookVec *= CameraMovementSpeed;

            Vector3 scrollRightVec = new Vector3(lookVec.Z, 0, -lookVec.X);
            scrollRightVec *= CameraMovementSpeed;

            // A middle-button drag moves the look-at point against the mouse motion, scaled by the
            // drag sensitivity. Keys and edge scrolling are ignored during the drag.
            if (InputService.IsMouseButtonDown(MouseButtons.Middle))
            {
                m_camera.Lookup -= (lookVec * InputService.MouseYDelta + scrollRightVec * InputService.MouseXDelta) * CameraDragSensitivity;
            }
            else
            {
                if (InputService.IsKeyDown(Keys.W))
                    m_camera.Lookup += lookVec;
                if (InputService.IsKeyDown(Keys.S))
                    m_camera.Lookup -= lookVec;
                // Edge scrolling triggers when the mouse is within CameraScrollEps pixels of the
                // left or right viewport edge.
                if (InputService.IsKeyDown(Keys.A) || InputService.MouseX < CameraScrollEps)
                    m_camera.Lookup += scrollRightVec;
                if (InputService.IsKeyDown(Keys.D) || InputService.MouseX > GraphicsDevice.Viewport.Width - CameraScrollEps)
                    m_camera.Lookup -= scrollRightVec;
                // The numeric-pad plus and minus keys raise or lower the look-at point by 0.5 per
                // frame.
                if (InputService.IsKeyDown(Keys.Add))
                    m_camera.Lookup.Y += 0.5f;
                if (InputService.IsKeyDown(Keys.Subtract))
                    m_camera.Lookup.Y -= 0.5f;
            }

        }

        #region Camera Slide Intro
        private void ResetSliding()
        {
            m_cameraSliding = false;
            m_currentSlidePos = 0.0f;
        }

        /// <summary>
        /// Blends linearly from the captured start values to the defaults. Example: speed 2 and a
        /// 0.1 s frame gives a position of 0.2, so R is 80·0.2 + oldR·0.8. The frame that passes 1
        /// applies a slight overshoot before sliding stops.
        /// </summary>
        public void UpdateSliding(float delta)
        {
            if (m_cameraSliding == false)
                return;

            m_currentSlidePos += delta * m_slideSpeed;

            m_camera.Alpha = m_defaultAlpha * m_currentSlidePos + m_oldAlpha * (1.0f - m_currentSlidePos);
            m_camera.Phi = m_defaultPhi * m_currentSlidePos + m_oldPhi * (1.0f - m_currentSlidePos);
            m_camera.R = m_defaultR * m_currentSlidePos + m_oldR * (1.0f - m_currentSlidePos);

            if (m_currentSlidePos > 1.0f)
            {
                ResetSliding();
            }
        }
        #endregion

        /// <summary>
        /// Order per frame: camera input, slide, level update with the airstrike flag, listener
        /// position, airstrike and click handling, then cheats.
        /// </summary>
        public override void Update(GameTime gameTime)
		{
            if (m_level.ShouldUpdateCamera == true)
            {
                UpdateCamera();
            }
            
            bool mouseClicked = InputService.IsMouseButtonPressed(MouseButtons.Left);

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            bool isMouseMoving = (InputService.MouseXDelta != 0 || InputService.MouseYDelta != 0);
            
            UpdateSliding(delta);

            m_level.Update(gameTime, mouseClicked, InputService.MouseX, InputService.MouseY, isMouseMoving, m_airstrikeMode);

            // Setup listener info.
			EngineHelper.Listener.Position = m_camera.Position;
            EngineHelper.Listener.Forward = Vector3.Zero;
            EngineHelper.Listener.Up = Vector3.Zero;

            // While targeting, the airstrike button is held Selected with its timer at zero on
            // every frame.
            if (m_airstrikeMode)
            {
                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.State = GameButtonState.Selected;
                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.CurrentTime = 0;
            }

            // F starts targeting only on this screen and only when the button is back in its
            // Normal state.
            if (GameStateService.CurrentScreen == this && InputService.IsKeyDown(Keys.F) && GameConfig.CurrentConfig.GameHUD.AirstrikeButton.State == GameButtonState.Normal)
            {
                OnAirstrikeClick(null, null);
            }


            // A left click spends the airstrike on the point under the mouse and leaves the button
            // Selected with its timer at zero. A right click cancels and restores Normal.
            // Otherwise the click goes to the HUD and then to entity picking.
            if (m_airstrikeMode && mouseClicked)
            {
                m_level.DoAirstrike(InputService.MouseX, InputService.MouseY);
                m_airstrikeMode = false;

                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.State = GameButtonState.Selected;
                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.CurrentTime = 0;
            }
            else if (m_airstrikeMode && InputService.IsMouseButtonPressed(MouseButtons.Right))
            {
                m_airstrikeMode = false;
                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.State = GameButtonState.Normal;
            }
            else if (mouseClicked == true)
            {
                GameConfig.CurrentConfig.GameHUD.ProcessClick(InputService.MouseX, InputService.MouseY);

                EntityNode selectedNode = m_level.Map.SceneGraph.SelectNodeFast(InputService.MouseX, InputService.MouseY, "EntityNode") as EntityNode; 
                if (selectedNode != null)
                {
                    // Picking marks the entity through its state-machine variable rather than
                    // through a field on the node.
                    selectedNode.FSM.Variables["Common.Selected"] = true;
                }
            }

            // Adds 1000 crystals per completed sequence, outside demo mode.
            if (isCheatEnergy() && !GameConfig.CurrentConfig.IsDemo())
				GameConfig.CurrentConfig.Crystals += 1000;

			if (isCheatGod() || (isGodCheated && !GameConfig.CurrentConfig.IsDemo()))
			{
                isGodCheated = true;
				// Covers the human base and every human spawned so far.
				m_level.HumanBase.IsInvulnerable = true; 
				foreach (EntityNode humanNode in m_level.SpawnedHumans)
                {
					humanNode.IsInvulnerable = true; 
                }
			}

			if (isCheatTime())
            {
                if (!GameConfig.CurrentConfig.IsDemo())
                {
            	    // GameButton.Speed is static and shared by all buttons; it stays at 5 until
            	    // Reset.
            	    GameButton.Speed = 5.0f;
                }
            }

            base.Update(gameTime);
		}

        public override void Draw(GameTime gameTime)
		{
            if (m_level.Map != null)
            {
                // The scene graph fills its glow buffer only when the glow pass will use it.
                m_level.Map.SceneGraph.FillGlowBuffer = m_glowEffect.Visible;

                // The post effects draw the scene into their own targets, bloom's outermost.
                if (m_bloomEffect.Visible) m_bloomEffect.BeginDraw();
                if (m_glowEffect.Visible) m_glowEffect.BeginDraw();
                // The level and the airstrike crosshair are drawn while the post effects are
                // capturing, so both pass through glow and bloom.
                m_level.Draw();

                // draw air strike point.
                if (m_airstrikeMode == true)
                {
                    Vector3 airstrikePoint = m_level.Map.SceneGraph.GetSelectionPoint(InputService.MouseX, InputService.MouseY, 2.0f);
                    QuadRender.Draw(airstrikePoint, 5.0f, GameConfig.CurrentConfig.GUIPrefabs.CrosshairTexture, m_camera);
                }

                if (m_glowEffect.Visible == true)
                {
                    // The glow pass reads the buffer the scene graph filled during m_level.Draw,
                    // so it must follow that call.
                    m_glowEffect.GlowTexture = m_level.Map.SceneGraph.GlowBuffer;
                    m_glowEffect.Draw(gameTime);
                }

                if (m_bloomEffect.Visible == true)
                {
                    m_bloomEffect.Draw(gameTime);
                }

                // draw physics objects in scene
                PhysicsRender.Draw(m_camera);

                // scene stats and GUI
                m_level.DrawUI(m_spriteBatch);
            }

        	// Physics shapes and UI are drawn after the post effects, so bloom and glow do not
        	// touch them.
        	base.Draw(gameTime);
		}

        #endregion
	}
}

/*
 * Runs a scripted tutorial level as a fixed sequence of ten tasks, each given begin, done-check
 * and end callbacks plus a text ID and handed to a TutorialManager. Each frame Update asks the
 * current task whether it is done. If so, it runs that task's end callback, which may store a
 * transition condition in tutorialManagerNextTaskCallback, and passes that condition to NextTask.
 * Tasks share one countdown, m_timer, and a set of flags fed by input and HUD click handlers. They
 * hide, show and highlight toolbar slots, HUD buttons and icons, and pause the level for some
 * steps.
 */
namespace MonsterShooter.Gameplay.Common
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Oops.Xna.Framework.Input;
    using MonsterShooter.Gameplay.Common.GUI;
    using MonsterShooter.Gameplay.Common.Tutorial;
    using MonsterShooter.Gameplay.Tutorial;
    using System;
    using TomShane.Neoforce.Controls;
    using EngineCore.Rendering.Materials;
    using EngineCore.Scene.Nodes;

    /// <summary>
    /// Training
    /// </summary>
    public class TutorialLevel : GameLevel
    {
        private TutorialManager m_tutorialManager;
        private Microsoft.Xna.Framework.Game m_game;
        private IInputService InputService;
        private CameraSlidingHelper m_cameraSlidingHelper;

        /// <summary>
        /// Set by a task's end callback and consumed once by Update, which hands it to NextTask and
        /// then clears it; it stays null when the ending task sets none.
        /// </summary>
        private ShouldNextTask tutorialManagerNextTaskCallback;

        /// <summary>
        /// Forwards to the tutorial manager's Visible flag, so it shows or hides its visuals.
        /// </summary>
        public bool TutorialHighlighterVisible
        {
            get
            {
                return m_tutorialManager.Visible;
            }
            set
            {
                m_tutorialManager.Visible = value;
            }
        }

        /// <summary>
        /// Shared countdown in seconds, decreased by Update while positive; tasks set it to enforce
        /// minimum waits, and the first wheel turn or right press (flags cleared again in
        /// Task2Begin) resets it to 5.
        /// </summary>
        private float m_timer = 5;
        private bool m_wasClickOnTutorialInfo = false;

        /// <summary>
        /// Width in pixels of the right-edge band that counts as scrolling right: with an 800-pixel
        /// viewport, mouseX above 790.
        /// </summary>
        private float m_cameraScrollEps = 10;
        private bool m_isRightScroll = false;

        private bool m_rotate;
        private bool m_zoom;

        private bool m_cameraButtonClicked = false;

        /// <summary>
        /// Set when slot 0 is first seen not charging during Task4; never cleared afterwards.
        /// </summary>
        private bool m_engineerRecharged = false;

        private bool m_wasGrenadeClick = false;

        private bool m_wasAirStrikeButtonClick = false;
        private bool m_wasAirStrikeFire = false;

        public TutorialLevel(GameLevelDescription description, 
            Microsoft.Xna.Framework.Game game, 
            MaterialManager materialManager, 
            EngineCore.Common.Resources.ResourceManager resourceManager,
            TomShane.Neoforce.Controls.Manager manager,
            IInputService inputService)
            : base(description, game, materialManager, resourceManager)
        {
            m_game = game;
            InputService = inputService;

            IsTutorialLevel = true;

            m_tutorialManager = new TutorialManager(manager, game);
            // Task text sits 10 pixels above the toolbar's tallest extent, e.g. 720 - 100 - 10 =
            // 610 for a 720-pixel screen and a 100-pixel toolbar.
            m_tutorialManager.TaskDescriptionBottom = manager.ScreenHeight - GameConfig.CurrentConfig.GUIPrefabs.GameToolbarSettings.HeightMax - 10;

       

            // Task order follows the Add calls: 1, 15, 2, 25, 3, 4, 5, 6, 7, 8; the numbers in the
            // names are not indices, so CurrentTaskIndex 0 is Task1.
            TutorialTask t1 = new TutorialTask();
            t1.OnTaskBegin = Task1Begin;
            t1.IsTaskDone = IsTask1Done;
            t1.OnTaskEnd = Task1End;
            t1.DescriptionID = "ID_Task1Description";
            m_tutorialManager.Tasks.Add(t1);

            TutorialTask t15 = new TutorialTask();
            t15.OnTaskBegin = Task15Begin;
            t15.IsTaskDone = IsTask15Done;
            t15.OnTaskEnd = Task15End;
            t15.DescriptionID = "ID_Task15Description";
            m_tutorialManager.Tasks.Add(t15);

            TutorialTask t2 = new TutorialTask();
            t2.OnTaskBegin = Task2Begin;
            t2.IsTaskDone = IsTask2Done;
            t2.OnTaskEnd = Task2End;
            t2.DescriptionID = "ID_Task2Description";
            m_tutorialManager.Tasks.Add(t2);

            TutorialTask t25 = new TutorialTask();
            t25.OnTaskBegin = Task25Begin;
            t25.IsTaskDone = IsTask25Done;
            t25.OnTaskEnd = Task25End;
            t25.DescriptionID = "ID_Task25Description";
            m_tutorialManager.Tasks.Add(t25);

            TutorialTask t3 = new TutorialTask();
            t3.OnTaskBegin = Task3Begin;
            t3.IsTaskDone = IsTask3Done;
            t3.OnTaskEnd = Task3End;
            t3.DescriptionID = "ID_Task3Description";
            m_tutorialManager.Tasks.Add(t3);

            TutorialTask t4 = new TutorialTask();
            t4.OnTaskBegin = Task4Begin;
            t4.IsTaskDone = IsTask4Done;
            t4.OnTaskEnd = Task4End;
            t4.DescriptionID = "ID_Task4Description";
            m_tutorialManager.Tasks.Add(t4);

            TutorialTask t5 = new TutorialTask();
            t5.OnTaskBegin = Task5Begin;
            t5.IsTaskDone = IsTask5Done;
            t5.OnTaskEnd = Task5End;
            t5.DescriptionID = "ID_Task5Description";
            m_tutorialManager.Tasks.Add(t5);

            TutorialTask t6 = new TutorialTask();
            t6.OnTaskBegin = Task6Begin;
            t6.IsTaskDone = IsTask6Done;
            t6.OnTaskEnd = Task6End;
            t6.DescriptionID = "ID_Task6Description";
            m_tutorialManager.Tasks.Add(t6);

            TutorialTask t7 = new TutorialTask();
            t7.OnTaskBegin = Task7Begin;
            t7.IsTaskDone = IsTask7Done;
            t7.OnTaskEnd = Task7End;
            t7.DescriptionID = "ID_Task7Description";
            m_tutorialManager.Tasks.Add(t7);

            TutorialTask t8 = new TutorialTask();
            t8.OnTaskBegin = Task8Begin;
            t8.IsTaskDone = IsTask8Done;
            t8.OnTaskEnd = Task8End;
            t8.DescriptionID = "ID_Task8Description";
            m_tutorialManager.Tasks.Add(t8);

            m_tutorialManager.CurrentTaskIndex = 0;
            m_tutorialManager.Visible = true;
        }

        public void EmptyFunc()
        {

        }

        public void Task1Begin()
        {

            // The tutorial starts with both toolbar slots and the airstrike button hidden, the
            // level timer off and no monster spawning; later tasks bring each of these back.
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;
            gameToolbar.GetSlot(0).Visible = false;
            gameToolbar.GetSlot(1).Visible = false;

            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.Visible = false;

            m_timerEnabled = false;
            needSpawnMonsters = false;

            m_isRightScroll = false;

            int width, height;
            Viewport viewport = m_game.GraphicsDevice.Viewport;
            width = viewport.Width;
            height = m_game.GraphicsDevice.Viewport.Height;

            // A two-pixel strip straddling the right screen edge; LeftRight places the arrow 150
            // pixels to its left.
            m_tutorialManager.Highlight(new Rectangle(width - 1, 0, 2, height), TutorialHighlighterDirection.LeftRight);
        }

        public bool IsTask1Done()
        {
            // Done only when the enemy base's bounding box lies wholly in the view frustum and the
            // mouse has reached the right-edge band since Task1Begin.
            bool inCamera = Map.SceneGraph.ActiveCamera.GetFrustum().Contains(EnemyBase.AABB) == ContainmentType.Contains;
            return inCamera && m_isRightScroll;
        }

        public void Task1End()
        {
            m_tutorialManager.ResetHighLights();
        }

        // Mouse
        public void Task15Begin()
        {
            m_timer = 1;
            m_wasClickOnTutorialInfo = false;

            m_tutorialManager.clickLabel.Visible = true;
            
            // Subscribed here and removed only in Task8End, so clicks on the tutorial image also
            // feed Task2 and Task8.
            m_tutorialManager.image.Click += image_Click;
        }

        private void image_Click(object sender, TomShane.Neoforce.Controls.EventArgs e)
        {
            m_wasClickOnTutorialInfo = true;
        }

        public bool IsTask15Done()
        {
            // The task ends at the first frame where a second has passed and the image has been
            // clicked since Task15Begin, in either order.
            return m_timer <= 0 && m_wasClickOnTutorialInfo;   
        }

        public void Task15End()
        { 
            m_tutorialManager.clickLabel.Visible = false;
        }


        public void Task2Begin()
        {
            // Clearing these lets the next wheel turn and the next right press each restart
            // m_timer at 5 once, which holds IsTask2Done back for 5 seconds after that action.
            m_zoom = false;
            m_rotate = false;

            m_timer = 1;
            m_wasClickOnTutorialInfo = false;

            m_tutorialManager.clickLabel.Visible = true;
        }

        public bool IsTask2Done()
        {
            return m_timer <= 0 && m_wasClickOnTutorialInfo;
        }

        public void Task2End()
        {
            m_tutorialManager.clickLabel.Visible = false;

            m_timer = 1;

            // Stored for Update to hand to NextTask; it turns true once the one-second timer set
            // above runs out.
            tutorialManagerNextTaskCallback = From2ToNext;
        }

        private bool From2ToNext()
        {
            return m_timer <= 0;
        }

        // Show camera button
        public void Task25Begin()
        {
            m_tutorialManager.Highlight(
                GameConfig.CurrentConfig.GameHUD.CameraButton.Rectangle, 
                TutorialHighlighterDirection.DownUp);

            GameConfig.CurrentConfig.GameHUD.CameraButton.OnClick += CameraButton_OnClick;

            m_cameraButtonClicked = false;
        }

        void CameraButton_OnClick()
        {
            m_cameraButtonClicked = true;
        }

        public bool IsTask25Done()
        {
            return m_cameraButtonClicked;
        }

        public void Task25End()
        {
            GameConfig.CurrentConfig.GameHUD.CameraButton.OnClick -= CameraButton_OnClick;
            m_tutorialManager.ResetHighLights();

            // Same one-second wait after the camera button click as after Task2.
            m_timer = 1f;
            tutorialManagerNextTaskCallback = From25ToNext;
        }

        private bool From25ToNext()
        {
            return m_timer <= 0;
        }

        // Engineer
        public void Task3Begin()
        {
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = true;

            m_tutorialManager.Highlight(gameToolbar.GetSlot(0).Rectangle, TutorialHighlighterDirection.LeftRight);

            // Created here, so Update drives the camera helper only from this task on; it needs
            // the active camera to be an ArcCamera.
            m_cameraSlidingHelper = new CameraSlidingHelper(Map.SceneGraph.ActiveCamera);
        }

        public bool IsTask3Done()
        {
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            // Charging on slot 0 ends the task; the camera then slides to the player base over 2
            // seconds, matching the timer Task3End sets.
            if (gameToolbar.GetSlot(0).State == GameButtonState.Charging)
            {
                m_tutorialManager.ResetHighLights();

                m_cameraSlidingHelper.SlideToNode(m_playerBase, 2);

                return true;
            }

            return false;
        }

        public void Task3End()
        {
            // Sliding camera to first tower
            m_timer = 2;
            tutorialManagerNextTaskCallback = FromTask3ToTask4;
        }

        public bool FromTask3ToTask4()
        {
            // if time is ended
            return m_timer <= 0;
        }

        public void Task4Begin() { }
        public bool IsTask4Done()
        {
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            // Slot 0 must leave Charging and then return to it: the first non-charging frame
            // re-highlights the slot once and sets m_engineerRecharged, and only a later Charging
            // frame completes the task.
            if (gameToolbar.GetSlot(0).State == GameButtonState.Charging)
            {
                if (m_engineerRecharged)
                {
                    m_tutorialManager.ResetHighLights();
                    return true;
                }
            }
            else
            {
                if (!m_engineerRecharged)
                {
                    m_tutorialManager.Highlight(gameToolbar.GetSlot(0).Rectangle, TutorialHighlighterDirection.LeftRight);
                    m_engineerRecharged = true;
                }
            }

            
            return false;
        }
        public void Task4End()
        {
            tutorialManagerNextTaskCallback = FromTask4ToTask5;
            m_timer = 1;
        }
        public bool FromTask4ToTask5()
        {
            if (m_timer > 0)
            {
                return false;
            }

            return true;
        }

        // Rifleman
        public void Task5Begin()
        {
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            // Swaps visibility so slot 1 is the only toolbar slot shown while it is highlighted.
            gameToolbar.GetSlot(0).Visible = false;
            gameToolbar.GetSlot(1).Visible = true;

            m_tutorialManager.Highlight(gameToolbar.GetSlot(1).Rectangle, TutorialHighlighterDirection.RightLeft);
        }
        public bool IsTask5Done() {
            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;
            if (gameToolbar.GetSlot(1).State == GameButtonState.Charging)
            {
                m_tutorialManager.ResetHighLights();
                return true;
            }
            return false;
        }
        public void Task5End()
        {
            // Show enemies

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = true;
            // Monster spawning, off since Task1Begin, resumes here.
            needSpawnMonsters = true;

            tutorialManagerNextTaskCallback = FromTask5ToTask6;
        }
        public bool FromTask5ToTask6()
        {
            // Runs on every check while waiting, snapping the camera to the third entry of
            // m_spawnedHumans, which must exist by then; the check passes once the first icon is
            // no longer Charging.
            m_cameraSlidingHelper.GoToNode(m_spawnedHumans[2]);

            if (m_icons[0].State == GameButtonState.Charging)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        // Grenades
        public void Task6Begin()
        {
            // Pause stays on until Task6End; the grenade click handler only sets a flag and
            // returns true.
            m_pause = true;

            m_tutorialManager.Highlight(m_icons[0].Rectangle, TutorialHighlighterDirection.UpDown);
            m_icons[0].OnClick += GrenadeIcon_OnClick;

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = false;
            gameToolbar.GetSlot(1).Visible = false;
        }

        bool GrenadeIcon_OnClick(GameButton button, string id)
        {
            m_wasGrenadeClick = true;
            return true;
        }

        public bool IsTask6Done()
        {
            return m_wasGrenadeClick;
        }

        public void Task6End()
        {
            m_pause = false;

            m_icons[0].OnClick -= GrenadeIcon_OnClick;

            m_tutorialManager.ResetHighLights();

            tutorialManagerNextTaskCallback = FromTask6ToTask7;

            // FromTask6ToTask7 turns true after these five seconds.
            m_timer = 5;

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = true;
            gameToolbar.GetSlot(1).Visible = true;
        }

        public bool FromTask6ToTask7()
        {
            if (m_timer > 0)
            {
                return false;
            }

            return true;
        }

        // AirStrike button
        public void Task7Begin()
        {
            // The airstrike button, hidden since Task1Begin, becomes visible here and stays so.
            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.Visible = true;

            m_pause = true;

            m_tutorialManager.Highlight(
                GameConfig.CurrentConfig.GameHUD.AirstrikeButton.Rectangle,
                TutorialHighlighterDirection.DownUp);

            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.OnClick += AirstrikeButton_OnClick;

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = false;
            gameToolbar.GetSlot(1).Visible = false;
        }

        bool AirstrikeButton_OnClick(GameButton button, string id)
        {
            m_wasAirStrikeButtonClick = true;
            return true;
        }

        public bool IsTask7Done()
        {
            // The button click lifts the pause and restores the toolbar, repeated on each frame
            // after it; the task itself ends only when Update sees a left press while in airstrike
            // mode.
            if (m_wasAirStrikeButtonClick)
            {
                m_pause = false;
                m_tutorialManager.ResetHighLights();

                GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

                gameToolbar.GetSlot(0).Visible = true;
                gameToolbar.GetSlot(1).Visible = true;
            }

            return m_wasAirStrikeFire;
        }

        public void Task7End()
        { 
            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.OnClick -= AirstrikeButton_OnClick;

            tutorialManagerNextTaskCallback = FromTask7ToNextTask;
            // FromTask7ToNextTask turns true once these two seconds have passed.
            m_timer = 2;
        }

        public bool FromTask7ToNextTask()
        {
            return m_timer <= 0;
        }

        // Health bars
        public void Task8Begin()
        {
            m_pause = true;

            m_tutorialManager.Highlight(
                GameConfig.CurrentConfig.GameHUD.EnemyHealthBarRect,
                TutorialHighlighterDirection.DownUp);

            m_timer = 1; // hack

            // Same click-plus-one-second rule as Task15 and Task2, using the image handler still
            // subscribed from Task15Begin.
            m_wasClickOnTutorialInfo = false;

            m_tutorialManager.clickLabel.Visible = true;

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = false;
            gameToolbar.GetSlot(1).Visible = false;
        }
        public bool IsTask8Done()
        {
            return m_timer <= 0 && m_wasClickOnTutorialInfo;
        }
        public void Task8End()
        {
            m_tutorialManager.clickLabel.Visible = false;
            // Last task, so the image click handler added in Task15Begin is removed here, and the
            // level timer switched off in Task1Begin is turned back on.
            m_tutorialManager.image.Click -= image_Click;

            m_tutorialManager.ResetHighLights();

            m_pause = false;

            GameToolbar gameToolbar = GameConfig.CurrentConfig.GameToolbar;

            gameToolbar.GetSlot(0).Visible = true;
            gameToolbar.GetSlot(1).Visible = true;

            m_timerEnabled = true;
        }


        public override void Update(Microsoft.Xna.Framework.GameTime gameTime, bool leftButtonPressed, int mouseX, int mouseY, bool needGUIUpdate, bool airStrikeMode)
        {
            // OnTaskEnd runs before NextTask because the end callbacks are where the transition
            // condition is stored; clearing it afterwards keeps one task's condition from reaching
            // the next.
            if (m_tutorialManager.CurrentTask != null && m_tutorialManager.CurrentTask.IsTaskDone())
            {
                m_tutorialManager.CurrentTask.OnTaskEnd.Invoke();
                m_tutorialManager.NextTask(tutorialManagerNextTaskCallback);
                tutorialManagerNextTaskCallback = null;
            }

            // Latches true; only Task1Begin clears it.
            if (mouseX > m_game.GraphicsDevice.Viewport.Width - m_cameraScrollEps)
            {
                m_isRightScroll = true;
            }

            // Counts down by elapsed seconds and may go slightly negative; the checks use <= 0.
            if (m_timer > 0)
            {
                m_timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            int wheelDelta = InputService.MouseWheelDelta;
            // Only the first wheel turn and the first right press after Task2Begin restart the
            // timer, because m_zoom and m_rotate then stay true.
            if (wheelDelta != 0 && !m_zoom)
            {
                m_timer = 5;
                m_zoom = true;
            }

            if (InputService.IsMouseButtonDown(MouseButtons.Right))
            {
                if (!m_rotate)
                {
                    m_timer = 5;
                    m_rotate = true;
                }
            }

            // A left press in airstrike mode marks the airstrike as fired, which Task7 waits for.
            if (airStrikeMode)
            {
                if (leftButtonPressed)
                {
                    m_wasAirStrikeFire = true;
                }
            }

            m_tutorialManager.Update(gameTime);

            if (m_cameraSlidingHelper != null)
            {
                m_cameraSlidingHelper.Update(gameTime);
            }

            // The base level update runs last, after tutorial state and the camera slide have been
            // applied for this frame.
            base.Update(gameTime, leftButtonPressed, mouseX, mouseY, needGUIUpdate, airStrikeMode);
        }

        public override void Dispose()
        {
            m_tutorialManager.Dispose();
            // A task left unfinished may still hold these HUD handlers.
            GameConfig.CurrentConfig.GameHUD.CameraButton.OnClick -= CameraButton_OnClick;
            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.OnClick -= AirstrikeButton_OnClick;
            GameConfig.CurrentConfig.GameToolbar.GetSlot(0).Visible = true;
            GameConfig.CurrentConfig.GameToolbar.GetSlot(1).Visible = true;

            GameConfig.CurrentConfig.GameHUD.AirstrikeButton.Visible = true;
            base.Dispose();
        }
    }
}

/*
 * Runs a two-step tutorial on the unit selection screen for profiles whose tutorial is not
 * finished. Enter builds a TutorialManager with two tasks. Each task is a begin delegate, a
 * done-check delegate and an end delegate. GetTransition polls the current task every frame, runs
 * its end step once it reports done, advances the manager and then hands over to the base screen.
 * Task one hides the navigation buttons and waits for the rifle unit button to be clicked; task
 * two shows and highlights the shop button, whose overridden click handler restores what was
 * hidden and switches to the shop state. Click handlers and done-checks share state through two
 * boolean flags.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using TomShane.Neoforce.Controls;
using EventArgs = TomShane.Neoforce.Controls.EventArgs;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Tutorial;
using Microsoft.Xna.Framework.Input;
using EngineCore.Common.Localization;
using TomShane.Neoforce.Controls;
using Microsoft.Xna;
using Oops.Xna.Framework.GameState;
using EngineCore.Common.Resources;
namespace MonsterShooter.Screens.Tutorial
{
    class ChooseUnitsTutorialScreen : ChooseUnitsScreen
    {
        SpriteBatch m_spriteBatch = null;
        TutorialManager m_tutorialManager = null;
        ShouldNextTask tutorialManagerNextTaskCallback = null;

        /// <summary>
        /// Set by click handlers and read by IsTask1Done and IsTask2Done; the end steps clear them
        /// so an old click cannot count again.
        /// </summary>
        bool m_isRifleClicked = false;
        bool m_isShopClicked = false;

        public ChooseUnitsTutorialScreen(MonsterShooterGame game, ResourceManager resourceManager, string title)
            : base(game, resourceManager, title)
        {
            m_spriteBatch = new SpriteBatch(game.GraphicsDevice);
            // Keeps the screen window at the back of the control order, beneath later controls
            // such as the tutorial overlay.
            window.StayOnBack = true;
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            // The base screen is entered first. A return from the shop tutorial screen then exits
            // early, so the manager and tasks built on the earlier visit are kept and not rebuilt.
            base.Enter(gameTime, ref previousScreen);

            //If return back
            if (previousScreen.Name == "ShopTutorial")
                return;

            //Create tutorial tasks
            if (GameConfig.CurrentConfig.CurrentProfile.IsTutorialFinished == false)
            {
                // Only an unfinished profile gets a manager; the else branch returns without
                // building tasks, and GetTransition and Dispose both handle a null manager.
                m_tutorialManager = new TutorialManager(this.manager, Game);
                // The task description's bottom edge sits 10 pixels above the bottom of the
                // window.
                m_tutorialManager.TaskDescriptionBottom = window.Top + window.Height - 10;
            }
            else
                return;

            //Task 1 - > Man with a Rifle
            {
                TutorialTask task = new TutorialTask();

                task.OnTaskBegin = Task1Begin;
                task.IsTaskDone = IsTask1Done;
                task.OnTaskEnd = Task1End;
                task.DescriptionID = "ID_ChooseUnitsTask1Description";

                m_tutorialManager.Tasks.Add(task);
            }

            //Task 2 - > Click Shop button
            {
                TutorialTask task = new TutorialTask();

                task.OnTaskBegin = Task2Begin;
                task.IsTaskDone = IsTask2Done;
                task.OnTaskEnd = Task2End;
                task.DescriptionID = "ID_ChooseUnitsTask2Description";

                m_tutorialManager.Tasks.Add(task);
            }

            // Starts at the first task, the rifle click, and shows the tutorial overlay.
            m_tutorialManager.CurrentTaskIndex = 0;
            m_tutorialManager.Visible = true;
        }

        #region Task #1
        public void Task1Begin()
        {
            // Task 1 hides the back, shop and start buttons and blocks keyboard input, leaving the
            // highlighted rifle unit as the way forward; Task1End and shopButtonClick bring these
            // back.
            backButton.Visible = false;
            shopButton.Visible = false;
            startButton.Visible = false;
            m_keyboardInputEnabled = false;

            GameConfig gameconfig = GameConfig.CurrentConfig;
            GameToolbar toolbar = gameconfig.GameToolbar;

            // The toolbar is rebuilt to a fixed two-unit loadout, engineer then flamethrower
            // marine; Reset and RefreshButtons then bring the toolbar and unit buttons in line
            // with it.
            toolbar.Slots.Clear();

            toolbar.AddSlot(gameconfig.GetUnitInfoByEntitySettingsID("ID_Engineer"), false);
            toolbar.AddSlot(gameconfig.GetUnitInfoByEntitySettingsID("ID_FlamethrowerMarine"), true);

            toolbar.Reset();
            this.RefreshButtons();

            // Finds the unit button whose Tag is the rifle marine's UnitInfo; the rifle unit must
            // be among unitItems, or rifleButton is null and the next line throws.
            Button rifleButton = unitItems.Find(x =>
            {
                return x.Tag == GameConfig.CurrentConfig.GetUnitInfoByEntitySettingsID("ID_RifleMarine");
            });

            rifleButton.Click += rifleButton_Click;

            // First throws if the button has no child named "Background Image"; the highlight uses
            // that image's absolute rectangle with the arrow direction Left.
            ImageBox image = rifleButton.Controls.First(x => x.Name == "Background Image") as ImageBox;

            m_tutorialManager.Highlight(image.AbsoluteRect, TutorialHighlighterDirection.Left);
        }

        void rifleButton_Click(object sender, EventArgs e)
        {
            m_isRifleClicked = true;
        }

        public bool IsTask1Done()
        {
            return m_isRifleClicked;
        }

        public void Task1End()
        {
            // Looks the rifle button up again the same way so the handler added in Task1Begin can
            // be removed; otherwise later clicks would keep setting m_isRifleClicked.
            Button rifleButton = unitItems.Find(x =>
            {
                return x.Tag == GameConfig.CurrentConfig.GetUnitInfoByEntitySettingsID("ID_RifleMarine");
            });

            rifleButton.Click -= rifleButton_Click;
            m_tutorialManager.ResetHighLights();

            // Reveals the shop button hidden in Task1Begin, since task 2 asks for a click on it.
            shopButton.Visible = true;
            
            m_isRifleClicked = false;
        }
        #endregion

        #region Task #2
        public void Task2Begin()
        {
            // Clears any earlier shop click so only a click made during task 2 completes it.
            m_isShopClicked = false;

            // The highlight rectangle is built from the button's Left, Top, Width and Height, not
            // from an absolute rectangle as in task 1.
            m_tutorialManager.Highlight(new Rectangle(shopButton.Left, shopButton.Top, shopButton.Width, shopButton.Height),TutorialHighlighterDirection.Left);
        }

        /// <summary>
        /// Replaces the base shop click. It records the click for IsTask2Done and restores the
        /// buttons and keyboard input that Task1Begin disabled. It then picks the ShopTutorial or
        /// the Shop state depending on whether the profile's tutorial is finished.
        /// </summary>
        protected override void shopButtonClick(object sender, EventArgs e)
        {
            m_isShopClicked = true;

            startButton.Visible = true;
            backButton.Visible = true;
            m_keyboardInputEnabled = true;

            if (GameConfig.CurrentConfig.CurrentProfile.IsTutorialFinished == false)
                state = ChooseUnitsScreen.ChooseUnitsMenuState.ShopTutorial;
            else
                state = ChooseUnitsScreen.ChooseUnitsMenuState.Shop;

            // Hides the toolbar and this screen's controls while the shop is shown.
            GameConfig.CurrentConfig.GameToolbar.Visible = false;
            HideAllControls();
        }

        public bool IsTask2Done()
        {
            return m_isShopClicked;
        }

        public void Task2End()
        {
            m_tutorialManager.ResetHighLights();
            m_isShopClicked = false;
        }
        #endregion

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (m_tutorialManager != null)
            {
                // The finished task's end step removes its highlights and handlers before NextTask
                // moves on.
                if (m_tutorialManager.CurrentTask != null && m_tutorialManager.CurrentTask.IsTaskDone())
                {
                    m_tutorialManager.CurrentTask.OnTaskEnd();
                    m_tutorialManager.NextTask(tutorialManagerNextTaskCallback);
                    tutorialManagerNextTaskCallback = null;
                }

                // Update runs every frame the manager exists, whether or not a task just finished.
                m_tutorialManager.Update(gameTime);
            }

            return base.GetTransition(gameTime, ref newScreen);
        }

        protected override void Dispose(bool disposing)
        {
            // Each resource is disposed once and then nulled, so a repeated Dispose call skips it.
            if (m_tutorialManager != null)
            {
                m_tutorialManager.Dispose();
                m_tutorialManager = null;
            }

            if (m_spriteBatch != null)
            {
                m_spriteBatch.Dispose();
                m_spriteBatch = null;
            }

            base.Dispose(disposing);
        }
    }
}

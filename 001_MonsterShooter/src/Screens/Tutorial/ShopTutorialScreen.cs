/*
 * Runs the shop part of the tutorial for profiles whose tutorial is not finished, and marks the
 * tutorial finished when it ends. Enter builds a TutorialManager with two tasks. GetTransition
 * polls the current task each frame, ends it when done, advances the manager, counts a timer down
 * and then defers to the base shop screen. Task one locks the shop items and back navigation until
 * the skills tab is opened, and highlights that tab's header on its first poll. Task two waits
 * until at least one second has passed and the tutorial image has been clicked, then restores
 * items and back navigation.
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
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Tutorial;
using Microsoft.Xna.Framework.Input;
using EngineCore.Common.Localization;
using System.Reflection;
using EngineCore.Common.Resources;
using Oops.Xna.Framework.GameState;
namespace MonsterShooter.Screens.Tutorial
{
    class ShopTutorialScreen : ShopScreen
    {
        SpriteBatch m_spriteBatch = null;
        TutorialManager m_tutorialManager = null;
        ShouldNextTask tutorialManagerNextTaskCallback = null;

        float m_timer = 0.0f;

        bool m_isSkillsClicked = false;
        bool m_isTask1Highlighted = false;
        bool m_wasTutorialInfoClick = false;

        public ShopTutorialScreen(MonsterShooterGame game, ResourceManager resourceManager, string title)
            : base(game, resourceManager, title)
        {
            m_spriteBatch = new SpriteBatch(game.GraphicsDevice);
            // Keeps the tab control at the back of the control order, beneath the tutorial
            // overlay.
            tabs.StayOnBack = true;
        }

        public override void Enter(GameTime gameTime, ref GameScreen previousScreen)
        {
            base.Enter(gameTime, ref previousScreen);

            //Create tutorial tasks
            if (GameConfig.CurrentConfig.CurrentProfile.IsTutorialFinished == false)
            {
                m_tutorialManager = new TutorialManager(this.manager, Game);                
                // The task description's bottom edge sits 10 pixels above the bottom of the tab
                // control.
                m_tutorialManager.TaskDescriptionBottom = tabs.Top + tabs.Height - 10;
            }
            else
                return;

            #region Task #1

            // Task 1 - > Tap skill header
            {
                TutorialTask task = new TutorialTask();

                task.OnTaskBegin = Task1Begin;
                task.IsTaskDone = IsTask1Done;
                task.OnTaskEnd = Task1End;
                task.DescriptionID = "ID_ShopTask1Description";

                m_tutorialManager.Tasks.Add(task);
            }
            #endregion

            #region Task #2

            //Task 2 - > Tap weapon item
            {
                TutorialTask task = new TutorialTask();

                task.OnTaskBegin = Task2Begin;
                task.IsTaskDone = IsTask2Done;
                task.OnTaskEnd = Task2End;
                task.DescriptionID = "ID_ShopTask2Description";

                m_tutorialManager.Tasks.Add(task);
            }

            #endregion

            m_tutorialManager.CurrentTaskIndex = 0;
            m_tutorialManager.Visible = true;


            // Selects the first tab once the task list is ready; this is only reached when the
            // tutorial is unfinished.
            tabs.SelectedIndex = 0;
        }

        #region Task #1
        public void Task1Begin()
        {
            // The back button and Escape stay disabled from here until Task2End, so the shop
            // cannot be left during the tutorial.
            backButton.Visible = false;
            m_shouldBackWithEscape = false;

            m_isSkillsClicked = false;

            // Passive shop items ignore input while the skills tab is awaited; Task1End makes them
            // active again.
            foreach (var shopItem in shopItems)
                shopItem.Passive = true;
        }

        public override void tabs_PageChanged(object sender, EventArgs e)
        {
            // Records a switch to the skills tab before the base handler runs; selecting any other
            // tab leaves the flag as it is.
            if (tabs.SelectedIndex == (int)ShopTabs.Skills)
                m_isSkillsClicked = true;

            base.tabs_PageChanged(sender, e);
        }
        
        public bool IsTask1Done()
        {
            // The highlight is placed on the first poll of this check and only once per screen
            // instance, because nothing clears this flag.
            if (m_isTask1Highlighted == false)
            {
                m_isTask1Highlighted = true;

                //Awful thing
                Type type = tabs.TabPages[(int)ShopTabs.Skills].GetType();
                // Reads the tab page's non-public headerRect field by reflection; if no such field
                // exists GetField gives null and the next line throws.
                FieldInfo info = type.GetField("headerRect", BindingFlags.NonPublic | BindingFlags.Instance);

                Rectangle rect = (Rectangle)info.GetValue(tabs.TabPages[(int)ShopTabs.Skills]); //rect.X and rect.Y are wrong
                // Shifts the header rectangle by the tab control's position: a header at (120, 0)
                // in tabs placed at (40, 60) is highlighted at (160, 60).
                rect.X = rect.X + tabs.Left;
                rect.Y = rect.Y + tabs.Top;

                m_tutorialManager.Highlight(rect,TutorialHighlighterDirection.Right);
            }
            return m_isSkillsClicked;
        }

        public void Task1End()
        {
            m_tutorialManager.ResetHighLights();

            foreach (var shopItem in shopItems)
                shopItem.Passive = false;
        }
#endregion

        #region Task #2

        public void Task2Begin()
        {
            m_wasTutorialInfoClick = false;

            // One second must pass before the task can complete; GetTransition counts this down.
            m_timer = 1.0f;

            m_tutorialManager.clickLabel.Visible = true;
            // Task 2 asks for a click on the tutorial manager's image and shows its click label.
            m_tutorialManager.image.Click += image_Click;

            foreach (var shopItem in shopItems)
                shopItem.Passive = true;
        }

        void image_Click(object sender, EventArgs e)
        {
            m_wasTutorialInfoClick = true;
        }

        public bool IsTask2Done()
        {
            // Both conditions are needed: a click made within the first second is kept, and the
            // task completes once the timer runs out.
            return m_timer <= 0.0f && m_wasTutorialInfoClick;
        }

        public void Task2End()
        {
            m_tutorialManager.clickLabel.Visible = false;

            // Restores the back button and Escape handling disabled in Task1Begin.
            backButton.Visible = true;
            m_shouldBackWithEscape = true;

            foreach (var shopItem in shopItems)
                shopItem.Passive = false;

            //Tutorial finished
            GameConfig.CurrentConfig.CurrentProfile.IsTutorialFinished = true;
        }

        #endregion

        public override bool GetTransition(GameTime gameTime, ref GameScreen newScreen)
        {
            if (m_tutorialManager != null)
            {
                if (m_tutorialManager.CurrentTask != null && m_tutorialManager.CurrentTask.IsTaskDone())
                {
                    // The finished task's end step runs before NextTask moves on.
                    m_tutorialManager.CurrentTask.OnTaskEnd();
                    m_tutorialManager.NextTask(tutorialManagerNextTaskCallback);
                    tutorialManagerNextTaskCallback = null;
                }

                m_tutorialManager.Update(gameTime);
            }

            // Counts down by frame time only while positive: at 60 frames per second 1.0 drops by
            // about 0.0167 a frame and reaches zero after roughly 60 frames.
            if (m_timer > 0.0f)
                m_timer -= (float)gameTime.ElapsedGameTime.TotalSeconds;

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

/*
 * Runs a tutorial as an ordered list of tasks, shown one at a time in a full-width banner holding
 * a centered description label and a click-to-continue label. Setting CurrentTaskIndex picks a
 * task from Tasks, or none when the index is out of range, and the CurrentTask setter starts that
 * task and shows its localized text. NextTask either advances at once or stores a ShouldNextTask
 * predicate and clears the task, after which Update polls the predicate each frame and advances
 * when it returns true. Highlight calls pass through to the shared TutorialHighlighter, which is
 * also reset whenever the task becomes null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MonsterShooter.Gameplay.Common;
using TomShane.Neoforce.Controls;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Common.GUI;
using EngineCore.Common.Localization;

namespace MonsterShooter.Gameplay.Tutorial
{
    public class TutorialManager
    {
        public ImageBox image;
        private TutorialHighlighter m_highlighter;
        Label label;
        private SpriteBatch m_spriteBatch;

        public Label clickLabel;

        private TutorialTask m_currentTask;
        public TutorialTask CurrentTask { 
            get
            {
                return m_currentTask; 
            }
            set
            {
                m_currentTask = value;

                if (m_currentTask != null)
                {                    
                    // Runs on every assignment of a non-null task, including reassigning the same
                    // one; the task's OnTaskBegin must be set, or invoking it throws.
                    m_currentTask.OnTaskBegin();

                    label.Text = LocalizationManager.CurrentLocalization.GetStringById(m_currentTask.DescriptionID);
                }
                else
                {
                    // Clearing the task hides the banner and removes all highlights in one place.
                    label.Text = "";
                    image.Visible = false;
                    m_highlighter.Reset();
                }
            }
        }

        private int m_currentTaskIndex;
        public int CurrentTaskIndex
        {
            get
            {
                return m_currentTaskIndex;
            }
            set
            {
                // The index is kept even when out of range: with 3 tasks, index 3 or -1 leaves no
                // current task, and incrementing from 3 to 4 still gives none.
                m_currentTaskIndex = value;
                if (m_currentTaskIndex < 0 || m_currentTaskIndex >= Tasks.Count)
                {
                    CurrentTask = null;
                }
                else
                    CurrentTask = Tasks[m_currentTaskIndex];
            }
        }

        private List<TutorialTask> m_tasks = new List<TutorialTask>();
        public List<TutorialTask> Tasks
        {
            get { return m_tasks; }
            set { m_tasks = value; }
        }

        public int TaskDescriptionBottom
        {
            // Setting a bottom of 600 with the banner height of 110 puts its top at 490.
            get { return image.Top + image.Height; }
            set { image.Top = value - image.Height; }
        }

        public bool Visible
        {
            get { return image.Visible; }
            set
            {
                // With no current task this setter does nothing; the banner is hidden instead when
                // CurrentTask is set to null.
                if (CurrentTask != null)
                {
                    image.Visible = value;
                    m_highlighter.Visible = value;
                }
            }
        }

        private TomShane.Neoforce.Controls.Manager m_manager;
        private ShouldNextTask m_shouldNextTask;

        public TutorialManager(TomShane.Neoforce.Controls.Manager manager, Game game)
        {
            m_manager = manager;

            // Depends on GameConfig.CurrentConfig already being loaded.
            GUIPrefabs GUI = GameConfig.CurrentConfig.GUIPrefabs;

            // topic graphic background
            m_spriteBatch = new SpriteBatch(game.GraphicsDevice);

            image = new ImageBox(m_manager);
            image.Init();
            image.SizeMode = SizeMode.Stretched;
            image.Image = GUI.OpaqueGrayForHelpImage;
            image.Height = 110;
            image.Width = m_manager.ScreenWidth;
            image.Left = 0;
            image.Passive = false;                        
            image.Visible = false;
            image.StayOnTop = true;

            m_manager.Add(image);

            //label

            label = new Label(manager);
            label.Init();
            label.Parent = image;
            // The description label fills the banner's client area, shifted 5 pixels down.
            label.Width = label.Parent.ClientWidth;
            label.Height = label.Parent.ClientHeight;
            label.Top = label.Parent.ClientTop + 5;
            label.Left = label.Parent.ClientLeft;
            label.Alignment = Alignment.MiddleCenter;
            label.Skin = manager.Skin.Controls["Custom.Label.Base"];
            
            // take click to continue label
            clickLabel = new Label(manager);
            clickLabel.Init();
            clickLabel.Parent = image;
            clickLabel.Width = 200;
            clickLabel.Height = 20;
            // Places the click label in the banner's bottom-right corner with a 10 pixel margin on
            // both sides.
            clickLabel.Top = clickLabel.Parent.ClientHeight - clickLabel.Height - 10;
            clickLabel.Left = clickLabel.Parent.ClientWidth - clickLabel.Width - 10;
            clickLabel.Text = LocalizationManager.CurrentLocalization.GetStringById("ID_ClickHereToContinue");
            clickLabel.Visible = false;
            clickLabel.Alignment = Alignment.MiddleCenter;
            clickLabel.Skin = manager.Skin.Controls["Custom.Label.Enemy"];

            // The highlighter is taken from TutorialHighlighter.CurrentHighlighter at
            // construction, so it must exist by then.
            m_highlighter = TutorialHighlighter.CurrentHighlighter;            
        }

        public void NextTask(ShouldNextTask shouldNextTask)
        {
            // A null predicate advances immediately. Otherwise the index stays as it is while the
            // task is cleared: at index 2, the banner stays empty until the predicate returns
            // true, and Update then moves to index 3.
            if (shouldNextTask == null)
            { 
                CurrentTaskIndex++;
    
            }
            else
            {
                m_shouldNextTask = shouldNextTask;
                CurrentTask = null;
            }
        }

        public void Highlight(Rectangle rect, TutorialHighlighterDirection dir)
        {            
            m_highlighter.Highlight(rect, dir);
        }

        public void ResetHighLights()
        {
            m_highlighter.Reset();
        }

        public void RemoveHighlight(int index)
        {
            m_highlighter.RemoveHighlight(index);
        }

        public int CountHighlights()
        {
            return m_highlighter.CountHighlights();
        }

        public void Dispose()
        {
            m_tasks.Clear();

            // Tasks is already empty, so -1 goes through the setter's null branch, which clears
            // the label, hides the banner and resets highlights.
            CurrentTaskIndex = -1;

            image.Visible = false;

            m_highlighter.Reset();

            m_manager.Remove(image);

            m_spriteBatch.Dispose();
        }

        public void Update(GameTime gameTime)
        {
            // The predicate is dropped once it fires, so it triggers exactly one advance.
            if (m_shouldNextTask != null && m_shouldNextTask())
            {
                CurrentTaskIndex++;
                m_shouldNextTask = null;
            }

            if (CurrentTask == null)
            {
                Visible = false;
            }
            else
            {
                // Keeps the banner and highlighter shown while a task is active.
                Visible = true;
            }
        }
    }

    //---------------------------------------------------
    public delegate bool IsTaskDone (); 
    /// <summary>
    /// Polled by Update after NextTask stores it; returning true moves to the next task index.
    /// </summary>
    public delegate bool ShouldNextTask ();  
    public delegate void OnTaskBegin ();
    public delegate void OnTaskEnd ();   
    
    //---------------------------------------------------
    public enum TutorialHighlighterDirection
    {
        UpDown,
        DownUp,
        LeftRight,
        RightLeft,
        /// <summary>
        /// Left and Right name the way the arrow points.
        /// </summary>
        Left = RightLeft,
        Right = LeftRight,
    }
}

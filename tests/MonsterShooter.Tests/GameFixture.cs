// How to use: put a test class in [Collection("Game")] and take a GameFixture in its constructor.
// The fixture runs the real MonsterShooterGame in this process (full edition: the test host's
// command line has no "0" where GameConfig.IsDemo looks), through Game.Run on a thread of its own,
// with the game's output folder as working directory, its data, and a stand-in launcher process
// named "Preloader" running. Everything that touches the game goes through the game thread:
//   Do(() => ...)          runs code there between two frames and returns its result;
//   Frames(n), WaitFor()   let frames pass; Screen is the current screen's name, Entered the
//                          names of the screens entered since the start;
//   Click(stringId), Click(x, y), Press(Keys.Enter), Type("Ann")  real input through xdotool (the
//                          tests run under xvfb-run), found by the localized text of a shown control;
//   Quit(), Start()        end the game as the player does (Game.Exit, so OnExiting and
//                          UnloadContent run) and start a new one; StartToMenu() passes the
//                          brand slides and the first-play hint.
// The state is shared by the whole collection: a test brings the game to the screen it needs.
// Out-of-process starts (the demo edition through stubs/Preloader) need nothing from here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using EngineCore.Common;
using EngineCore.Common.Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common.GUI;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests
{
    /// <summary>
    /// The "Game" collection: its tests run one after another and share the running game.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }

    /// <summary>
    /// Runs the real game in this process for the tests of the "Game" collection.
    /// </summary>
    public sealed class GameFixture : IDisposable
    {
        /// <summary>
        /// Runs the tests' code on the game thread after every frame's update.
        /// </summary>
        private class FrameHook : GameComponent
        {
            private readonly GameFixture m_fixture;

            public FrameHook(Game game, GameFixture fixture)
                : base(game)
            {
                m_fixture = fixture;
                UpdateOrder = int.MaxValue;
            }

            public override void Update(GameTime gameTime)
            {
                m_fixture.OnFrame();
            }
        }

        /// <summary>
        /// The game's output folder: tests/MonsterShooter.Tests/bin/<Configuration>/ ->
        /// 001_MonsterShooter/bin/<Configuration>/.
        /// </summary>
        public static readonly string Output = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..",
            "001_MonsterShooter", "bin", Path.GetFileName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar))));

        private static readonly string StatsFile = Path.Combine(Output, "SteamStats.txt");
        private readonly object m_lock = new object();
        private readonly Queue<Action> m_actions = new Queue<Action>();
        private Process m_launcher;
        private readonly SemaphoreSlim m_startRequest = new SemaphoreSlim(0);
        private Thread m_thread;
        private long m_frame;
        private Exception m_fault;
        private bool m_ended;

        public GameFixture()
        {
            // The game's folder is both its working directory and the folder MonoGame reads
            // content from (TitleContainer's location, else the test host's folder).
            Directory.SetCurrentDirectory(Output);
            typeof(TitleContainer).GetProperty("Location", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, Output);
            // The SteamWrapper stand-in keeps its stats in that folder: a file already there is the
            // player's, set aside while the tests run and put back by Dispose.
            if (File.Exists(StatsFile))
            {
                File.Move(StatsFile, StatsFile + ".player", true);
            }
            Start();
        }

        /// <summary>
        /// Ends the stand-in launcher; Start runs a new one.
        /// </summary>
        public void StopLauncher()
        {
            m_launcher.Kill();
            m_launcher.WaitForExit();
            m_launcher.Dispose();
            m_launcher = null;
        }

        /// <summary>
        /// The running game.
        /// </summary>
        public Game Game { get; private set; }

        /// <summary>
        /// Names of the screens entered since the game started, the first one included.
        /// </summary>
        public List<string> Entered { get; } = new List<string>();

        /// <summary>
        /// Name of the current screen.
        /// </summary>
        public string Screen
        {
            get { return Do(() => States.CurrentScreen.Name); }
        }

        private IGameStateService States
        {
            get { return (IGameStateService)Game.Services.GetService(typeof(IGameStateService)); }
        }

        /// <summary>
        /// Starts a new game on its own thread and waits for its first frame.
        /// </summary>
        public void Start()
        {
            if (m_launcher == null)
            {
                // A shell named Preloader that ends with the test host.
                string launcher = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Preloader");
                File.Copy("/bin/sh", launcher, true);
                m_launcher = Process.Start(launcher, new[] { "-c", "while kill -0 " + Environment.ProcessId + "; do sleep 1; done" });
            }
            Entered.Clear();
            m_ended = false;
            m_fault = null;
            if (m_thread == null)
            {
                // MonoGame keeps the first game's thread as its UI thread, so every game runs on
                // this one.
                m_thread = new Thread(RunGames) { IsBackground = true };
                m_thread.Start();
            }
            if (Game != null)
            {
                // MonoGame expects one game a process: it shuts its sound down with a game but keeps
                // it marked as set up, and the next game's loop would delete the GL context of the
                // last one's closed window.
                FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.Static | BindingFlags.NonPublic);
                state.SetValue(null, Enum.Parse(state.FieldType, "NotInitialized"));
                SoundEffect.Initialize();
                ((List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
            }
            m_startRequest.Release();
            Frames(1);
        }

        private void RunGames()
        {
            while (true)
            {
                m_startRequest.Wait();
                try
                {
                    Game = new MonsterShooterGame();
                    Game.Components.Add(new FrameHook(Game, this));
                    Game.Run();
                }
                catch (Exception e)
                {
                    m_fault = e;
                }
                finally
                {
                    Game?.Dispose();
                    lock (m_lock)
                    {
                        m_ended = true;
                        Monitor.PulseAll(m_lock);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the game if it ended, and lets frames pass until the brand slides are over
        /// (clicking the first-play hint away), so the main menu or a screen after it is current.
        /// </summary>
        public void StartToMenu()
        {
            if (HasEnded)
            {
                Start();
            }
            for (int i = 0; i < 20 && Screen == "Brand"; i++)
            {
                // The hint takes a left click after 5 s; the slides ignore clicks.
                Frames(60);
                Click(2, 2);
            }
            Assert.NotEqual("Brand", Screen);
        }

        /// <summary>
        /// Ends the game as the player does (Game.Exit from the game thread) and waits until Run
        /// has returned and the game is disposed.
        /// </summary>
        public void Quit()
        {
            Do(() => Game.Exit());
            WaitEnd();
        }

        /// <summary>
        /// Waits until the game's Run has returned and the game is disposed.
        /// </summary>
        public void WaitEnd()
        {
            lock (m_lock)
            {
                while (!m_ended)
                {
                    Assert.True(Monitor.Wait(m_lock, 30000), "the game did not end");
                }
            }
            Assert.Null(m_fault);
        }

        /// <summary>
        /// Whether the game's Run has returned.
        /// </summary>
        public bool HasEnded
        {
            get { lock (m_lock) { return m_ended; } }
        }

        private void OnFrame()
        {
            string name = States.CurrentScreen?.Name;
            if (name != null && (Entered.Count == 0 || Entered[Entered.Count - 1] != name))
            {
                Entered.Add(name);
            }
            while (true)
            {
                Action action;
                lock (m_lock)
                {
                    if (m_actions.Count == 0)
                    {
                        m_frame++;
                        Monitor.PulseAll(m_lock);
                        return;
                    }
                    action = m_actions.Dequeue();
                }
                action();
            }
        }

        /// <summary>
        /// Runs a function on the game thread between frames and returns its result.
        /// </summary>
        public T Do<T>(Func<T> function)
        {
            if (Thread.CurrentThread == m_thread)
            {
                return function();
            }
            T result = default;
            Exception error = null;
            bool done = false;
            lock (m_lock)
            {
                m_actions.Enqueue(() =>
                {
                    try
                    {
                        result = function();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    lock (m_lock)
                    {
                        done = true;
                    }
                });
                while (!done)
                {
                    Assert.False(m_ended, "the game has ended: " + m_fault);
                    Assert.True(Monitor.Wait(m_lock, 30000), "no frame for 30 s");
                }
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
            return result;
        }

        /// <summary>
        /// Runs an action on the game thread between frames.
        /// </summary>
        public void Do(Action action)
        {
            Do(() =>
            {
                action();
                return 0;
            });
        }

        /// <summary>
        /// Lets count frames pass, or fewer if the game ends without a fault.
        /// </summary>
        public void Frames(int count)
        {
            lock (m_lock)
            {
                long target = m_frame + count;
                while (m_frame < target && !m_ended)
                {
                    Assert.True(Monitor.Wait(m_lock, 30000), "no frame for 30 s");
                }
            }
            Assert.Null(m_fault);
        }

        /// <summary>
        /// Lets frames pass until the condition (checked on the game thread) holds; false if it
        /// still fails after maxFrames.
        /// </summary>
        public bool WaitFor(Func<bool> condition, int maxFrames = 120)
        {
            for (int i = 0; i < maxFrames && !HasEnded; i++)
            {
                if (Do(condition))
                {
                    return true;
                }
                Frames(1);
            }
            return false;
        }

        #region Input

        /// <summary>
        /// Runs xdotool with the given arguments and waits for it.
        /// </summary>
        public static void Xdotool(params string[] arguments)
        {
            using (Process process = Process.Start("xdotool", arguments))
            {
                process.WaitForExit();
            }
        }

        /// <summary>
        /// Holds a key until the game sees it down for a frame or two, then releases it.
        /// </summary>
        public void Press(Keys key)
        {
            string name = key == Keys.Enter ? "Return"
                : (key >= Keys.A && key <= Keys.Z) || key == Keys.Space ? key.ToString().ToLowerInvariant() : key.ToString();
            Xdotool("keydown", name);
            Assert.True(WaitFor(() => Keyboard.GetState().IsKeyDown(key)), key + " not seen");
            Frames(2);
            Xdotool("keyup", name);
            Assert.True(WaitFor(() => Keyboard.GetState().IsKeyUp(key)), key + " still down");
            Frames(2);
        }

        /// <summary>
        /// Types text into the focused text box.
        /// </summary>
        public void Type(string text)
        {
            Xdotool("type", "--delay", "30", text);
            Assert.True(WaitFor(() => Shown().OfType<TextBox>().Any(t => t.Focused && t.Text.EndsWith(text))), text + " not typed");
        }

        /// <summary>
        /// Presses and releases the left button at a point of the game's window, each until the
        /// game has seen it.
        /// </summary>
        public void Click(int x, int y)
        {
            Move(x, y);
            Xdotool("mousedown", "1");
            // A click may end the game (Quit).
            Assert.True(WaitFor(() => Mouse.GetState().LeftButton == ButtonState.Pressed) || HasEnded, "press not seen");
            Frames(2);
            Xdotool("mouseup", "1");
            Assert.True(WaitFor(() => Mouse.GetState().LeftButton == ButtonState.Released) || HasEnded, "release not seen");
            Frames(2);
        }

        /// <summary>
        /// Moves the mouse to a point of the game's window (x at least 1).
        /// </summary>
        public void Move(int x, int y)
        {
            // SDL here sees no pointer warp (xdotool mousemove), only moves made as input, so the
            // last pixel is such a move.
            Rectangle window = Do(() => Game.Window.ClientBounds);
            Xdotool("mousemove", (window.X + x - 1).ToString(), (window.Y + y).ToString(), "mousemove_relative", "1", "0");
            Assert.True(WaitFor(() => Mouse.GetState().Position == new Point(x, y)), "move not seen");
            Frames(2);
        }

        /// <summary>
        /// Clicks the middle of the shown, enabled control (or the current screen's button, or a
        /// tab's header) whose text is the localized string (an unknown ID is its own text, so a
        /// profile name works). The mouse goes there first, as buttons grow under it.
        /// </summary>
        public void Click(string stringId)
        {
            Point point = Do(() => Find(Text(stringId)).Center);
            Move(point.X, point.Y);
            point = Do(() => Find(Text(stringId)).Center);
            Click(point.X, point.Y);
        }

        /// <summary>
        /// Clicks the current screen's own button (GameButtonGUI) kept in the named field.
        /// </summary>
        public void ClickButton(string field)
        {
            Point point = Do(() => ((GameButtonGUI)Field(field)).Rectangle.Center);
            Click(point.X, point.Y);
        }

        /// <summary>
        /// The value of a field of the current screen (on the game thread).
        /// </summary>
        public object Field(string name)
        {
            GameScreen screen = States.CurrentScreen;
            return screen.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        /// <summary>
        /// The localized string of an ID.
        /// </summary>
        public static string Text(string stringId)
        {
            return LocalizationManager.CurrentLocalization.GetStringById(stringId);
        }

        /// <summary>
        /// Screen rectangle of the topmost shown, enabled control with the text, else of a shown
        /// tab header or of a visible button of the current screen with it (on the game thread);
        /// fails if none.
        /// </summary>
        public Rectangle Find(string text)
        {
            Control control = Shown().LastOrDefault(c => c.Text == text && IsEnabled(c));
            if (control != null)
            {
                return control.AbsoluteRect;
            }
            foreach (TabControl tabs in Shown().OfType<TabControl>())
            {
                foreach (TabPage page in tabs.TabPages.Where(p => p.Text == text))
                {
                    Rectangle header = (Rectangle)typeof(TabPage).GetProperty("HeaderRect", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
                    header.Offset(tabs.AbsoluteRect.Location);
                    return header;
                }
            }
            GameScreen screen = States.CurrentScreen;
            GameButtonGUI button = screen.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Select(f => f.GetValue(screen)).OfType<GameButtonGUI>().FirstOrDefault(b => b.Visible && b.Text == text);
            Assert.True(button != null, "no control \"" + text + "\" on " + screen.Name);
            return button.Rectangle;
        }

        private static bool IsEnabled(Control control)
        {
            return control.Enabled && (control.Parent == null || IsEnabled(control.Parent));
        }

        /// <summary>
        /// Every shown control of the GUI, roots first (on the game thread).
        /// </summary>
        public IEnumerable<Control> Shown()
        {
            Manager manager = ((MonsterShooterGame)Game).Manager;
            List<Control> roots = (List<Control>)typeof(Manager).GetField("m_roots", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            Stack<Control> open = new Stack<Control>(roots.Where(c => c.Visible).Reverse());
            while (open.Count > 0)
            {
                Control control = open.Pop();
                yield return control;
                foreach (Control child in control.Controls.Where(c => c.Visible).Reverse())
                {
                    open.Push(child);
                }
            }
        }

        #endregion

        public void Dispose()
        {
            if (!HasEnded)
            {
                Quit();
            }
            m_launcher?.Kill();
            File.Delete(StatsFile);
            if (File.Exists(StatsFile + ".player"))
            {
                File.Move(StatsFile + ".player", StatsFile);
            }
            // The fallbacks belong to this device; a later game makes its own.
            Config.ErrorTexture = null;
            Config.ErrorModel = null;
            Config.ErrorModelMaterial = null;
        }
    }
}

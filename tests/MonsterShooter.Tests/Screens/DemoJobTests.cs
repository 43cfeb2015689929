using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using EngineCore.Common.Serialization;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Oops.Xna.Framework.GameState;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests.Screens
{
    /// <summary>
    /// The demo edition's restrictions and purchase prompts, on the real executable started by its
    /// stand-in launcher (stubs/Preloader, which answers unpaid) on a display and home of its own,
    /// driven with xdotool and checked on the profile it saves and the addresses it opens. Where
    /// to click is read from the same screens of the in-process game, laid out for the same size.
    /// </summary>
    [Collection("Game")]
    public class DemoJobTests
    {
        /// <summary>
        /// One run of the demo edition.
        /// </summary>
        private sealed class Demo : IDisposable
        {
            private readonly string m_home = Path.Combine(Path.GetTempPath(), "MonsterShooter.Demo." + Guid.NewGuid().ToString("N"));
            private readonly Process m_display;
            private readonly string m_displayName;
            private Process m_launcher;

            public Demo(ProfileData profile, Point size)
            {
                // The profile the game finds as its last one, saved where it looks under its home.
                ProfileManager profiles = new ProfileManager { CurrentProfileName = profile.Name };
                profiles.Profiles.Add(profile);
                Directory.CreateDirectory(Path.GetDirectoryName(SavesFile));
                IGameBinarySerializable<ProfileManager>.Serialize(profiles, SavesFile);

                // Post effects off (a player's setting), so that the software-drawn demo keeps a
                // frame rate at which the held clicks below are seen.
                string options = Path.Combine(m_home, Path.GetRelativePath(Environment.GetEnvironmentVariable("HOME"), PathHelper.ConfigDirectory));
                Directory.CreateDirectory(options);
                File.WriteAllText(Path.Combine(options, "Settings.xml"), "<GameOptions><BloomEnabled>false</BloomEnabled><GlowEnabled>false</GlowEnabled></GameOptions>");

                // A browser that only writes down what it was asked to open.
                string bin = Path.Combine(m_home, "bin");
                Directory.CreateDirectory(bin);
                File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" >> \"$HOME/opened.txt\"\n");
                File.SetUnixFileMode(Path.Combine(bin, "xdg-open"), (UnixFileMode)0x1ED);

                ProcessStartInfo display = new ProcessStartInfo("Xvfb", "-displayfd 1 -nolisten tcp -screen 0 1280x1024x24") { RedirectStandardOutput = true };
                m_display = Process.Start(display);
                m_displayName = ":" + m_display.StandardOutput.ReadLine();

                // Only one game runs on the machine at a time (other test runs may start one).
                for (int attempt = 0; attempt < 3 && m_launcher == null; attempt++)
                {
                    for (int i = 0; i < 120 && Process.GetProcesses().Any(p => p.ProcessName.Contains("MonsterShooter")); i++)
                    {
                        Thread.Sleep(500);
                    }
                    ProcessStartInfo start = new ProcessStartInfo(Path.Combine(GameFixture.Output, "..", "..", "..", "stubs", "Preloader", "Preloader"))
                    {
                        RedirectStandardError = true,
                    };
                    start.Environment["HOME"] = m_home;
                    start.Environment["DISPLAY"] = m_displayName;
                    start.Environment["PATH"] = bin + ":" + Environment.GetEnvironmentVariable("PATH");
                    m_launcher = Process.Start(start);
                    m_launcher.ErrorDataReceived += (sender, e) => Errors += e.Data + "\n";
                    m_launcher.BeginErrorReadLine();
                    string window = Xdotool("search", "--sync", "--onlyvisible", "--name", ".");
                    if (window == null)
                    {
                        m_launcher.WaitForExit();
                        m_launcher = null;
                        continue;
                    }
                    // With no window manager the window keeps SDL's first size; given its own, the
                    // screen and the game's coordinates are the same, as in the in-process game.
                    window = window.Split('\n')[0];
                    Xdotool("windowsize", window, size.X.ToString(), size.Y.ToString(), "windowmove", window, "0", "0", "windowfocus", window);
                }
                Assert.True(m_launcher != null, "the demo did not start: " + Errors);
            }

            /// <summary>
            /// What the game wrote to standard error (where its message boxes go).
            /// </summary>
            public string Errors { get; private set; } = "";

            public bool HasExited
            {
                get { return m_launcher.HasExited; }
            }

            public string SavesFile
            {
                get { return Path.Combine(m_home, Path.GetRelativePath(Environment.GetEnvironmentVariable("HOME"), PathHelper.SavesDirectory), "Profiles.dat"); }
            }

            /// <summary>
            /// Addresses the game opened, one a line.
            /// </summary>
            public string Opened
            {
                get { return File.Exists(Path.Combine(m_home, "opened.txt")) ? File.ReadAllText(Path.Combine(m_home, "opened.txt")) : ""; }
            }

            /// <summary>
            /// Runs xdotool on the demo's display; its output, or null if it failed or the game ended
            /// meanwhile.
            /// </summary>
            private string Xdotool(params string[] arguments)
            {
                ProcessStartInfo start = new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true };
                start.Environment["DISPLAY"] = m_displayName;
                using (Process process = Process.Start(start))
                {
                    Task<string> output = process.StandardOutput.ReadToEndAsync();
                    // A search waits for the window (or for the game's refusal to start).
                    while (!process.WaitForExit(500))
                    {
                        if (m_launcher.HasExited)
                        {
                            process.Kill();
                            return null;
                        }
                    }
                    return process.ExitCode == 0 ? output.Result : null;
                }
            }

            /// <summary>
            /// Moves there as input (the game sees no pointer warp), holds the left button for a
            /// second (the demo draws few frames a second here) and leaves the game time to act.
            /// </summary>
            public void Click(Point point)
            {
                Xdotool("mousemove", (point.X - 1).ToString(), point.Y.ToString(), "mousemove_relative", "1", "0");
                Thread.Sleep(300);
                Xdotool("mousedown", "1");
                Thread.Sleep(1000);
                Xdotool("mouseup", "1");
                Thread.Sleep(2000);
            }

            public void Press(string key)
            {
                Xdotool("keydown", key);
                Thread.Sleep(1000);
                Xdotool("keyup", key);
                Thread.Sleep(2000);
            }

            /// <summary>
            /// Saves what the display shows (the game's window covers it) and returns the file.
            /// </summary>
            public string Grab()
            {
                string file = Path.Combine(m_home, "screen.png");
                ProcessStartInfo start = new ProcessStartInfo("import", new[] { "-window", "root", file });
                start.Environment["DISPLAY"] = m_displayName;
                using (Process process = Process.Start(start))
                {
                    process.WaitForExit();
                }
                return file;
            }

            public bool Ended()
            {
                return m_launcher.WaitForExit(30000);
            }

            public ProfileData Saved()
            {
                return IGameBinarySerializable<ProfileManager>.Deserialize(SavesFile).Profiles.Single();
            }

            public void Dispose()
            {
                if (m_launcher != null && !m_launcher.HasExited)
                {
                    m_launcher.Kill(true);
                }
                m_display.Kill();
                m_display.WaitForExit();
                Directory.Delete(m_home, true);
            }
        }

        private readonly GameFixture m_game;

        public DemoJobTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Size of the in-process game's window, where it finds its controls.
        /// </summary>
        private Point Size()
        {
            // The main menu lays its buttons out as it runs.
            m_game.StartToMenu();
            return m_game.Do(() => m_game.Game.Window.ClientBounds.Size);
        }

        /// <summary>
        /// A profile that has won the first two levels, with money, and a laser marine on the toolbar.
        /// </summary>
        private static ProfileData Player()
        {
            ProfileData profile = new ProfileData { Name = "Demo", Money = 1000, MaxLevelIndex = 2, CurrentLevelIndex = 1, IsTutorialFinished = true };
            profile.LevelsStatistic.Add(new ProfileLevelStatisticData { PlayCount = 1 });
            profile.LevelsStatistic.Add(new ProfileLevelStatisticData { PlayCount = 1 });
            foreach (string unit in new[] { "ID_EngineerTitle", "ID_FlamethrowerMarineTitle", "ID_LaserMarineTitle" })
            {
                profile.GameToolbarState.Add(new ProfileGameToolbarSlotData { UnitInfoTitleID = unit, CanRemove = unit != "ID_EngineerTitle" });
            }
            return profile;
        }

        /// <summary>
        /// Centre of a control of a screen of the in-process game, laid out as in the demo's.
        /// </summary>
        private Point At(string screen, string field, string unit = null)
        {
            return m_game.Do(() =>
            {
                GameScreen owner = ((IGameStateService)m_game.Game.Services.GetService(typeof(IGameStateService))).Screens[screen];
                object value = owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
                if (value is GameButtonGUI button)
                {
                    return button.Rectangle.Center;
                }
                Control control = unit == null ? (Control)value
                    : ((System.Collections.Generic.List<Button>)value).First(b => ((UnitInfo)b.Tag).EntitySettignsID == unit);
                Rectangle rect = control.AbsoluteRect;
                // As the demo shows it: its unit panels are not scrolled.
                rect.Y += control.Parent is Panel panel ? panel.ScrollBarValue.Vertical : 0;
                return rect.Center;
            });
        }

        /// <summary>
        /// Waits until the demo's display shows something at the point where the in-process game
        /// has a button of its main menu, which the loading and brand screens leave black.
        /// </summary>
        private void WaitForMainMenu(Demo demo)
        {
            Point point = At("MainMenu", "quitButton");
            for (int i = 0; i < 120; i++)
            {
                string shot = demo.Grab();
                if (m_game.Do(() =>
                {
                    using (Texture2D texture = Texture2D.FromFile(m_game.Game.GraphicsDevice, shot))
                    {
                        Color[] pixel = new Color[1];
                        texture.GetData(0, new Rectangle(point.X, point.Y, 1, 1), pixel, 0, 1);
                        return pixel[0].R + pixel[0].G + pixel[0].B > 60;
                    }
                }))
                {
                    // The menu's controls follow their fade-in.
                    Thread.Sleep(1000);
                    return;
                }
                Thread.Sleep(1000);
            }
            Assert.Fail("the demo showed no main menu: " + demo.Errors);
        }

        [Fact]
        public void DemoSellsOnlyTwoMarinesAndFirstUpgradesAndOffersTheFullVersion()
        {
            using (Demo demo = new Demo(Player(), Size()))
            {
                WaitForMainMenu(demo);
                demo.Click(At("MainMenu", "campaignButton"));
                // The demo ignores the cheat codes (J22): on the map, and in the shop below.
                foreach (char key in "cheatu")
                {
                    demo.Press(key.ToString());
                }
                demo.Press("space");

                // Another unit opens the buy-now prompt, whose OK goes back; a marine is added.
                demo.Click(At("ChooseUnits", "unitItems", "ID_LaserMarine"));
                demo.Click(At("BuyNow", "okButton"));
                demo.Click(At("ChooseUnits", "unitItems", "ID_RifleMarine"));

                // A first level is bought; the next one opens the prompt, whose Buy opens the store.
                demo.Click(At("ChooseUnits", "shopButton"));
                foreach (char key in "cheatm")
                {
                    demo.Press(key.ToString());
                }
                demo.Click(At("Shop", "shopItems", "ID_RifleMarine"));
                demo.Press("Return");
                demo.Click(At("Shop", "shopItems", "ID_RifleMarine"));
                demo.Click(At("BuyNow", "buyButton"));

                Assert.True(demo.Ended(), "the game did not end after Buy: " + demo.Errors);
                Assert.Equal(GameFixture.Text("BuyURL") + "\n", demo.Opened);
                ProfileData saved = demo.Saved();
                Assert.Equal(new[] { "ID_EngineerTitle", "ID_FlamethrowerMarineTitle", "ID_RifleMarineTitle" }, saved.GameToolbarState.Select(s => s.UnitInfoTitleID));
                Assert.Equal(1, saved.ProfileUpgradeDataList.Single(u => u.ID == 3).CurrentLevel);
                Assert.Equal(850, saved.Money);
                Assert.Equal(2, saved.MaxLevelIndex);
            }
        }

        [Fact]
        public void DemoQuitShowsTheBuyNowExitScreen()
        {
            using (Demo demo = new Demo(Player(), Size()))
            {
                WaitForMainMenu(demo);
                demo.Click(At("MainMenu", "quitButton"));
                Assert.False(demo.HasExited, "the demo quit at once: " + demo.Errors);
                demo.Click(At("BuyNowExit", "buyButton"));

                Assert.True(demo.Ended(), "the game did not end after Buy: " + demo.Errors);
                Assert.Equal(GameFixture.Text("CompanyURL") + "\n", demo.Opened);
            }
        }
    }
}

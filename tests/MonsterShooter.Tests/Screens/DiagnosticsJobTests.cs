/*
 * Drives the in-process game through GameFixture and checks what each cheat code and diagnostics
 * key changes in GameConfig, static engine flags and the screenshots folder. Every read goes
 * through m_game.Do, and values are taken just before a key or code so each check is a difference
 * or a flip. The cheat test reuses OutcomeJobTests to play level 1 and type codes. The diagnostics
 * test reaches the console's private fields by reflection. Tap sends real X key events and waits
 * on the keyboard state.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using EngineCore.Common;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Screens;
using MonsterShooter.Tests.Gameplay;
using Xunit;
using EngineConfig = EngineCore.Common.Config;

namespace MonsterShooter.Tests.Screens
{
    /// <summary>
    /// The cheat codes of the full edition, typed on their screens, and the diagnostics keys
    /// (screenshot, console, effect toggles), checked on the game's state and files.
    /// </summary>
    [Collection("Game")]
    public class DiagnosticsJobTests
    {
        private readonly GameFixture m_game;

        public DiagnosticsJobTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Read on every use, so it follows whatever config is current at that moment.
        /// </summary>
        private static GameConfig Config
        {
            get { return GameConfig.CurrentConfig; }
        }

        [Fact]
        public void CheatCodesGiveCrystalsGodModeSpeedLevelsAndMoney()
        {
            // A running level is needed for the crystal, god-mode and speed codes, which all act
            // on CurrentLevel or in-level state.
            OutcomeJobTests.PlayLevel(m_game, 1);
            // Before the code, for the range check below: 1000 from the code, plus at most five
            // income ticks of 10.
            int crystals = m_game.Do(() => Config.Crystals);
            OutcomeJobTests.TypeCode(m_game, "CHEATE");
            // The level's own income (10 crystals every 5 s) runs meanwhile.
            Assert.InRange(m_game.Do(() => Config.Crystals) - crystals, 1000, 1050);
            OutcomeJobTests.TypeCode(m_game, "CHEATG");
            Assert.True(m_game.Do(() => Config.CurrentLevel.HumanBase.IsInvulnerable));
            OutcomeJobTests.TypeCode(m_game, "CHEATR");
            Assert.Equal(5.0f, m_game.Do(() => GameButton.Speed));
            // Leaving the level through the pause menu must put the speed back to 1, checked after
            // the click.
            m_game.Press(Keys.Escape);
            m_game.Click("MainMenuButtonText");
            Assert.Equal(1.0f, m_game.Do(() => GameButton.Speed));

            m_game.Click("CampaignLabel");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Map"));
            OutcomeJobTests.TypeCode(m_game, "CHEATU");
            // The map code unlocks every level: MaxLevelIndex goes to 21.
            Assert.Equal(21, m_game.Do(() => Config.MaxLevelIndex));
            m_game.Click("PlayButtonText");
            m_game.Click("ShopButtonText");
            Assert.Equal("Shop", m_game.Screen);
            // Read just before the code, so the check is an exact +50000.
            int money = m_game.Do(() => Config.Money);
            OutcomeJobTests.TypeCode(m_game, "CHEATM");
            Assert.Equal(money + 50000, m_game.Do(() => Config.Money));
        }

        [Fact]
        public void F12SavesAScreenshotTildeShowsTheConsoleAndF4ToF7Toggle()
        {
            m_game.StartToMenu();
            // Files are counted rather than expected absent, since earlier runs may have left
            // screenshots; F12 must add exactly one.
            int shots = Directory.GetFiles(PathHelper.ScreensDirectory).Length;
            m_game.Press(Keys.F12);
            Assert.True(m_game.WaitFor(() => Directory.GetFiles(PathHelper.ScreensDirectory).Length == shots + 1));

            GameConsole console = m_game.Do(() => (GameConsole)typeof(MonsterShooterGame).GetField("m_console", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(m_game.Game));
            // Logged before opening, so the console's message list must already hold it with its
            // "[Error]: " prefix.
            m_game.Do(() => GameLog.WriteLine(LogLevel.Error, "diagnostics test"));
            Tap("grave", Keys.OemTilde);
            Assert.True(m_game.WaitFor(() => State(console) == "Active" && console.Visible));
            Assert.Contains("[Error]: diagnostics test", m_game.Do(() => ((IEnumerable)Private(console, "m_messages")).Cast<ConsoleItem>().Select(i => i.Text).ToList()));
            Tap("grave", Keys.OemTilde);
            Assert.True(m_game.WaitFor(() => !console.Visible));

            // Only a flip is checked, not which key drives which flag; the second pass restores
            // them for later tests.
            bool[] flags = Flags();
            foreach (Keys key in new[] { Keys.F4, Keys.F5, Keys.F6, Keys.F7 })
            {
                m_game.Press(key);
            }
            Assert.Equal(flags.Select(f => !f), Flags());
            foreach (Keys key in new[] { Keys.F4, Keys.F5, Keys.F6, Keys.F7 })
            {
                m_game.Press(key);
            }
            Assert.Equal(flags, Flags());
        }

        private bool[] Flags()
        {
            return m_game.Do(() => new[] { EngineConfig.EnableSounds, EngineConfig.EnableCustomEffects, EngineConfig.EnableParticleEffects, EngineConfig.DynamicLighting });
        }

        private static object Private(object owner, string field)
        {
            // GetField returns null for a missing name, so a renamed field fails here with a
            // NullReferenceException.
            return owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        private string State(GameConsole console)
        {
            // Compared as the field's text, e.g. "Active".
            return Private(console, "m_state").ToString();
        }

        /// <summary>
        /// Presses and releases a key given by its X name, each until the game has seen it.
        /// </summary>
        private void Tap(string name, Keys key)
        {
            GameFixture.Xdotool("keydown", name);
            Assert.True(m_game.WaitFor(() => Keyboard.GetState().IsKeyDown(key)), name + " not seen");
            // The key stays held for two more frames, so the press outlasts the frame in which it
            // was first seen.
            m_game.Frames(2);
            GameFixture.Xdotool("keyup", name);
            Assert.True(m_game.WaitFor(() => Keyboard.GetState().IsKeyUp(key)), name + " still down");
            m_game.Frames(2);
        }
    }
}

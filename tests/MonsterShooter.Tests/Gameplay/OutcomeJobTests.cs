/*
 * Drives the shared in-process game through its real screens to check how a level ends: a win
 * typed as the "CHEATW" key sequence, a loss forced by running the level clock down, the last
 * level's congratulation and credits, and the pause menu. Each test starts with PlayLevel, which
 * gives it a fresh "Outcome" profile that has reached the level and then clicks through the menu,
 * the map and unit choice. Every read or write of game state is wrapped in the fixture's Do.
 * Checks read GameConfig, the text of shown controls, private fields of the map and the stats
 * file.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests.Gameplay
{
    /// <summary>
    /// The end of a level (win, loss, the last level) and the pause menu, driven through the real
    /// game's screens, checked on the profile, the screens and the stats file.
    /// </summary>
    [Collection("Game")]
    public class OutcomeJobTests
    {
        private readonly GameFixture m_game;

        public OutcomeJobTests(GameFixture game)
        {
            m_game = game;
        }

        private static GameConfig Config
        {
            get { return GameConfig.CurrentConfig; }
        }

        /// <summary>
        /// Brings the game to a running level through the main menu, the map and the unit
        /// choice, on a new profile that has reached the level.
        /// </summary>
        internal static void PlayLevel(GameFixture game, int index)
        {
            game.StartToMenu();
            game.Do(() =>
            {
                ProfileManager profiles = Config.ProfileManager;
                // An "Outcome" profile left by an earlier test is deleted first, so the new one
                // starts with no money, stars or play counts from that test.
                if (profiles.GetProfileByName("Outcome") != null)
                {
                    profiles.DeleteProfile("Outcome");
                }
                profiles.CreateProfile("Outcome");
                Config.LoadProfile(profiles.GetProfileByName("Outcome"));
                // Reaching the level takes the tutorial and the levels before it: minutes of play.
                Config.CurrentProfile.IsTutorialFinished = true;
                // MaxLevelIndex makes the level reachable, and CurrentLevelIndex selects it on the
                // map, so the play button starts this level.
                Config.MaxLevelIndex = index;
                Config.CurrentLevelIndex = index;
            });
            // If the game is not on the main menu after the profile change, it is quit and started
            // again, so the clicks below begin from the menu with the new profile loaded.
            if (game.Screen != "MainMenu")
            {
                game.Quit();
                game.StartToMenu();
            }
            game.Click("CampaignLabel");
            Assert.True(game.WaitFor(() => game.Screen == "Map"));
            // The first click on the play button opens unit choice, because the tutorial is marked
            // finished. The second click, on a control with the same name, starts the level.
            game.Click("PlayButtonText");
            game.Click("PlayButtonText");
            Assert.True(game.WaitFor(() => game.Screen == "GamePlay" && Config.CurrentLevel != null));
        }

        /// <summary>
        /// Presses the keys of a cheat code one after another.
        /// </summary>
        internal static void TypeCode(GameFixture game, string code)
        {
            foreach (char letter in code)
            {
                // This cast relies on XNA's Keys values for A to Z matching the ASCII codes of the
                // uppercase letters, so codes must be written in capitals.
                game.Press((Keys)letter);
            }
        }

        private string Label(string name)
        {
            // Single throws when no shown control, or more than one, has the name, so a missing or
            // doubled label fails the test.
            return m_game.Do(() => m_game.Shown().Single(c => c.Name == name).Text);
        }

        [Fact]
        public void WinningPaysAndRecordsTheLevelAndOpensTheNext()
        {
            // The stats file is removed first, so the check for the completed-levels line can only
            // pass on what this win writes.
            File.Delete("SteamStats.txt");
            PlayLevel(m_game, 1);
            int money = m_game.Do(() => Config.Money);
            int reward = m_game.Do(() => Config.CurrentLevel.MaxGoldBonus);

            TypeCode(m_game, "CHEATW");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Victory"));
            // No unit lost: five stars, the full first-win reward and the five-star bonus.
            int bonus = m_game.Do(() => Config.CurrentLevel.StarsBonus);
            // The expected money is the first-win reward plus the five-star bonus. For example,
            // 200 money, a reward of 100 and a bonus of 50 must give 350.
            Assert.Equal(money + reward + bonus, m_game.Do(() => Config.Money));
            // Winning level 1 raises MaxLevelIndex to 2, which unlocks the next level.
            Assert.Equal(2, m_game.Do(() => Config.MaxLevelIndex));
            Assert.Equal(reward.ToString(), Label("GoldBonusValue"));
            Assert.Equal(bonus.ToString(), Label("SumBonusValue"));
            ProfileLevelStatisticData saved = m_game.Do(() => Config.CurrentProfile.LevelsStatistic[1]);
            Assert.Equal((5, 1), (saved.GoldStars, saved.PlayCount));
            Assert.Contains("stat CompletedLevels 2", File.ReadAllLines("SteamStats.txt"));

            // A second win pays the scaled reward and no bonus, as the stars are not new.
            m_game.Click("RetryButtonText");
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Click("PlayButtonText");
            money = m_game.Do(() => Config.Money);
            TypeCode(m_game, "CHEATW");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Victory"));
            // A repeat win adds the reward times MoneyPercent, truncated by the int cast. For
            // example, a reward of 100 at 0.75 adds 75.
            Assert.Equal(money + (int)(reward * m_game.Do(() => Config.CurrentDifficultyLevel.MoneyPercent)), m_game.Do(() => Config.Money));
            Assert.Equal("N/A", Label("SumBonusValue"));
            Assert.Equal(2, m_game.Do(() => Config.GameLevelsDescriptions[1].PlayCount));
        }

        [Fact]
        public void LosingRecordsNothingAndOffersShopRetryAndTheMap()
        {
            PlayLevel(m_game, 1);
            // The lost level is kept so that the retry check can require a different GameLevel
            // object.
            GameLevel first = m_game.Do(() => Config.CurrentLevel);
            RunOutOfTime();
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Defeat"));
            // A loss leaves the play count at 0 and MaxLevelIndex at 1: nothing is recorded.
            Assert.Equal((0, 1), m_game.Do(() => (Config.GameLevelsDescriptions[1].PlayCount, Config.MaxLevelIndex)));

            m_game.Click("ShopButtonText");
            Assert.Equal("Shop", m_game.Screen);
            m_game.Click("BackButtonText");
            Assert.Equal("Defeat", m_game.Screen);
            m_game.Click("RetryButtonText");
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Click("PlayButtonText");
            // The new level must differ from the lost one and not be defeated already. Otherwise
            // the retry would have reused the old level.
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != first && !Config.CurrentLevel.Defeat()));

            RunOutOfTime();
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Defeat"));
            m_game.Click("ContinueButtonText");
            Assert.Equal("Map", m_game.Screen);
            // Going back to the map takes the toolbar out of game mode.
            Assert.False(m_game.Do(() => Config.GameToolbar.IsInGame));
        }

        [Fact]
        public void VictoryLeadsToTheNextPlanetAndTheLastLevelToTheCredits()
        {
            PlayLevel(m_game, 1);
            TypeCode(m_game, "CHEATW");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Victory"));
            // Enter on the victory screen leads to the map with the next level selected.
            m_game.Press(Keys.Enter);
            Assert.Equal("Map", m_game.Screen);
            Assert.Equal(2, m_game.Do(() => Config.CurrentLevelIndex));
            // Level 2 is on the second planet: the map scrolls there.
            Assert.True(m_game.WaitFor(() => (int)m_game.Field("currentPlanetIndex") == 1 && (float)m_game.Field("scrollTimer") == 0, 600));

            // PlayLevel replaces the profile again. Level 3 is the last one, so its win shows
            // Congratulation and raises MaxLevelIndex to 4.
            PlayLevel(m_game, 3);
            TypeCode(m_game, "CHEATW");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Congratulation"));
            Assert.Equal(4, m_game.Do(() => Config.MaxLevelIndex));
            m_game.Click("OkButtonText");
            Assert.Equal("MainMenu", m_game.Screen);
            Assert.True(m_game.Do(() => m_game.Shown().OfType<ImageBox>().Any(i => i.Image == Config.GUIPrefabs.CreditsImage)));
            m_game.Click(400, 300);
        }

        [Fact]
        public void PauseFreezesTheLevelAndLeadsToEachChoice()
        {
            PlayLevel(m_game, 1);
            GameLevel level = m_game.Do(() => Config.CurrentLevel);
            m_game.Press(Keys.Escape);
            Assert.Equal("Pause", m_game.Screen);
            float time = m_game.Do(() => level.CurrentTimerTime);
            m_game.Frames(10);
            // Comparing floats exactly is sound here: a paused clock keeps the very same value
            // over the ten frames.
            Assert.Equal(time, m_game.Do(() => level.CurrentTimerTime));
            m_game.Click("ResumeButtonText");
            Assert.Equal("GamePlay", m_game.Screen);
            m_game.Frames(10);
            // The clock counts down, so a smaller value on the same level object shows that Resume
            // continued the level rather than restarting it.
            Assert.True(m_game.Do(() => Config.CurrentLevel == level && level.CurrentTimerTime < time));

            // The HUD's pause button, then Settings and Shop, each back to the pause menu.
            Microsoft.Xna.Framework.Point pause = m_game.Do(() => Config.GameHUD.PauseButton.Rectangle.Center);
            m_game.Click(pause.X, pause.Y);
            Assert.Equal("Pause", m_game.Screen);
            m_game.Click("SettingsButtonText");
            Assert.Equal("Settings", m_game.Screen);
            // Escape from Settings, like Escape from Shop below, returns to the pause menu, not to
            // the level.
            m_game.Press(Keys.Escape);
            Assert.Equal("Pause", m_game.Screen);
            m_game.Click("ShopButtonText");
            Assert.Equal("Shop", m_game.Screen);
            m_game.Press(Keys.Escape);
            Assert.Equal("Pause", m_game.Screen);

            m_game.Click("RetryButtonText");
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Click("PlayButtonText");
            // Retry from the pause menu must build a new level object.
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != level));
            m_game.Press(Keys.Escape);
            m_game.Click("MainMenuButtonText");
            Assert.Equal("MainMenu", m_game.Screen);
            // Leaving for the main menu gives no crystals, takes the toolbar out of game mode and
            // leaves the play count at 0.
            Assert.Equal((0, false, 0), m_game.Do(() => (Config.Crystals, Config.GameToolbar.IsInGame, Config.GameLevelsDescriptions[1].PlayCount)));
        }

        /// <summary>
        /// Brings the running level's clock to its last tenth of a second: waiting for it would
        /// take the level's full time (15 minutes).
        /// </summary>
        private void RunOutOfTime()
        {
            // The private clock field is set by reflection inside Do. With 0.1 seconds left, the
            // game's own update runs the clock out and the level is lost. If the field is ever
            // renamed, GetField returns null and this call throws.
            m_game.Do(() => typeof(GameLevel).GetField("m_currentLevelTime", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Config.CurrentLevel, 0.1f));
        }
    }
}

/*
 * Drives the menus of the shared in-process game with clicks and keys and checks the profiles in
 * GameConfig's ProfileManager, the screens entered and the two files the game saves. FirstStart
 * quits a running game, deletes both files and starts again, so the game finds nothing saved.
 * AtMainMenu edits the profile list inside the running game, loads the first name and restarts
 * unless it is already on the brand or main menu screen. RunExecutable starts the built executable
 * out of process to check its refusals. Because the game is shared between tests, each test sets
 * its own profiles first.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.Profiles;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests.Screens
{
    /// <summary>
    /// The menu jobs (start, profiles, settings, overlays, quit) driven through the real game's
    /// screens with clicks and keys, checked on the game's state and its saved files.
    /// </summary>
    [Collection("Game")]
    public class MenuJobTests
    {
        private readonly GameFixture m_game;

        public MenuJobTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Read on every use, so it follows a config reloaded by a restart.
        /// </summary>
        private static ProfileManager Profiles
        {
            get { return GameConfig.CurrentConfig.ProfileManager; }
        }

        private static string SavesFile
        {
            get { return Path.Combine(PathHelper.SavesDirectory, "Profiles.dat"); }
        }

        private static string OptionsFile
        {
            get { return Path.Combine(PathHelper.ConfigDirectory, "Settings.xml"); }
        }

        /// <summary>
        /// Starts the game as on a first run: no profiles, no settings saved.
        /// </summary>
        private void FirstStart()
        {
            if (!m_game.HasEnded)
            {
                m_game.Quit();
            }
            // Deleted only after quitting, since the game writes both files on its way out (see
            // the quit test); File.Delete does not throw when a file is missing.
            File.Delete(SavesFile);
            File.Delete(OptionsFile);
            m_game.StartToMenu();
        }

        /// <summary>
        /// Brings the game to the main menu with exactly these profiles, the first one current.
        /// </summary>
        private void AtMainMenu(params string[] names)
        {
            if (m_game.HasEnded)
            {
                m_game.Start();
            }
            m_game.Do(() =>
            {
                // Missing names are created before the rest are deleted, so the list never runs
                // empty in between.
                foreach (string name in names.Where(n => Profiles.GetProfileByName(n) == null))
                {
                    Profiles.CreateProfile(name);
                }
                // ToList takes the names before any deletion changes the list being enumerated.
                foreach (string name in Profiles.Profiles.Select(p => p.Name).Except(names).ToList())
                {
                    Profiles.DeleteProfile(name);
                }
                // names must hold at least one entry; the first becomes current.
                GameConfig.CurrentConfig.LoadProfile(Profiles.GetProfileByName(names[0]));
            });
            // From any other screen the game is quit, so StartToMenu begins a new run that reaches
            // the main menu.
            if (m_game.Screen != "Brand" && m_game.Screen != "MainMenu")
            {
                m_game.Quit();
            }
            m_game.StartToMenu();
            Assert.Equal("MainMenu", m_game.Screen);
        }

        private string[] ProfileNames()
        {
            return m_game.Do(() => Profiles.Profiles.Select(p => p.Name).ToArray());
        }

        private bool IsShown(string stringId)
        {
            // Matches the text shown on screen against the localised string for that id.
            return m_game.Do(() => m_game.Shown().Any(c => c.Text == GameFixture.Text(stringId)));
        }

        /// <summary>
        /// Runs the built executable out of process and returns what it wrote to standard error.
        /// </summary>
        private static string RunExecutable(params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(Path.Combine(GameFixture.Output, "MonsterShooter"), arguments)
            {
                WorkingDirectory = GameFixture.Output,
                RedirectStandardError = true,
            };
            // Selects OpenAL Soft's null backend, so no audio device is needed.
            start.Environment["ALSOFT_DRIVERS"] = "null";
            using (Process process = Process.Start(start))
            {
                // A start that hangs is killed after 20 s; standard error is read once the process
                // has ended.
                if (!process.WaitForExit(20000))
                {
                    process.Kill();
                }
                return process.StandardError.ReadToEnd();
            }
        }

        [Fact]
        public void StartIsRefusedWithoutTheLauncherOrWhenAlreadyRunning()
        {
            // Started without arguments, the executable refuses to run.
            Assert.Contains("Please, use Preloader.exe", RunExecutable());

            // Any process whose name contains the game's counts as a running game.
            string other = Path.Combine(System.Environment.GetEnvironmentVariable("HOME"), "MonsterShooterOther");
            File.Copy("/bin/sleep", other, true);
            using (Process running = Process.Start(other, "60"))
            {
                try
                {
                    // These arguments pass the launcher check, so the refusal can only come from
                    // the running copy.
                    Assert.Contains("Game is already run", RunExecutable("Preloader", "0", "0"));
                }
                finally
                {
                    // Killed even when the assertion fails, since the demo tests wait while any
                    // such process runs.
                    running.Kill();
                }
            }
        }

        [Fact]
        public void FirstStartShowsTheBrandThenAsksForAProfile()
        {
            FirstStart();

            // Entered lists screens in the order entered since the last start; with no profile the
            // main menu goes on to CreateProfile.
            Assert.Equal(new[] { "Brand", "MainMenu", "CreateProfile" }, m_game.Entered);
            // The saves file is written before any profile is made.
            Assert.True(File.Exists(SavesFile));
        }

        [Fact]
        public void CreateProfileRefusesEmptyAndDuplicateNames()
        {
            FirstStart();
            // OK with an empty name shows a message, which Enter then closes.
            m_game.Click("OkButtonText");
            Assert.True(IsShown("CreateProfileNeedProfile"));
            m_game.Press(Keys.Enter);

            m_game.Type("Ann");
            // Enter accepts the name as OK does.
            m_game.Press(Keys.Enter);
            Assert.Equal("MainMenu", m_game.Screen);
            Assert.Equal("Ann", m_game.Do(() => Profiles.CurrentProfileName));

            // The welcome label opens ManageProfiles, where a new profile can be created.
            m_game.Click("WelcomeClickLabel");
            m_game.Click("CreateProfileButtonText");
            m_game.Type("Ann");
            m_game.Click("OkButtonText");
            Assert.True(IsShown("CreateProfileAlreadyExistText"));
            // The first Escape closes the message, the second leaves CreateProfile for
            // ManageProfiles.
            m_game.Press(Keys.Escape);
            m_game.Press(Keys.Escape);
            Assert.Equal("ManageProfiles", m_game.Screen);
            Assert.Equal(new[] { "Ann" }, ProfileNames());
        }

        [Fact]
        public void ManageProfilesSwitchesTheProfile()
        {
            AtMainMenu("Ann", "Bob");

            m_game.Click("WelcomeClickLabel");
            // List entries are clicked by their text, here the profile name.
            m_game.Click("Bob");
            m_game.Click("OkButtonText");
            Assert.Equal("MainMenu", m_game.Screen);
            Assert.Equal("Bob", m_game.Do(() => GameConfig.CurrentConfig.CurrentProfile.Name));
            Assert.True(IsShown(GameFixture.Text("WelcomeLabel") + "Bob"));

            // Escape leaves without a change.
            m_game.Click("WelcomeClickLabel");
            m_game.Click("Ann");
            m_game.Press(Keys.Escape);
            Assert.Equal("MainMenu", m_game.Screen);
            Assert.Equal("Bob", m_game.Do(() => Profiles.CurrentProfileName));
        }

        [Fact]
        public void DeleteProfileRemovesTheSelectedOneButNeverTheLast()
        {
            // Cid is not current, so deleting it leaves the current profile in place.
            AtMainMenu("Ann", "Bob", "Cid");

            m_game.Click("WelcomeClickLabel");
            m_game.Click("Cid");
            m_game.Click("DeleteProfileButtonText");
            Assert.Equal("DeleteProfile", m_game.Screen);
            // Enter confirms the deletion prompt.
            m_game.Press(Keys.Enter);
            Assert.Equal("ManageProfiles", m_game.Screen);
            Assert.Equal(new[] { "Ann", "Bob" }, ProfileNames());

            // The current profile, first in the list: the one left is loaded in its place.
            m_game.Click("Ann");
            // The Delete key opens the same prompt, confirmed here with OK.
            m_game.Press(Keys.Delete);
            m_game.Click("OkButtonText");
            Assert.Equal(new[] { "Bob" }, ProfileNames());
            // With one profile left, the delete button is disabled.
            Assert.False(m_game.Do(() => m_game.Shown().Any(c => c.Text == GameFixture.Text("DeleteProfileButtonText") && c.Enabled)));
            m_game.Click("OkButtonText");
            Assert.Equal("MainMenu", m_game.Screen);
            Assert.Equal("Bob", m_game.Do(() => GameConfig.CurrentConfig.CurrentProfile.Name));

            m_game.Quit();
            // A new start with the single remaining profile must still reach the main menu.
            m_game.StartToMenu();
            Assert.Equal("MainMenu", m_game.Screen);
        }

        [Fact]
        public void SettingsChangeDifficultyAndSoundAndAreSaved()
        {
            AtMainMenu("Ann");
            int difficulty = m_game.Do(() => GameConfig.CurrentConfig.CurrentDifficultyLevelIndex);
            int levels = m_game.Do(() => GameConfig.CurrentConfig.DifficultyLevels.Count);
            // Values before the changes, so the checks below are relative to them.
            bool mute = m_game.Do(() => GameOptions.CurrentGameOptions.Mute);

            m_game.Click("SettingsLabel");
            m_game.ClickButton("nextDifficultyLevelButton");
            m_game.Click("AudioSettingsTabTitle");
            // Single also checks that the audio tab shows exactly one check box.
            Microsoft.Xna.Framework.Rectangle box = m_game.Do(() => m_game.Shown().OfType<CheckBox>().Single().AbsoluteRect);
            m_game.Click(box.Center.X, box.Center.Y);
            m_game.Click("OkButtonText");

            Assert.Equal("MainMenu", m_game.Screen);
            // The index wraps: with three levels, index 2 becomes 0.
            Assert.Equal((difficulty + 1) % levels, m_game.Do(() => GameConfig.CurrentConfig.CurrentDifficultyLevelIndex));
            Assert.Equal(!mute, m_game.Do(() => GameOptions.CurrentGameOptions.Mute));
            // The element's text is read through XElement's explicit bool conversion.
            Assert.Equal(!mute, (bool)XDocument.Load(OptionsFile).Root.Element("Mute"));
        }

        [Fact]
        public void HelpPagesAndCreditsCloseOnClicks()
        {
            AtMainMenu("Ann");

            m_game.Click("HelpLabel");
            Assert.Equal("Help", m_game.Screen);
            // The first two clicks keep Help open; the third returns to the main menu.
            m_game.Click(400, 300);
            m_game.Click(400, 300);
            Assert.Equal("Help", m_game.Screen);
            m_game.Click(400, 300);
            Assert.Equal("MainMenu", m_game.Screen);

            m_game.Click("CreditsLabel");
            // Credits show as an image over the main menu rather than a screen of their own, so
            // the screen stays MainMenu.
            Assert.True(m_game.Do(() => m_game.Shown().OfType<ImageBox>().Any(i => i.Image == GameConfig.CurrentConfig.GUIPrefabs.CreditsImage)));
            m_game.Click(400, 300);
            Assert.False(m_game.Do(() => m_game.Shown().OfType<ImageBox>().Any(i => i.Image == GameConfig.CurrentConfig.GUIPrefabs.CreditsImage)));
            Assert.Equal("MainMenu", m_game.Screen);
        }

        [Fact]
        public void QuitSavesProfileAndOptionsForTheNextStart()
        {
            // Bob is listed first and loaded; both files are deleted so that only the quit can
            // write them again.
            AtMainMenu("Bob", "Ann");
            File.Delete(SavesFile);
            File.Delete(OptionsFile);

            m_game.Click("QuitGameLabel");
            m_game.WaitEnd();
            Assert.True(File.Exists(OptionsFile));
            m_game.StartToMenu();
            // The saved profile is found on the next start, so no CreateProfile follows.
            Assert.Equal(new[] { "Brand", "MainMenu" }, m_game.Entered);
            Assert.Equal("Bob", m_game.Do(() => GameConfig.CurrentConfig.CurrentProfile.Name));

            // The game also ends, saving, when its launcher is gone.
            File.Delete(SavesFile);
            m_game.StopLauncher();
            if (Process.GetProcesses().Any(p => p.ProcessName.Contains("Preloader")))
            {
                // Another run's launcher keeps this game going.
                m_game.Quit();
                return;
            }
            m_game.WaitEnd();
            // The file was deleted before the launcher stopped, so its presence shows the game
            // saved as it ended.
            Assert.True(File.Exists(SavesFile));
        }
    }
}

using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests.Screens
{
    /// <summary>
    /// The campaign jobs (map, level start, unit choice, shop) driven through the real game's
    /// screens with clicks and keys, checked on GameConfig, the toolbar and the profile.
    /// </summary>
    [Collection("Game")]
    public class CampaignJobTests
    {
        private readonly GameFixture m_game;

        public CampaignJobTests(GameFixture game)
        {
            m_game = game;
        }

        private static GameConfig Config
        {
            get { return GameConfig.CurrentConfig; }
        }

        /// <summary>
        /// Brings the game to the map with a fresh profile "Camp" as it would be after winning
        /// levels below maxLevel (each played once) and with the given money. Set here because a
        /// player needs minutes of play per level to get there.
        /// </summary>
        private void AtMap(int maxLevel, int currentLevel, bool tutorialFinished, int money = 0)
        {
            m_game.StartToMenu();
            for (int i = 0; i < 2 && m_game.Screen != "MainMenu"; i++)
            {
                // A level or dialog is left by starting anew, the first run's prompt by having a profile.
                m_game.Do(() =>
                {
                    if (string.IsNullOrEmpty(Config.ProfileManager.CurrentProfileName))
                    {
                        Config.LoadProfile(Config.ProfileManager.CreateProfile("Camp"));
                    }
                });
                m_game.Quit();
                m_game.StartToMenu();
            }
            Assert.Equal("MainMenu", m_game.Screen);
            m_game.Do(() =>
            {
                ProfileManager profiles = Config.ProfileManager;
                profiles.DeleteProfile("Camp");
                ProfileData profile = profiles.CreateProfile("Camp");
                profile.IsTutorialFinished = tutorialFinished;
                Config.LoadProfile(profile);
                Config.MaxLevelIndex = maxLevel;
                Config.CurrentLevelIndex = currentLevel;
                Config.Money = money;
                for (int i = 0; i < maxLevel; i++)
                {
                    Config.GameLevelsDescriptions[i].PlayCount = 1;
                }
            });
            m_game.Click("CampaignLabel");
            Assert.Equal("Map", m_game.Screen);
        }

        /// <summary>
        /// Text and enabled state of the map's shown level labels.
        /// </summary>
        private string[] LevelLabels()
        {
            return m_game.Do(() => ((List<Label>)m_game.Field("levelLabels")).Where(l => l.Visible)
                .Select(l => l.Text + (l.Enabled ? "" : " (locked)")).ToArray());
        }

        private void WaitScroll()
        {
            Assert.True(m_game.WaitFor(() => (float)m_game.Field("scrollTimer") == 0f, 600), "the planet scroll did not end");
        }

        private int Level
        {
            get { return m_game.Do(() => Config.CurrentLevelIndex); }
        }

        /// <summary>
        /// Screen rectangle of the shown control with the localized text, enabled or not.
        /// </summary>
        private Rectangle Rect(string stringId)
        {
            return m_game.Do(() => m_game.Shown().Last(c => c.Text == GameFixture.Text(stringId)).AbsoluteRect);
        }

        private string[] Toolbar()
        {
            return m_game.Do(() => Config.GameToolbar.Slots.Select(s => s.UnitInfo.EntitySettignsID).ToArray());
        }

        private void RightClickSlot(int index)
        {
            Point point = m_game.Do(() => Config.GameToolbar.Slots[index].Rectangle.Center);
            m_game.Move(point.X, point.Y);
            GameFixture.Xdotool("mousedown", "3");
            Assert.True(m_game.WaitFor(() => Mouse.GetState().RightButton == ButtonState.Pressed), "press not seen");
            m_game.Frames(2);
            GameFixture.Xdotool("mouseup", "3");
            Assert.True(m_game.WaitFor(() => Mouse.GetState().RightButton == ButtonState.Released), "release not seen");
            m_game.Frames(2);
        }

        [Fact]
        public void MapBrowsesPlanetsAndSelectsOnlyUnlockedLevels()
        {
            AtMap(2, 0, true);
            m_game.Do(() => Config.GameLevelsDescriptions[1].GoldStars = 3);
            Assert.Equal(new[] { "Landing", "Outpost" }, LevelLabels());

            // [S] moves down to the planet's last level and no further.
            m_game.Press(Keys.S);
            m_game.Press(Keys.S);
            Assert.Equal(1, Level);
            Assert.Equal(GameFixture.Text("ID_Level02Description"), m_game.Do(() => ((Label)m_game.Field("infoLabel")).Text));
            Assert.Equal(3, m_game.Do(() => ((List<ImageBox>)m_game.Field("stars")).Count(s => s.Image == Config.GUIPrefabs.GoldStar)));

            // The next planet: its first level is selected, the one past MaxLevelIndex is locked.
            m_game.Press(Keys.D);
            WaitScroll();
            Assert.Equal(new[] { "Hive", "Nest (locked)" }, LevelLabels());
            Assert.Equal(2, Level);
            Rectangle nest = Rect("ID_Level04Title");
            m_game.Click(nest.Center.X, nest.Center.Y);
            m_game.Press(Keys.S);
            Assert.Equal(2, Level);

            // Back on the first planet the selection comes into its range; a click selects.
            m_game.Press(Keys.A);
            WaitScroll();
            Assert.Equal(0, Level);
            m_game.Click("ID_Level02Title");
            Assert.Equal(1, Level);

            m_game.Press(Keys.Escape);
            Assert.Equal("MainMenu", m_game.Screen);
        }

        [Fact]
        public void PlayStartsTheTutorialLevelFirstThenGoesThroughUnitChoice()
        {
            // First play of level 0: straight into the tutorial level, saved at its start.
            AtMap(0, 0, false);
            File.Delete(Path.Combine(PathHelper.SavesDirectory, "Profiles.dat"));
            m_game.Press(Keys.Space);
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != null, 600));
            Assert.True(m_game.Do(() => Config.CurrentLevel.IsTutorialLevel));
            Assert.True(File.Exists(Path.Combine(PathHelper.SavesDirectory, "Profiles.dat")));

            // Level 0 replayed, or level 1 first played, before the tutorial is finished.
            AtMap(1, 0, false);
            m_game.Click("PlayButtonText");
            Assert.Equal("ChooseUnitsTutorial", m_game.Screen);
            AtMap(1, 1, false);
            m_game.Press(Keys.Space);
            Assert.Equal("ChooseUnitsTutorial", m_game.Screen);

            // Otherwise unit choice, then a plain level with the toolbar in game.
            AtMap(1, 0, true);
            m_game.Press(Keys.Space);
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Press(Keys.Space);
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != null, 600));
            Assert.False(m_game.Do(() => Config.CurrentLevel.IsTutorialLevel));
            Assert.True(m_game.Do(() => Config.GameToolbar.IsInGame));
        }

        [Fact]
        public void RetryThroughTheShopStartsTheLevelAfresh()
        {
            AtMap(1, 1, true);
            m_game.Press(Keys.Space);
            m_game.Press(Keys.Space);
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != null, 600));
            GameLevel paused = m_game.Do(() => Config.CurrentLevel);

            m_game.Press(Keys.Escape);
            m_game.Click("RetryButtonText");
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Click("ShopButtonText");
            m_game.Press(Keys.Escape);
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Press(Keys.Space);
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay" && Config.CurrentLevel != paused, 600), "the paused level was resumed");
        }

        [Fact]
        public void ChooseUnitsFillsTheToolbarWithUnlockedUnits()
        {
            AtMap(1, 1, true);
            m_game.Do(() => Config.UnitsInfo.First(u => u.EntitySettignsID == "ID_RifleMarine").IsNew = true);
            m_game.Press(Keys.Space);
            Assert.Equal("ChooseUnits", m_game.Screen);
            string[] Choosable() => m_game.Do(() => ((List<Button>)m_game.Field("unitItems"))
                .Where(b => b.Enabled).Select(b => ((UnitInfo)b.Tag).EntitySettignsID).ToArray());
            // The toolbar's units are taken, those unlocked by later levels locked.
            Assert.Equal(new[] { "ID_Engineer", "ID_FlamethrowerMarine" }, Toolbar());
            Assert.Equal(new[] { "ID_RifleMarine" }, Choosable());

            // Adding a unit clears its "new" mark; the third slot fills the unlocked toolbar.
            m_game.Click("ID_RifleMarineTitle");
            Assert.Equal(new[] { "ID_Engineer", "ID_FlamethrowerMarine", "ID_RifleMarine" }, Toolbar());
            Assert.False(m_game.Do(() => Config.UnitsInfo.First(u => u.EntitySettignsID == "ID_RifleMarine").IsNew));
            Assert.Empty(Choosable());

            // A right click takes a removable slot off, never the fixed engineer.
            RightClickSlot(1);
            RightClickSlot(0);
            Assert.Equal(new[] { "ID_Engineer", "ID_RifleMarine" }, Toolbar());
            Assert.Equal(new[] { "ID_FlamethrowerMarine" }, Choosable());

            m_game.Press(Keys.Escape);
            Assert.Equal("Map", m_game.Screen);
        }

        [Fact]
        public void ShopSellsAnUpgradeForItsCostOnly()
        {
            AtMap(1, 1, true, 150);
            m_game.Press(Keys.Space);
            m_game.Click("ShopButtonText");
            Assert.Equal("Shop", m_game.Screen);
            int RifleLevel() => m_game.Do(() => Config.UnitsInfo.First(u => u.EntitySettignsID == "ID_RifleMarine").Upgrade.CurrentLevel);

            // Cancel leaves money and level alone.
            m_game.Click("ID_RifleMarineTitle");
            Assert.Equal("Upgrade", m_game.Screen);
            m_game.Press(Keys.Escape);
            Assert.Equal("Shop", m_game.Screen);
            Assert.Equal(150, m_game.Do(() => Config.Money));

            // The exact balance buys the first level; the next one (200) is out of reach.
            m_game.Click("ID_RifleMarineTitle");
            m_game.Press(Keys.Enter);
            Assert.Equal("Shop", m_game.Screen);
            Assert.Equal(new[] { 0, 1 }, new[] { m_game.Do(() => Config.Money), RifleLevel() });
            Rectangle rifle = Rect("ID_RifleMarineTitle");
            m_game.Click(rifle.Center.X, rifle.Center.Y);
            Assert.Equal("Shop", m_game.Screen);
            Assert.Equal(1, RifleLevel());

            m_game.Press(Keys.Escape);
            Assert.Equal("ChooseUnits", m_game.Screen);
        }
    }
}

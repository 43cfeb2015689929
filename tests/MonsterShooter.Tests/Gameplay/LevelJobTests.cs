/*
 * Drives the first campaign level through the shared GameFixture. Each test first gets a prepared
 * profile and the main menu from AtMainMenu, then walks the menu screens into GamePlay and acts
 * with pointer moves, clicks and held keys. Game state is read and written inside m_game.Do, and
 * waits are counted in frames with WaitFor and Frames. Private members of GameLevel and
 * TutorialLevel are reached by reflection. Place and OnScreen let a test put entities into the
 * running level and turn world points into pixels it can click.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EngineCore.Common.Cameras;
using JigLibX.Collision;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Common;
using MonsterShooter.Gameplay.Common.AI.Actions;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Common.Profiles;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Scene.Nodes;
using TomShane.Neoforce.Controls;
using Xunit;

namespace MonsterShooter.Tests.Gameplay
{
    /// <summary>
    /// The jobs inside a level (tutorial, camera, toolbar, crystals and coins, grenades,
    /// airstrikes) on the shipped campaign's first level, driven with clicks and keys through the
    /// real GamePlay screen. Every frame runs the game's own loop, so the Lua-scripted units act
    /// in game time as in play.
    /// </summary>
    [Collection("Game")]
    public class LevelJobTests
    {
        /// <summary>
        /// One game is shared by every test in the Game collection, so a test cannot assume the
        /// screen or profile a previous test left behind; AtMainMenu resets both.
        /// </summary>
        private readonly GameFixture m_game;

        public LevelJobTests(GameFixture game)
        {
            m_game = game;
        }

        /// <summary>
        /// Config, Level and Camera are read anew on each access, so after a level restart they
        /// refer to the new level rather than a stale one.
        /// </summary>
        private static GameConfig Config
        {
            get { return GameConfig.CurrentConfig; }
        }

        private static GameLevel Level
        {
            get { return Config.CurrentLevel; }
        }

        private static ArcCamera Camera
        {
            // The cast throws if the active camera is not an ArcCamera.
            get { return (ArcCamera)Level.Map.SceneGraph.ActiveCamera; }
        }

        private static List<GameButton> GrenadeIcons
        {
            // Reads GameLevel's private icon list by reflection and returns that live list, so
            // reads taken after a unit is deployed see the icons it added.
            get { return (List<GameButton>)typeof(GameLevel).GetField("m_icons", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Level); }
        }

        /// <summary>
        /// Loads the named profile (made anew when fresh), lets setup change it, and brings the
        /// game to the main menu.
        /// </summary>
        private void AtMainMenu(string name, bool fresh, System.Action setup)
        {
            // A game that has ended, for example after a test left it broken, is started again
            // before the profile is touched.
            if (m_game.HasEnded)
            {
                m_game.Start();
            }
            m_game.Do(() =>
            {
                ProfileManager profiles = Config.ProfileManager;
                // With fresh set, an existing profile is deleted so that the one created next
                // starts from defaults; otherwise the saved profile is reused with whatever
                // earlier tests left in it.
                if (fresh && profiles.GetProfileByName(name) != null)
                {
                    profiles.DeleteProfile(name);
                }
                if (profiles.GetProfileByName(name) == null)
                {
                    profiles.CreateProfile(name);
                }
                // The profile is loaded before setup runs, so setup's changes land on the loaded
                // profile and not on whichever one was current before.
                Config.LoadProfile(profiles.GetProfileByName(name));
                setup();
            });
            // Any other screen, such as a level from an earlier test, is left by quitting;
            // StartToMenu then brings the game to the main menu from either state.
            if (m_game.Screen != "Brand" && m_game.Screen != "MainMenu")
            {
                m_game.Quit();
            }
            m_game.StartToMenu();
        }

        /// <summary>
        /// Plays the first level, not as the tutorial: Map, ChooseUnits, GamePlay.
        /// </summary>
        private void PlayLevel()
        {
            // As the tutorial's end (ShopTutorial) and its level's first win would leave the profile.
            AtMainMenu("Ann", false, () =>
            {
                Config.CurrentLevelIndex = 0;
                Config.GameLevelsDescriptions[0].PlayCount = 1;
                Config.CurrentProfile.IsTutorialFinished = true;
            });
            // The first Play on the map leads to unit choice, and the second Play starts the
            // level; the level loads over several frames, hence the wait.
            m_game.Click("CampaignLabel");
            m_game.Click("PlayButtonText");
            Assert.Equal("ChooseUnits", m_game.Screen);
            m_game.Click("PlayButtonText");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay"));
            Assert.False(m_game.Do(() => Level.IsTutorialLevel));
        }

        private void ClickAt(System.Func<Rectangle> rectangle)
        {
            // The centre is read again after the move because some controls, the toolbar among
            // them, lay out differently while the pointer is over them, so the first centre can be
            // stale.
            Point point = m_game.Do(() => rectangle().Center);
            m_game.Move(point.X, point.Y);
            point = m_game.Do(() => rectangle().Center);
            m_game.Click(point.X, point.Y);
        }

        private void ClickSlot(int index)
        {
            // On this level slot 0 holds the engineer and slot 1 the flamethrower marine, as the
            // toolbar test checks.
            ClickAt(() => Config.GameToolbar.GetSlot(index).Rectangle);
        }

        /// <summary>
        /// Screen point of a world point under the level's camera (on the game thread).
        /// </summary>
        private static Point OnScreen(Vector3 position)
        {
            // With an identity world matrix the projection gives viewport pixels directly; the
            // depth is dropped and the coordinates are truncated to whole pixels.
            Vector3 point = Camera.Viewport.Project(position, Camera.Projection, Camera.View, Matrix.Identity);
            return new Point((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// Places an entity in the level as the level's spawns and ActionDropMoney do (on the
        /// game thread; its body joins the level's physics, as inside the level's update).
        /// </summary>
        private static EntityNode Place(string id, Vector3 position)
        {
            // JigLibX bodies register with the static current physics system, so it must point at
            // the level's physics before Initialize creates the body.
            PhysicsSystem.CurrentPhysicsSystem = Level.Map.Physics;
            EntityNode node = new EntityNode();
            node.EntitySettingsID = id;
            node.Position = position;
            node.Initialize(Level.Map.Game, Level.Map.SceneGraph);
            // Only once it is added to the scene graph is the node updated and found by scene
            // searches such as FindAllNodes.
            Level.Map.SceneGraph.AddNode(node);
            return node;
        }

        private bool Banner(string stringId, int frames = 600)
        {
            // Compares against the localized text of the string id; returns false on timeout
            // rather than throwing, so callers can assert with their own message.
            string text = GameFixture.Text(stringId);
            return m_game.WaitFor(() => m_game.Shown().Any(c => c.Text == text), frames);
        }

        /// <summary>
        /// Clicks the tutorial banner that shows the task, once its one second has passed.
        /// </summary>
        private void ClickBanner(string stringId)
        {
            Assert.True(Banner(stringId), stringId);
            m_game.Frames(70);
            // The text is shown in a child control, so its parent's rectangle, the whole banner,
            // is clicked; Single throws if the text is shown twice or has gone.
            ClickAt(() => m_game.Shown().Single(c => c.Text == GameFixture.Text(stringId)).Parent.AbsoluteRect);
        }

        private void Hold(string key, int frames)
        {
            // The key is held at the OS level for the given frames; the five frames after keyup
            // let the release be seen before the next step.
            GameFixture.Xdotool("keydown", key);
            m_game.Frames(frames);
            GameFixture.Xdotool("keyup", key);
            m_game.Frames(5);
        }

        [Fact]
        public void TutorialTeachesTheLevelThenTheLoadoutAndTheShop()
        {
            // A fresh profile has not finished the tutorial, so the first Play goes straight to
            // the tutorial level without unit choice.
            AtMainMenu("Tutee", true, () => { });
            m_game.Click("CampaignLabel");
            m_game.Click("PlayButtonText");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "GamePlay"));
            Assert.True(m_game.Do(() => Level.IsTutorialLevel));

            Assert.True(Banner("ID_Task1Description"));
            // Leaving the pointer at the right edge scrolls the camera, as the left edge does in
            // the camera test.
            m_game.Move(1279, 500);
            ClickBanner("ID_Task15Description");
            ClickBanner("ID_Task2Description");
            Assert.True(Banner("ID_Task25Description"));
            ClickAt(() => Config.GameHUD.CameraButton.Rectangle);
            Assert.True(Banner("ID_Task3Description"));
            ClickSlot(0);
            Assert.True(Banner("ID_Task4Description"));
            // The camera slides to the player base and stops on it.
            object slide = m_game.Do(() => typeof(TutorialLevel).GetField("m_cameraSlidingHelper", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Level));
            Vector3 target = m_game.Do(() => (Vector3)slide.GetType().GetField("m_targetLookup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(slide));
            Assert.True(m_game.WaitFor(() => Camera.Lookup == target), "the slide ended off its target");
            // After its first deployment slot 0 is charging and would refuse a click, so the test
            // waits for it to become Normal again.
            Assert.True(m_game.WaitFor(() => Config.GameToolbar.GetSlot(0).State == GameButtonState.Normal, 600));
            ClickSlot(0);
            Assert.True(Banner("ID_Task5Description"));
            ClickSlot(1);
            Assert.True(Banner("ID_Task6Description", 1200));
            ClickAt(() => GrenadeIcons[0].Rectangle);
            Assert.True(Banner("ID_Task7Description"));
            ClickAt(() => Config.GameHUD.AirstrikeButton.Rectangle);
            m_game.Click(640, 500);
            ClickBanner("ID_Task8Description");
            Assert.True(m_game.WaitFor(() => !m_game.Shown().Any(c => c.Text == GameFixture.Text("ID_Task8Description"))));
            // Units built is 3 because slot 0 was clicked twice and slot 1 once; one grenade and
            // one airstrike were used.
            Assert.Equal(new[] { 3, 1, 1 }, m_game.Do(() => new[] { Level.UnitsBuilt, Level.LevelStatistics.GrenadesThrowed, Level.LevelStatistics.AirstrikesUsed }));

            // Won at once with the full edition's cheat; the next level then opens the loadout
            // and shop lessons.
            foreach (Keys key in new[] { Keys.C, Keys.H, Keys.E, Keys.A, Keys.T, Keys.W })
            {
                // The keys spell the cheat word that wins the level at once.
                m_game.Press(key);
            }
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Victory"));
            m_game.Press(Keys.Enter);
            Assert.True(m_game.WaitFor(() => m_game.Screen == "Map"));
            m_game.Frames(30);
            m_game.Click("PlayButtonText");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "ChooseUnitsTutorial"));
            Assert.True(Banner("ID_ChooseUnitsTask1Description"));
            // The button is found by its Tag, the rifle marine's UnitInfo, since that is what ties
            // a unit item to its unit.
            ClickAt(() => m_game.Shown().OfType<Button>().Single(b => b.Tag == Config.GetUnitInfoByEntitySettingsID("ID_RifleMarine")).AbsoluteRect);
            Assert.True(Banner("ID_ChooseUnitsTask2Description"));
            m_game.Click("ShopButtonText");
            Assert.True(m_game.WaitFor(() => m_game.Screen == "ShopTutorial"));
            Assert.True(Banner("ID_ShopTask1Description"));
            m_game.Click("ID_TabSkills");
            // The tutorial counts as finished only after the last shop banner is clicked, not when
            // the skills tab is opened.
            Assert.False(m_game.Do(() => Config.CurrentProfile.IsTutorialFinished));
            ClickBanner("ID_ShopTask2Description");
            Assert.True(m_game.Do(() => Config.CurrentProfile.IsTutorialFinished));
        }

        [Fact]
        public void CameraMovesRotatesAndZoomsWithinTheLevelLimitsAndRecentres()
        {
            PlayLevel();
            Vector3 lookup = m_game.Do(() => Camera.Lookup);
            // Forward runs from the camera to its look-at point; W must move the look-at point
            // along it by more than 10 units while keeping its height.
            Vector3 forward = m_game.Do(() => Camera.Lookup - Camera.Position);
            Hold("w", 20);
            Vector3 moved = m_game.Do(() => Camera.Lookup) - lookup;
            Assert.True(Vector3.Dot(moved, forward) > 10 && moved.Y == 0, "W moves along the ground: " + moved);

            float phi = m_game.Do(() => Camera.Phi);
            Hold("q", 20);
            // Twenty frames of Q must turn phi by more than 10 degrees.
            Assert.True(m_game.Do(() => Camera.Phi) > phi + MathHelper.ToRadians(10));
            float r = m_game.Do(() => Camera.R);
            // X11 button 5 is the wheel down, and three wheel steps must change the orbit radius
            // R.
            GameFixture.Xdotool("click", "--repeat", "3", "--delay", "10", "5");
            m_game.Frames(5);
            Assert.NotEqual(r, m_game.Do(() => Camera.R));

            // The mouse at the left edge scrolls until the level's scroll box stops it.
            m_game.Move(1, 500);
            m_game.Frames(150);
            // The pointer at the left edge moves the look-at point towards the CameraScroll box's
            // maximum Z, and it stops exactly there.
            Assert.Equal(m_game.Do(() => Level.Map.SceneGraph.FindByName("CameraScroll").AABB.Max.Z), m_game.Do(() => Camera.Lookup.Z));
            m_game.Move(640, 500);
            // Thirty wheel-up steps are more than enough to reach the zoom limit, so R must end
            // clamped at the level's MaxZoom.
            GameFixture.Xdotool("click", "--repeat", "30", "--delay", "10", "4");
            m_game.Frames(10);
            Assert.Equal(m_game.Do(() => Level.LevelDescription.MaxZoom), m_game.Do(() => Camera.R));

            ClickAt(() => Config.GameHUD.CameraButton.Rectangle);
            m_game.Frames(40);
            // The camera button returns the camera to R 80, alpha 45 degrees and phi 0; the values
            // are rounded to one decimal because the return is animated.
            Assert.Equal(new[] { 80f, 45f, 0f }, m_game.Do(() => new[] { Camera.R, MathHelper.ToDegrees(Camera.Alpha), MathHelper.ToDegrees(Camera.Phi) }).Select(v => (float)System.Math.Round(v, 1)));
        }

        [Fact]
        public void ToolbarSlotDeploysItsUnitForItsCostAndIsRefusedWithoutCrystals()
        {
            PlayLevel();
            // Away from the pointer the row of all MaxSlots positions is centred, though only two
            // are filled.
            m_game.Move(640, 300);
            GameToolbarSettings bar = m_game.Do(() => Config.GUIPrefabs.GameToolbarSettings);
            // Left edge of the centred row: (viewport width − MaxSlots·(WidthMin+Spacing) +
            // Spacing) / 2, since there is no gap after the last slot; with, say, width 1280, 8
            // slots, WidthMin 64 and Spacing 8 this is (1280 − 576 + 8) / 2 = 356.
            int left = (m_game.Do(() => m_game.Game.GraphicsDevice.Viewport.Width) - bar.MaxSlots * (bar.WidthMin + bar.Spacing) + bar.Spacing) / 2;
            Assert.Equal(left, m_game.Do(() => Config.GameToolbar.GetSlot(0).Rectangle.X));
            int crystals = m_game.Do(() => Config.Crystals);
            Assert.Equal(m_game.Do(() => Level.LevelDescription.InitialCrystals), crystals);
            ClickSlot(0);
            EntityNode engineer = m_game.Do(() => Level.SpawnedHumans.Single());
            Assert.Equal("ID_Engineer", engineer.EntitySettingsID);
            // The unit appears within SpawnRadius of PlayerSpawn; the extra 2 units allow for the
            // frames in which it may already have moved.
            Assert.True(m_game.Do(() => Vector3.Distance(engineer.Position, Level.Map.SceneGraph.FindByName("PlayerSpawn").Position)) < m_game.Do(() => Level.LevelDescription.SpawnRadius) + 2);
            // This second click lands while the slot is charging, so it is refused: only one cost
            // is taken and no second engineer appears, as the unit list checked later shows.
            ClickSlot(0);
            Assert.Equal(crystals - m_game.Do(() => Config.GameToolbar.GetSlot(0).Cost), m_game.Do(() => Config.Crystals));
            Assert.Equal(GameButtonState.Charging, m_game.Do(() => Config.GameToolbar.GetSlot(0).State));

            // A player spends crystals on units first; here the balance is set just short of the
            // price, then to the exact price, which is allowed.
            int cost = m_game.Do(() => Config.GameToolbar.GetSlot(1).Cost);
            // At one crystal short the click is refused: the balance is unchanged and the slot
            // stays Normal rather than charging.
            m_game.Do(() => Config.Crystals = cost - 1);
            ClickSlot(1);
            Assert.Equal(cost - 1, m_game.Do(() => Config.Crystals));
            Assert.Equal(GameButtonState.Normal, m_game.Do(() => Config.GameToolbar.GetSlot(1).State));
            m_game.Do(() => Config.Crystals = cost);
            ClickSlot(1);
            Assert.Equal(0, m_game.Do(() => Config.Crystals));
            Assert.Equal(new[] { "ID_Engineer", "ID_FlamethrowerMarine" }, m_game.Do(() => Level.SpawnedHumans.Select(h => h.EntitySettingsID).ToArray()));
            // Two units built: the engineer and the marine; the refused clicks count for nothing.
            Assert.Equal(2, m_game.Do(() => Level.UnitsBuilt));
        }

        [Fact]
        public void EngineersMineCrystalsOverTimeAndAClickedCoinPaysItsValue()
        {
            PlayLevel();
            ClickSlot(0);
            // The energy cells' combined health is what engineers mine away, so the drop in that
            // total measures how much was mined.
            System.Func<float> cells = () => Level.Map.SceneGraph.FindAllNodes("EntityNode").OfType<EntityNode>().Where(n => n.EntitySettingsID == "ID_EnergyCell").Sum(n => n.Health);
            float full = m_game.Do(cells);
            int crystals = m_game.Do(() => Config.Crystals);
            m_game.Frames(600);
            float mined = full - m_game.Do(cells);
            Assert.True(mined >= 20, "mined " + mined);
            // Crystals must rise by at least the mined amount; they are not required to match it
            // exactly.
            Assert.True(m_game.Do(() => Config.Crystals) - crystals >= mined);

            // A killed alien drops coins (ActionDropMoney); one is placed where the camera looks.
            EntityNode coin = m_game.Do(() => Place("ID_GoldCoin", new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z)));
            // The coin's value is held in its settings' Health1, so the expected balance is the
            // current money plus that value.
            int money = m_game.Do(() => Config.Money) + coin.EntitySettings.Health1;
            m_game.Frames(5);
            // A zero-size rectangle at the coin's projected point makes ClickAt click exactly
            // there, projecting again after the move in case the camera shifted.
            ClickAt(() => new Rectangle(OnScreen(coin.Position), Point.Zero));
            // A collected coin is marked for deletion, which shows that the click reached it.
            Assert.True(m_game.WaitFor(() => coin.NeedToDelete, 120));
            Assert.Equal(money, m_game.Do(() => Config.Money));
        }

        [Fact]
        public void MeleeActionsBuiltWithALinkTheUnitLacksDoNothing()
        {
            PlayLevel();
            // The constructors accept a link name the unit does not have; Process then does nothing.
            int gained = m_game.Do(() =>
            {
                // Everything runs in one Do, so no game frame runs between placing the engineer,
                // processing the actions and reading the balance.
                EntityNode engineer = Place("ID_Engineer", new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z));
                Dictionary<string, object> variables = new Dictionary<string, object> { { "Common.Target", Level.EnemyBase } };
                int crystals = Config.Crystals;
                new ActionAttackMelee(engineer, "NoSuchLink", 1, "TurnLeft", "TurnRight", "Stand", 1).Process(2, variables);
                new ActionAttackMelee2(engineer, "NoSuchLink").Process(2, variables);
                new ActionGrabCrystals(engineer, "NoSuchLink").Process(2, variables);
                return Config.Crystals - crystals;
            });
            Assert.Equal(0, gained);
        }

        [Fact]
        public void TurretDropsItsSecondGunWhenItsWeaponsUpgradeRisesPastTheTwoGunLevel()
        {
            PlayLevel();
            object[] seconds = m_game.Do(() =>
            {
                TurretUpgrade upgrade = Config.GetFirstUpgradeByType<TurretUpgrade>();
                int level = upgrade.CurrentLevel;
                EntityNode turret = Place("ID_HumanTurret", new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z));
                ActionHumanTurretCheckWeapons guns = new ActionHumanTurretCheckWeapons(turret, "Gun1", "Gun2L", "Gun2R", "Gun3", "Gun4");
                Dictionary<string, object> variables = new Dictionary<string, object>();
                // Each Process call reads the upgrade's current level; at WeaponsLevel1 the second
                // weapon link is expected to be the Gun2R link.
                upgrade.CurrentLevel = upgrade.WeaponsLevel1;
                guns.Process(0.016f, variables);
                object twoGuns = variables.GetValueOrDefault("Common.CurrentWeaponLink2");
                upgrade.CurrentLevel = upgrade.WeaponsLevel2;
                guns.Process(0.016f, variables);
                // The upgrade level is restored because the profile is shared with the tests that
                // follow.
                upgrade.CurrentLevel = level;
                return new[] { twoGuns, turret.FindLink("Gun2R"), variables.GetValueOrDefault("Common.CurrentWeaponLink2") };
            });
            // The same node must be returned, not an equal copy, so Same is used.
            Assert.Same(seconds[1], seconds[0]);
            Assert.Null(seconds[2]);
        }

        [Fact]
        public void GrenadeIconThrowsAGrenadeThatBlastsTheEnemiesAroundItsFall()
        {
            PlayLevel();
            // Deploying the flamethrower marine adds exactly one grenade icon, which starts out
            // charging.
            ClickSlot(1);
            GameButton icon = m_game.Do(() => GrenadeIcons.Single());
            EntityNode marine = m_game.Do(() => Level.SpawnedHumans.Single());
            Assert.Equal(GameButtonState.Charging, icon.State);
            Assert.True(m_game.WaitFor(() => icon.State == GameButtonState.Normal, 600));

            // An alien such as the first wave brings (after 25 s) in the marine's way, out of reach
            // of his flames but where the grenade comes down; the mouse waits on the icon.
            m_game.Move(m_game.Do(() => icon.Rectangle.Center.X), m_game.Do(() => icon.Rectangle.Center.Y));
            EntityNode alien = m_game.Do(() =>
            {
                Vector3 direction;
                marine.GetDirection(out direction);
                // The marine's facing is flattened onto the ground and normalised, so the alien
                // stands 10 units straight ahead of him at his own height.
                direction.Y = 0;
                return Place("ID_Alien", marine.Position + Vector3.Normalize(direction) * 10);
            });
            float health = alien.Health;
            Point center = m_game.Do(() => icon.Rectangle.Center);
            m_game.Click(center.X, center.Y);
            // The click throws at once: the statistic counts it and the icon goes back to
            // charging.
            Assert.Equal(1, m_game.Do(() => Level.LevelStatistics.GrenadesThrowed));
            Assert.Equal(GameButtonState.Charging, icon.State);
            Assert.True(m_game.WaitFor(() => Level.Map.SceneGraph.FindAllNodes("GrenadeNode").Count == 0, 120));
            // The alien must lose at least 60 health, or reach 0 if it had less; with 50 health
            // the bound is max(0, −10) = 0.
            Assert.True(m_game.Do(() => alien.Health) <= System.Math.Max(0, health - 60), "alien health " + alien.Health);
        }

        [Fact]
        public void AGrenadeAndARocketBlastOnceThoughTouchingAgainBeforeTheirRemoval()
        {
            PlayLevel();
            // Touching two skins in one physics step (the ground and a wall, or an alien and the
            // ground) calls the callback twice before the scene removes the node. A big alien
            // beside the blasts counts the damage.
            float[] damage = m_game.Do(() =>
            {
                Vector3 at = new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z);
                EntityNode alien = Place("ID_BigAlien", at + Vector3.UnitX);
                // A bare skin with no owner stands in for the ground; both calls of each pair come
                // in the same Do, before any frame could remove the node.
                CollisionSkin ground = new CollisionSkin(null);
                GrenadeNode grenade = new GrenadeNode();
                grenade.Army = 1;
                grenade.Settings = (ExplosiveWeaponSettings)Level.Map.SceneGraph.ResourceManager.GetObject("W_Grenade", "WeaponSettings");
                grenade.Position = at;
                grenade.Initialize(Level.Map.Game, Level.Map.SceneGraph);
                Level.Map.SceneGraph.AddNode(grenade);
                float full = alien.Health;
                grenade.OnCollision(null, ground);
                grenade.OnCollision(null, ground);
                float blasted = alien.Health;

                // A rocket as the airstrike fires it.
                RangedWeaponSettings airstrike = (RangedWeaponSettings)Level.Map.SceneGraph.ResourceManager.GetObject("W_Airstrike", "WeaponSettings");
                BulletNode rocket = new BulletNode();
                rocket.BulletSettings = airstrike.BulletSettings;
                rocket.Position = at;
                rocket.Army = 1;
                rocket.Damage = airstrike.Damage;
                rocket.DamageRadius = airstrike.DamageRadius;
                rocket.Initialize(Level.Map.Game, Level.Map.SceneGraph);
                Level.Map.SceneGraph.AddNode(rocket);
                rocket.OnCollision(null, ground);
                rocket.OnCollision(null, ground);
                // Damage taken is scaled by 1 − DamageResistance, so with damage 100 and
                // resistance 0.25 one blast costs 75, and a blast counted twice would cost 150.
                float taken = 1 - alien.DamageResistance;
                return new[] { full - blasted, blasted - alien.Health, grenade.Settings.Damage * taken, airstrike.Damage * taken };
            });
            // The first two values are the measured losses and the last two the expected ones;
            // they are compared to three decimal places.
            Assert.Equal(damage[2], damage[0], 3);
            Assert.Equal(damage[3], damage[1], 3);
        }

        [Fact]
        public void AUnitTargetsTheEnemyItsPriorityListNamesBeforeANearerOne()
        {
            PlayLevel();
            // The flamethrower marine puts aliens first; a spitter nearer to him entered the
            // scene before the alien.
            string target = m_game.Do(() =>
            {
                Vector3 at = new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z);
                EntityNode marine = Place("ID_FlamethrowerMarine", at);
                // The spitter is 3 units away and placed first, the alien 8 units away.
                Place("ID_Spitter", at + new Vector3(3, 0, 0));
                Place("ID_Alien", at + new Vector3(0, 0, 8));
                EntityNode found;
                marine.FindClosestEntity(out found, RadiusType.SearchRadius1);
                return found.EntitySettingsID;
            });
            Assert.Equal("ID_Alien", target);
        }

        [Fact]
        public void AnEntityWhoseSettingsAreMissingIsPlacedAndRemovedWithoutFault()
        {
            PlayLevel();
            // Hidden: the error model it shows belongs to the process's first game, and the tests
            // run several games in one process.
            EntityNode lost = m_game.Do(() =>
            {
                EntityNode node = Place("ID_NoSuchEntity", new Vector3(Camera.Lookup.X, 0.5f, Camera.Lookup.Z));
                // The node is updated with null settings for ten frames, and then the test checks
                // that it is still in the scene.
                node.IsVisible = false;
                return node;
            });
            m_game.Frames(10);
            Assert.True(m_game.Do(() => lost.EntitySettings == null && Level.Map.SceneGraph.FindAllNodes("EntityNode").Contains(lost)));
            m_game.Do(() => lost.NeedToDelete = true);
            // Two frames are enough for the scene to remove a node marked for deletion.
            m_game.Frames(2);
            Assert.DoesNotContain(lost, m_game.Do(() => Level.Map.SceneGraph.FindAllNodes("EntityNode").ToList()));
        }

        [Fact]
        public void AirstrikeIsAimedWithTheMouseAndRainsRocketsOnTheEnemyBase()
        {
            PlayLevel();
            m_game.Move(1279, 500);
            // EnemyBase's AABB is reached through the INode interface; the camera scrolls right
            // until the whole base is inside the view frustum.
            Assert.True(m_game.WaitFor(() => Camera.GetFrustum().Contains(((global::EngineCore.Scene.Nodes.INode)Level.EnemyBase).AABB) == ContainmentType.Contains, 300));
            GameButton button = m_game.Do(() => Config.GameHUD.AirstrikeButton);
            ClickAt(() => button.Rectangle);
            Assert.Equal(GameButtonState.Selected, button.State);
            // A right-button press cancels the selected airstrike, returning the button to Normal.
            GameFixture.Xdotool("mousedown", "3");
            Assert.True(m_game.WaitFor(() => button.State == GameButtonState.Normal));
            GameFixture.Xdotool("mouseup", "3");

            // F selects the airstrike again without the mouse.
            m_game.Press(Keys.F);
            Assert.Equal(GameButtonState.Selected, button.State);
            int crystals = m_game.Do(() => Config.Crystals);
            float health = m_game.Do(() => Level.EnemyBase.Health);
            // Y is zeroed so the aim point lies on the ground under the base.
            Point target = m_game.Do(() => OnScreen(Level.EnemyBase.Position * new Vector3(1, 0, 1)));
            m_game.Click(target.X, target.Y);
            Assert.Equal(1, m_game.Do(() => Level.LevelStatistics.AirstrikesUsed));
            // One airstrike launches six rockets, found by their name prefix.
            Assert.Equal(6, m_game.Do(() => Level.Map.SceneGraph.FindAllNodes("BulletNode").Count(b => b.Name.StartsWith("Airstrike bullet"))));
            Assert.True(m_game.WaitFor(() => Level.EnemyBase.Health <= health - 50, 300));
            Assert.True(m_game.Do(() => Config.Crystals) >= crystals);
            // Firing uses no crystals, and the button stays selected afterwards.
            Assert.Equal(GameButtonState.Selected, button.State);
        }
    }
}

/*
 * Runs one battle level on a loaded map: it places the bases, keeps lists of spawned monsters and
 * player units, and each frame counts down the level timer, removes deleted units, grants crystals
 * and turns monster wave descriptions into a queue that releases one monster per spawn interval.
 * Player units can carry grenade buttons that follow them on screen, and the airstrike fires a
 * spread of bullets at a clicked point. Crystals, money, difficulty, upgrades, the toolbar and the
 * HUD all live in the shared GameConfig.CurrentConfig, which this class both reads and writes. The
 * constructor must run first, Update, Draw and DrawUI then run each frame, and after Dispose the
 * instance can no longer be used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using EngineCore.Scene;
using Microsoft.Xna.Framework.Audio;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Materials;
using EngineCore.Common.Resources;
using MonsterShooter.Gameplay.Common.GUI;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Entities.Upgrades;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework.Graphics;

namespace MonsterShooter.Gameplay.Common
{
    /// <summary>
    /// Subclasses can override Update, Dispose and DrawUI and can reach the protected fields, such
    /// as needSpawnMonsters and m_timerEnabled, to change how spawning and the timer behave.
    /// </summary>
    public class GameLevel
    {
        #region Fields

        /// <summary>
        /// Owns the scene graph, physics and game reference that every spawn, lookup and draw below
        /// goes through; Dispose releases it.
        /// </summary>
        Map m_map;                  // уровень

        protected GameLevelDescription m_levelDescription;      // описание уровня

        /// <summary>
        /// Holds only monsters created by SpawnMonster. An entry leaves the list once its node has
        /// NeedToDelete set, and each such removal counts as one alien killed. Victory needs this
        /// list to be empty.
        /// </summary>
        List<EntityNode> m_spawnedMonsters;                     // спаунченные монстры
        /// <summary>
        /// Player units created by CreatePlayerUnit; each one removed after NeedToDelete is set
        /// counts as one unit lost, and that count lowers CurrentGoldBonus.
        /// </summary>
        protected List<EntityNode> m_spawnedHumans;

        /// <summary>
        /// Scratch list shared by ProcessMonsterRemove and ProcessHumanRemove, each of which clears
        /// it first. Removals are gathered here because removing from a list while a foreach walks
        /// it would throw.
        /// </summary>
        List<EntityNode> m_toRemove;                            // очистка

        /// <summary>
        /// Grenade buttons, each with its player unit stored in Tag; ProcessIconRemove drops a
        /// button once its unit is dead or deleted.
        /// </summary>
        protected List<GameButton> m_icons;
        List<GameButton> m_iconsToRemove;

        /// <summary>
        /// FIFO queue of entity settings IDs filled by the wave processors; ProcessSpawnPool takes
        /// the front entry each time the spawn interval passes.
        /// </summary>
        List<string> m_spawnPool;                               // пул монстров для спауна

        /// <summary>
        /// Stays at the origin when the named spawn node is missing from the scene graph.
        /// </summary>
        Vector3 m_playerUnitsPosition;                          // точка появления юнитов
        Vector3 m_enemyUnitsPosition;                           // точка появления монстров

        /// <summary>
        /// Null when the named node is missing or is not an EntityNode; a null enemy base makes
        /// Victory return true right away and stops all spawning.
        /// </summary>
        protected EntityNode m_enemyBase;                       // база чужих
        protected EntityNode m_playerBase;                      // база игрока

        CameraScrollNode m_cameraScrollNode;                    // движение камеры

        /// <summary>
        /// Seconds since the last regular wave fired, compared with the current wave's WaveTime.
        /// </summary>
        float m_currentTime;                                    // промежуток
        /// <summary>
        /// Seconds since the last monster left the spawn pool; it only grows while the pool holds
        /// entries.
        /// </summary>
        float m_currentSpawnTime;                               // промежуток между спаунами монстров
        /// <summary>
        /// Seconds since crystals were last granted, compared with CrystalAddPeriod.
        /// </summary>
        float m_crystalAddTime;                                 // промежуток

        /// <summary>
        /// Index into MonsterWaves. It stops at the last wave, so that wave then repeats for the
        /// rest of the level.
        /// </summary>
        int m_currentWave;                                      // текущая волна

        /// <summary>
        /// Counts down from LevelTime; Defeat reports a loss once it drops below zero.
        /// </summary>
        protected float m_currentLevelTime;                     // время уровня

        AirstrikeUpgrade m_airstrikeUpgrade;
        LevelGoldUpgrade m_levelGoldUpgrade;

        GameLevelStatistics m_levelStatistics;

        /// <summary>
        /// Holds the level-begin cue first. ProcessMusic replaces it with a loop cue each time the
        /// current cue stops playing.
        /// </summary>
        Cue m_levelSound;

        /// <summary>
        /// While set, Update skips the map update, the timer, removal, crystals and spawning, but
        /// camera clamping, icons, the toolbar and the HUD keep updating.
        /// </summary>
        protected bool m_pause;

        public bool IsTutorialLevel = false;        // этот уровень = обучение ?
        /// <summary>
        /// When false, the countdown is frozen, so the time-out branch of Defeat can never fire.
        /// </summary>
        protected bool m_timerEnabled = true;

        #endregion

        #region Create & Destroy

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="description">Описание уровня</param>
        /// <param name="game">Игра</param>
        /// <param name="materialsManager">Менеджер материалов</param>
        /// <param name="resourceManager">Менеджер ресурсов</param>
        public GameLevel(GameLevelDescription description, Microsoft.Xna.Framework.Game game,
            MaterialManager materialsManager, ResourceManager resourceManager)
        {
            TeaserMode = false;
            m_levelDescription = description;

            m_levelStatistics = new GameLevelStatistics();
            // Loaded before anything else, because every lookup and node creation below goes
            // through m_map.SceneGraph.
            m_map = Map.LoadMap(m_levelDescription.MapPath, game, materialsManager, resourceManager);

            m_map.Physics.IgnoreCollisionsPredicate = CollisionHelper.Instance;

            // The resource lookup result is cast to string, and the null check below means that a
            // missing cue leaves the level silent, with no exception.
            m_levelSound = EngineHelper.SafeGetCue((string)resourceManager.GetObject(m_levelDescription.LevelBeginSoundID, "Sound"));
            if (m_levelSound != null)
            {
                m_levelSound.Play();
            }            

            // зона смерти
            DeathZoneNode deathZone = new DeathZoneNode();
            // Placed 30 units below the origin, presumably under the playable ground, so units
            // that fall off the map reach it.
            deathZone.Position = new Vector3(0.0f, -30.0f, 0.0f);
            deathZone.Initialize(m_map.Game, m_map.SceneGraph);

            m_map.SceneGraph.AddNode(deathZone);

            m_spawnPool = new List<string>();

            // подбираем начальное кол-во кристалов
            GameConfig.CurrentConfig.Crystals = m_levelDescription.InitialCrystals;

            // Either lookup may return null; the positions then keep their Vector3.Zero defaults
            // set below.
            INode playerUnitsSpawn = m_map.SceneGraph.FindByName(m_levelDescription.PlayerUnitsSpawn);
            INode enemyUnitsSpawn = m_map.SceneGraph.FindByName(m_levelDescription.EnemyUnitsSpawn);

            // The as cast yields null when the node is missing or has another type, and later code
            // checks both bases for null.
            m_enemyBase = m_map.SceneGraph.FindByName(m_levelDescription.EnemyBase) as EntityNode;
            m_playerBase = m_map.SceneGraph.FindByName(m_levelDescription.PlayerBase) as EntityNode;

            DifficultyLevel difficulty = GameConfig.CurrentConfig.CurrentDifficultyLevel;
            if (difficulty != null)
            {
                // The difficulty is applied to the enemy base here and to each monster in
                // SpawnMonster.
                difficulty.Affect(m_enemyBase);
            }

            // ограничитель камеры
            m_cameraScrollNode = m_map.SceneGraph.FindByName(m_levelDescription.CameraScrollNodeName) as CameraScrollNode;

            m_playerUnitsPosition = Vector3.Zero;
            m_enemyUnitsPosition = Vector3.Zero;
            m_currentTime = 0.0f;
            m_currentSpawnTime = 0.0f;
            m_crystalAddTime = 0.0f;
            m_currentWave = 0;

            // The countdown starts at the full level length in seconds.
            m_currentLevelTime = m_levelDescription.LevelTime;  // в секундах

            // Either upgrade may be null: DoAirstrike then returns without firing, and AddMoney
            // skips the gold bonus step.
            m_airstrikeUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<AirstrikeUpgrade>();
            m_levelGoldUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<LevelGoldUpgrade>();

            if (playerUnitsSpawn != null)
            {
                m_playerUnitsPosition = playerUnitsSpawn.Position;
            }

            if (enemyUnitsSpawn != null)
            {
                m_enemyUnitsPosition = enemyUnitsSpawn.Position;
            }

            m_spawnedMonsters = new List<EntityNode>();
            m_spawnedHumans = new List<EntityNode>();

            m_toRemove = new List<EntityNode>();

            m_icons = new List<GameButton>();
            m_iconsToRemove = new List<GameButton>();
        }

        /// <summary>
        /// When false, Update runs no regular waves, no critical waves and no spawn pool, so
        /// monsters stop appearing.
        /// </summary>
        protected bool needSpawnMonsters = true;

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {    
            if (m_levelSound != null)
            {
                if (!m_levelSound.IsDisposed)
                {
                    // The cue is stopped only while it is still alive; one that is already
                    // disposed is just dropped.
                    m_levelSound.Stop(AudioStopOptions.Immediate);
                }
                m_levelSound = null;
            }

            if (m_map != null)
            {
                // The map is disposed before the reference is cleared, so its scene graph and
                // physics are released. Any later Update, Draw of the UI or property read that
                // touches these nulled fields will fail.
                m_map.Dispose();
                m_map = null;
            }

            m_levelDescription = null;

            if (m_spawnedMonsters != null)
            {
                m_spawnedMonsters.Clear();
                m_spawnedMonsters = null;
            }

            if (m_toRemove != null)
            {
                m_toRemove.Clear();
                m_toRemove = null;
            }

            if (m_spawnPool != null)
            {
                m_spawnPool.Clear();
                m_spawnPool = null;
            }

            if (m_spawnedHumans != null)
            {
                m_spawnedHumans.Clear();
                m_spawnedHumans = null;
            }

            if (m_icons != null)
            {
                m_icons.Clear();
                m_icons = null;
            }

            if (m_iconsToRemove != null)
            {
                m_iconsToRemove.Clear();
                m_iconsToRemove = null;
            }

            m_levelStatistics = null;
        }

        #endregion

        #region Gameplay

        public List<EntityNode> SpawnedHumans { get { return m_spawnedHumans; } }
        public EntityNode HumanBase { get { return m_playerBase; } }
        public EntityNode EnemyBase { get { return m_enemyBase; } }

        public GameLevelStatistics LevelStatistics { get { return m_levelStatistics; } }
        public GameLevelDescription LevelDescription { get { return m_levelDescription; } }

        /// <summary>
        /// Elapsed seconds, derived from the countdown: with LevelTime 300 and 240 seconds left,
        /// this returns 60.
        /// </summary>
        public float CurrentLevelTime { get { return m_levelDescription.LevelTime - m_currentLevelTime; } }
        /// <summary>
        /// Remaining seconds; after a time-out the value can be negative.
        /// </summary>
        public float CurrentTimerTime { get { return m_currentLevelTime; } }

        /// <summary>
        /// The setter discards any assigned value; the wave index only changes inside
        /// ProcessMonsterWaveCreate.
        /// </summary>
        public int CurrentWave { get { return m_currentWave; } set { } }

        public bool TeaserMode { get; set; }        // флаг, показывающий, что этот уровень в тизере

        /// <summary>
        /// Плюсуем золото
        /// </summary>
        public void AddMoney(bool newStars)
        {
            // The reward starts from the full MoneyOnWin, not from CurrentGoldBonus, so units lost
            // do not lower it here.
            int maxMoney = MaxGoldBonus;
            int starsBonus = 0;

            if (newStars)
            {
                starsBonus = StarsBonus;
            }

            // Without a difficulty level the reward is not scaled, as monsters are not.
            DifficultyLevel difficulty = GameConfig.CurrentConfig.CurrentDifficultyLevel;
            float modifier = difficulty != null ? difficulty.MoneyPercent : 1f;

            // Levels marked PlayOnce ignore the difficulty modifier. For example, MoneyOnWin 100
            // with MoneyPercent 1.5 gives 150 on a normal level, and a stars bonus of 20 then
            // brings it to 170. The stars bonus itself is never scaled by the modifier.
            maxMoney = m_levelDescription.PlayOnce ? maxMoney : (int)(maxMoney * modifier);

            int money = maxMoney + starsBonus;

            if (m_levelGoldUpgrade != null)
            {
                // The level gold upgrade sees the combined sum, so it also acts on the stars
                // bonus.
                money = m_levelGoldUpgrade.Affect(money);
            }

            GameConfig.CurrentConfig.Money += money;
        }

        #endregion

        #region Accessors

        /// <summary>
        /// Карта
        /// </summary>
        public Map Map
        {
            get { return m_map; }
        }

        #endregion

        #region Icons

        /// <summary>
        /// Процессинг иконок
        /// </summary>
        private void ProcessIconRemove()
        {
            // Buttons are cleared of their Tag before removal, so any code still holding one sees
            // no unit behind it.
            m_iconsToRemove.Clear();
            foreach (GameButton btn in m_icons)
            {
                EntityNode node = btn.Tag as EntityNode;
                // A button is dropped when its tag is not an EntityNode, when the unit's health is
                // zero or less, or when the unit is flagged for deletion.
                if (node == null || node.Health <= 0.0f || node.NeedToDelete)
                {
                    btn.Tag = null;
                    m_iconsToRemove.Add(btn);
                }
            }
            foreach (GameButton btn in m_iconsToRemove)
            {
                m_icons.Remove(btn);
            }
        }

        /// <summary>
        /// Обновление иконок
        /// </summary>
        private void UpdateIcons(float delta, bool leftButtonPressed, int mouseX, int mouseY, Matrix viewProj)
        {
            // Called from Update whether or not the game is paused, so the buttons keep following
            // their units and stay clickable.
            GUIPrefabs guiPrefabs = GameConfig.CurrentConfig.GUIPrefabs;

            float verticalOffset = guiPrefabs.GrenadeIconSettings.OffsetY; // отступ вверх от головы человечка

            int width;
            int height;

            // Both sizes come from the active camera's viewport, so screen positions match the
            // view that gets drawn.
            Viewport viewport = Map.SceneGraph.ActiveCamera.Viewport;

            width = viewport.Width;
            height = Map.SceneGraph.ActiveCamera.Viewport.Height;

            foreach (GameButton button in m_icons)
            {
                button.Update(delta);

                EntityNode node = button.Tag as EntityNode;
                if (node == null)
                {
                    continue;
                }

                // The vertical offset from the icon settings goes in together with the node's
                // global matrix, which puts the icon above the unit's head. The projected point
                // becomes the button's top-left corner.
                Vector2 screenPos = EngineHelper.GetScreenCoords(viewProj, node.GlobalMatrix, Vector3.UnitY * verticalOffset, width, height);
                button.Rectangle = new Rectangle((int)screenPos.X, (int)screenPos.Y, guiPrefabs.GrenadeIconSettings.IconWidth, guiPrefabs.GrenadeIconSettings.IconHeight);

                if (leftButtonPressed)
                {
                    // Every button gets the click coordinates while the button is held; the match
                    // between the click and a button's rectangle happens inside GameButton.Click.
                    button.Click(mouseX, mouseY);
                }
            }
        }

        #endregion

        #region Airstrike

        /// <summary>
        /// Авиаудар
        /// </summary>
        public void DoAirstrike(int mouseX, int mouseY)
        {
            // The clicked screen point is turned into a world target through the scene graph's
            // selection query.
            Vector3 targetPoint = Map.SceneGraph.GetSelectionPoint(mouseX, mouseY, 0.0f);

            // откуда спустится
            Vector3 spawnPoint = targetPoint + Vector3.Up * 150.0f + Vector3.Forward * 10.0f;

            // куда спускаются
            Vector3 direction = targetPoint - spawnPoint;
            direction.Normalize();

            RangedWeaponSettings weaponSettings = null;

            // The target and direction are worked out before this check, but nothing is fired,
            // counted or played without an airstrike upgrade and its weapon settings.
            if (m_airstrikeUpgrade == null)
            {
                return;
            }

            weaponSettings = m_airstrikeUpgrade.Affect(Map.SceneGraph.ResourceManager);

            if (weaponSettings == null)
            {
                return;
            }

            // The statistic is counted only once a strike will actually fire.
            m_levelStatistics.AirstrikesUsed++;

            EngineHelper.Create3DSound(weaponSettings.FireSoundID, spawnPoint, m_map.Game, m_map.SceneGraph);

            for (int i = 0; i < weaponSettings.Ammo; i++)
            {
                float rnd = (float)EngineHelper.Random.NextDouble();
                float angle = (float)EngineHelper.Random.NextDouble() * MathHelper.Pi * 2.0f;

                // This gives a tilt of AimAngle × (1 − 2 × rnd) degrees, from −AimAngle up to just
                // under +AimAngle. With AimAngle 10 and rnd 0.25 it comes to 5 degrees.
                float turn = MathHelper.ToRadians(-weaponSettings.AimAngle * rnd + weaponSettings.AimAngle * (1.0f - rnd));

                Matrix partial = Matrix.CreateFromAxisAngle(direction, angle);
                // XNA multiplies row vectors, so the tilt around Forward is applied first and the
                // random spin around the dive direction second. This scatters the bullets in a
                // rough cone around the dive line.
                Matrix matrix = Matrix.CreateFromAxisAngle(Vector3.Forward, turn) * partial;

                Vector3 targetDirection = Vector3.Transform(direction, matrix);
                // The rotation keeps the unit length, so each bullet starts one unit out from the
                // spawn point along its own direction.
                Vector3 bulletPosition = spawnPoint + targetDirection;

                BulletNode bullet = new BulletNode();
                bullet.BulletSettings = weaponSettings.BulletSettings;
                bullet.Name = "Airstrike bullet";
                bullet.Position = bulletPosition;
                // The bullets take the player base's army, so they are treated as player fire.
                bullet.Army = m_playerBase.EntitySettings.Army;
                bullet.Orient(targetDirection);
                bullet.Damage = weaponSettings.Damage;
                bullet.DamageRadius = weaponSettings.DamageRadius;
                bullet.DeathPush = weaponSettings.DeathPush;
                bullet.Initialize(Map.Game, Map.SceneGraph);

                Map.SceneGraph.AddNode(bullet);
            }
        }

        #endregion

        #region Monsters

        /// <summary>
        /// Создание юнита
        /// </summary>
        private EntityNode CreateEntity(string id, bool enemy)
        {
            // A random angle and a uniform random distance within SpawnRadius give a point on a
            // flat disc in the XZ plane. Because the distance is uniform, units gather near the
            // center: with radius 5 and a draw of 0.5, the unit lands 2.5 units out.
            float angle = (float)EngineHelper.Random.NextDouble() * MathHelper.Pi * 2.0f;
            float dist = (float)EngineHelper.Random.NextDouble() * m_levelDescription.SpawnRadius;
            Vector3 offset = new Vector3(dist * (float)Math.Cos(angle), 0.0f, dist * (float)Math.Sin(angle));

            EntityNode node = new EntityNode();
            node.EntitySettingsID = id;
            node.Position = enemy ? m_enemyUnitsPosition : m_playerUnitsPosition;
            node.Position += offset;
            // The node is positioned before Initialize and is added to the scene graph only after
            // it.
            node.Initialize(m_map.Game, m_map.SceneGraph);

            m_map.SceneGraph.AddNode(node);

            return node;
        }

        /// <summary>
        /// Создание юнита игрока с апгрейдами
        /// </summary>
        public void CreatePlayerUnit(string id)
        {
            UnitUpgrade unitUpgrade = GameConfig.CurrentConfig.GetUnitUpgrade(id);

            // Without an upgrade one unit is produced, as at its initial level.
            int count = unitUpgrade != null ? unitUpgrade.ProduceCount : 1;

            Texture2D iconTexture = EngineCore.Common.Config.ErrorTexture;

            if (unitUpgrade != null)
            {
                // Thresholds are checked from the highest down, so the highest grenade level
                // reached picks the icon. With CurrentLevel 4 and thresholds 2, 4 and 6 the result
                // is Grenade2Icon. If no threshold is reached, the error texture stays.
                if (unitUpgrade.CurrentLevel >= unitUpgrade.GrenadeLevel3)
                {
                    iconTexture = GameConfig.CurrentConfig.GUIPrefabs.GrenadeIconSettings.Grenade3Icon;
                }
                else if (unitUpgrade.CurrentLevel >= unitUpgrade.GrenadeLevel2)
                {
                    iconTexture = GameConfig.CurrentConfig.GUIPrefabs.GrenadeIconSettings.Grenade2Icon;
                }
                else if (unitUpgrade.CurrentLevel >= unitUpgrade.GrenadeLevel1)
                {
                    iconTexture = GameConfig.CurrentConfig.GUIPrefabs.GrenadeIconSettings.Grenade1Icon;
                }
            }

            for (int i = 0; i < count; i++)
            {
                EntityNode node = CreateEntity(id, false);

                ExplosiveWeaponSettings settings = null;

                if (unitUpgrade != null)
                {
                    // The upgrade is applied to each produced unit, and it returns the grenade
                    // settings or null when the unit gets no grenade.
                    settings = unitUpgrade.Affect(node);
                }

                if (node.CharacterController != null)
                {
                    // The controller refreshes its weapon after the upgrade has been applied to
                    // the node.
                    node.CharacterController.UpdateCurrentWeapon();
                }

                if (settings != null)
                {
                    // A grenade button is made only for units that got grenade settings. It starts
                    // in the Charging state, and DrawUnitsIcon hides buttons in that state until
                    // the reload time has passed.
                    GameButton button = new GameButton();
                    button.Tag = node;
                    button.RechargeTime = settings.ReloadTime;
                    button.State = GameButtonState.Charging;
                    button.IconTexture = iconTexture;

                    button.OnClick += OnGrenadeIconClick;

                    m_icons.Add(button);
                }

                // данные для статистики
                m_levelStatistics.UnitsBuilt++;

                // Two marine types are counted separately by exact settings ID, along with the
                // overall count above.
                if (id == "ID_FlamethrowerMarine")
                {
                    m_levelStatistics.FlamethrowerMarinesBuilt++;
                }

                if (id == "ID_LaserMarine")
                {
                    m_levelStatistics.LaserMarinesBuilt++;
                }

                m_spawnedHumans.Add(node);
            }
        }

        /// <summary>
        /// OnGrenadeIconClick
        /// </summary>
        private bool OnGrenadeIconClick(GameButton button, string id)
        {
            // The click always reports itself as handled; it does nothing when the tag is gone,
            // and a grenade is counted only when the unit has a controller to throw it.
            EntityNode node = button.Tag as EntityNode;
            if (node == null)
            {
                return true;
            }

            if (node.CharacterController != null)
            {
                m_levelStatistics.GrenadesThrowed++;
                node.CharacterController.LaunchGrenade();
            }

            return true;
        }

        /// <summary>
        /// Создание монстра
        /// </summary>
        private void SpawnMonster(string id)
        {
            EntityNode node = CreateEntity(id, true);
            DifficultyLevel difficulty = GameConfig.CurrentConfig.CurrentDifficultyLevel;

            if (difficulty != null)
            {
                // Each monster gets the same difficulty adjustment as the enemy base; without a
                // difficulty level the monster is left as created.
                difficulty.Affect(node);
            }

            m_spawnedMonsters.Add(node);
        }

        void ProcessMonsterRemove()
        {
            m_toRemove.Clear();
            foreach (EntityNode node in m_spawnedMonsters)
            {
                if (node.NeedToDelete)
                {
                    m_toRemove.Add(node);
                }
            }

            foreach (EntityNode node in m_toRemove)
            {
                m_spawnedMonsters.Remove(node);
                // Every monster flagged for deletion counts as killed, whatever the cause,
                // including a fall into the death zone.
                m_levelStatistics.AliensKilled++;
            }
        }

        void ProcessHumanRemove()
        {
            m_toRemove.Clear();
            foreach (EntityNode node in m_spawnedHumans)
            {
                if (node.NeedToDelete)
                {
                    m_toRemove.Add(node);
                }
            }

            foreach (EntityNode node in m_toRemove)
            {
                m_spawnedHumans.Remove(node);
                // Every player unit flagged for deletion counts as lost, and that count lowers
                // CurrentGoldBonus.
                m_levelStatistics.UnitsLost++;
            }
        }

        void ProcessCrystalAdd(float delta)
        {
            m_crystalAddTime += delta;
            // The comparison is strict and the timer resets to zero, so any overshoot is dropped.
            // With a period of 2 and frames of 0.5 seconds the grant comes on the fifth frame, at
            // 2.5, and the extra 0.5 is lost.
            if (m_crystalAddTime > GameConfig.CurrentConfig.CrystalAddPeriod)
            {
                GameConfig.CurrentConfig.Crystals += GameConfig.CurrentConfig.CrystalAddCount;
                m_crystalAddTime = 0.0f;
            }
        }

        void ProcessMonsterWaveCreate(float delta)
        {
            if (m_levelDescription.MonsterWaves.Count == 0)
            {
                return;
            }

            // m_currentWave never goes past the last index, so this read stays in range while
            // MonsterWaves is not empty.
            MonsterWaveDescription wavedesc = m_levelDescription.MonsterWaves[m_currentWave];
            m_currentTime += delta;
            if (m_currentTime > wavedesc.WaveTime)
            {
                foreach (MonsterDescription monster in wavedesc.Monsters)
                {
                    for (int i = 0; i < monster.Count; i++)
                    {
                        // The cap check reads the live monster count, which does not change while
                        // this loop runs. So a wave is queued either in full or not at all, and
                        // entries already waiting in the pool are not counted against
                        // TotalMonsters.
                        int count = m_spawnedMonsters.Count;
                        if (count < m_levelDescription.TotalMonsters)       // спавним монстров только до уровня тотал монстрового спавна
                        {
                            m_spawnPool.Add(monster.ID);
                        }
                    }
                }

                m_currentTime = 0.0f;

                // The index moves to the next wave and then holds at the last. With waves of 10 s
                // and 20 s, the first fires after 10 s, the second 20 s later, and the second then
                // repeats every 20 s.
                m_currentWave = m_currentWave == m_levelDescription.MonsterWaves.Count - 1 ? m_currentWave : m_currentWave + 1;
            }
        }

        /// <summary>
        /// Находим критическую волну
        /// </summary>
        CriticalMonsterWaveDescription FindCriticalWave()
        {
            if (m_enemyBase == null)
            {
                return null;
            }

            // The enemy base's health as a whole percent of Health1, truncated: 45 of 200 gives
            // 22.
            int hp = (int)(m_enemyBase.Health * 100.0f / m_enemyBase.EntitySettings.Health1);

            CriticalMonsterWaveDescription result = null;

            int maxHpPercent = 0;
            foreach (CriticalMonsterWaveDescription desc in m_levelDescription.CriticalMonsterWaves)
            {
                // From the waves not yet spawned whose threshold is at or above the current
                // percent, the one with the highest threshold is picked. With thresholds 75, 50
                // and 25 at 40 percent, 75 is chosen first and 50 on a later call. Because
                // maxHpPercent starts at 0, a threshold of 0 or below is never picked.
                if (!desc.IsSpawned &&
                    (desc.HealthPercent >= hp) &&
                    (maxHpPercent < desc.HealthPercent))
                {
                    maxHpPercent = desc.HealthPercent;
                    result = desc;
                }
            }

            return result;
        }

        void ProcessCriticalMonsterWaveCreate()
        {
            if (m_levelDescription.CriticalMonsterWaves.Count == 0)
            {
                return;
            }

            CriticalMonsterWaveDescription wavedesc = FindCriticalWave();
            if (wavedesc == null)
            {
                return;
            }

            // The same all-or-nothing cap check as for regular waves applies here.
            foreach (MonsterDescription monster in wavedesc.Monsters)
            {
                for (int i = 0; i < monster.Count; i++)
                {
                    int count = m_spawnedMonsters.Count;
                    if (count < m_levelDescription.TotalMonsters)       // спавним монстров только до уровня тотал монстрового спавна
                    {
                        m_spawnPool.Add(monster.ID);
                    }
                }
            }

            // The wave is marked as spawned even when the cap blocked every entry, so it never
            // fires again. At most one critical wave is queued per call.
            wavedesc.IsSpawned = true;
        }

        void ProcessSpawnPool(float delta)
        {
            // The timer does not run while the pool is empty, so the first monster of each new
            // batch waits a full SpawnInterval.
            if (m_spawnPool.Count == 0)
            {
                return;
            }

            m_currentSpawnTime += delta;
            if (m_currentSpawnTime > m_levelDescription.SpawnInterval)
            {
                // Only the front entry is spawned, in the order the waves queued them, and the
                // timer then restarts from zero.
                SpawnMonster(m_spawnPool[0]);
                m_spawnPool.RemoveAt(0);
                m_currentSpawnTime = 0.0f;
            }
        }

        #endregion

        #region Victory & Defeat

        public int CurrentGoldBonus
        {
            get
            {
                // When no units were built, there is no loss ratio, and the full win money is
                // returned.
                if (UnitsBuilt == 0)
                {
                    return m_levelDescription.MoneyOnWin;
                }
                // Win money is reduced by the share of built units that were lost: 200 × (1 −
                // 3/10) gives 140.
                float val = (float)m_levelDescription.MoneyOnWin * (1.0f - ((float)UnitsLost / (float)UnitsBuilt));
                return (int)val;
            }
        }
        public int MaxGoldBonus { get { return m_levelDescription.MoneyOnWin; } }

        /// <summary>
        /// Собранных монет
        /// </summary>
        public int CurrentCollectedMoneyBonus
        {
            get
            {
                // Both collected-money values are always 0.
                return 0;
            }
        }
        public int MaxCollectedMoneyBonus { get { return 0; } }

        /// <summary>
        /// Построено юнитов
        /// </summary>
        public int UnitsBuilt { get { return m_levelStatistics.UnitsBuilt; } }

        /// <summary>
        /// Потеряно юнитов
        /// </summary>
        public int UnitsLost { get { return m_levelStatistics.UnitsLost; } }

        /// <summary>
        /// Убито монстров
        /// </summary>
        public int AliensKilled { get { return m_levelStatistics.AliensKilled; } }

        /// <summary>
        /// Есть ли победа
        /// </summary>
        public bool Victory()
        {
            if (m_enemyBase == null)
            {
                return true;
            }

            // Monsters still waiting in the spawn pool do not block victory; Update also stops
            // spawning once the enemy base's health reaches zero.
            return (m_enemyBase.NeedToDelete && (m_spawnedMonsters.Count == 0));
        }

        /// <summary>
        /// Есть ли поражение
        /// </summary>
        public bool Defeat()
        {
            // Running out of time is checked first and is strict: exactly zero seconds left is not
            // yet a loss. Victory and Defeat are worked out separately, so both can be true in the
            // same frame.
            if (m_currentLevelTime < 0.0f)
            {
                return true;
            }

            if (m_playerBase == null)
            {
                return true;
            }

            return m_playerBase.NeedToDelete;
        }

        /// <summary>
        /// Доля здоровья базы чужих
        /// </summary>
        public float GetEnemyBaseHealthPercent()
        {
            if (m_enemyBase == null)
            {
                return 0.0f;
            }

            if (m_enemyBase.NeedToDelete)
            {
                return 0.0f;
            }

            // This divides by InitialHealth, while GetPlayerBasePercent divides by
            // EntitySettings.Health1.
            return m_enemyBase.Health / m_enemyBase.InitialHealth;
        }

        /// <summary>
        /// Доля здоровья базы игрока
        /// </summary>
        public float GetPlayerBasePercent()
        {
            if (m_playerBase == null)
            {
                return 0.0f;
            }

            if (m_playerBase.NeedToDelete)
            {
                return 0.0f;
            }

            return m_playerBase.Health / m_playerBase.EntitySettings.Health1;
        }

        public int GoldStars
        {
            get
            {
                float ratio = (float)CurrentGoldBonus / (float)MaxGoldBonus;
                // The truncation goes toward zero: a ratio of 1 gives 5.5 and so 5 stars, 0.7
                // gives 3.7 and so 3, and 0.05 gives −0.2 and so 0.
                float result = ratio * 6.0f - 0.5f; // convert to -0.5..5.5
                return (int)result;
            }
        }

        public int StarsBonus
        {
            get
            {
                if (GameConfig.CurrentConfig == null)
                {
                    return 0;
                }

                if (GameConfig.CurrentConfig.CurrentDifficultyLevel == null)
                {
                    return 0;
                }

                DifficultyLevel dlevel = GameConfig.CurrentConfig.CurrentDifficultyLevel;
                if (dlevel.StarsBonusPercent.Count == 0)
                {
                    return 0;
                }

                // The star count is shifted down by one, raised to at least zero and wrapped by
                // the table size. With 3 entries, 5 stars use index 1, and 0 or 1 star use index
                // 0.
                int index = GoldStars - 1;
                index = index < 0 ? 0 : index % dlevel.StarsBonusPercent.Count;
                float star_bonus = dlevel.StarsBonusPercent[index];

                // The percent applies to the full win money: 200 × 0.25 gives 50.
                return (int)(MaxGoldBonus * star_bonus);
            }
        }

        #endregion

        #region Camera

        /// <summary>
        /// Ограничения камеры
        /// </summary>
        public void ProcessCameraRestrictions(ArcCamera camera)
        {
            // In teaser mode the camera is not limited at all.
            if (TeaserMode)
            {
                return;
            }

            if (m_cameraScrollNode == null)
            {
                return;
            }

            // The look-at point stays inside the scroll node's box, and the distance stays between
            // the level's zoom limits. The angle limits are given in degrees and converted here;
            // Phi uses the vertical limits and Alpha the horizontal ones.
            camera.Lookup = Vector3.Clamp(camera.Lookup, m_cameraScrollNode.AABB.Min, m_cameraScrollNode.AABB.Max);
            camera.R = MathHelper.Clamp(camera.R, m_levelDescription.MinZoom, m_levelDescription.MaxZoom);
            float horMin = MathHelper.ToRadians(m_levelDescription.MinHorizontalAxisAngle);
            float horMax = MathHelper.ToRadians(m_levelDescription.MaxHorizontalAxisAngle);
            float vertMin = MathHelper.ToRadians(m_levelDescription.MinVerticalAxisAngle);
            float vertMax = MathHelper.ToRadians(m_levelDescription.MaxVerticalAxisAngle);

            camera.Phi = MathHelper.Clamp(camera.Phi, vertMin, vertMax);
            camera.Alpha = MathHelper.Clamp(camera.Alpha, horMin, horMax);
        }

        #endregion

        #region Update & Draw

        public bool ShouldUpdateCamera = true;

        /// <summary>
        /// Обновление
        /// </summary>
        public virtual void Update(GameTime gameTime, bool leftButtonPressed, int mouseX, int mouseY,
            bool needGUIUpdate, bool airStrikeMode)
        {
            // Clamping happens first in each frame, even while paused, so the camera can never
            // leave the limits.
            ProcessCameraRestrictions(Map.SceneGraph.ActiveCamera as ArcCamera);

            float delta = (float)gameTime.ElapsedGameTime.TotalSeconds;

            if (!m_pause)
            {
                // The map updates before the removal passes, so any unit flagged during this frame
                // is removed in the same frame and no longer counts toward the monster cap.
                m_map.Update(gameTime);

                if (m_timerEnabled)
                {
                    m_currentLevelTime -= delta;
                }

                ProcessMonsterRemove();
                ProcessHumanRemove();
                ProcessIconRemove();

                ProcessCrystalAdd(delta);

                if (needSpawnMonsters)
                {
                    // Spawning stops once the enemy base is missing or its health reaches zero,
                    // even if the spawn pool still holds entries.
                    if (m_enemyBase != null && m_enemyBase.Health > 0)
                    {
                        ProcessMonsterWaveCreate(delta);
                        ProcessCriticalMonsterWaveCreate();
                        ProcessSpawnPool(delta);
                    }
                }

                // This mirrors the pause state for callers deciding whether to move the camera.
                ShouldUpdateCamera = true;
            }
            else
            {
                ShouldUpdateCamera = false;
            }
            ProcessMusic();

            // Computed after the map update, so the icons follow the units' positions from this
            // frame.
            Matrix viewProj = Map.SceneGraph.ActiveCamera.View * Map.SceneGraph.ActiveCamera.Projection;

            UpdateIcons(delta, leftButtonPressed, mouseX, mouseY, viewProj);

            GameConfig.CurrentConfig.GameToolbar.Update(delta, mouseX, mouseY, leftButtonPressed);

            GameConfig.CurrentConfig.GameToolbar.UpdateSlotRects();

            GameConfig.CurrentConfig.GameHUD.Update(delta, mouseX, mouseY, leftButtonPressed, airStrikeMode);

            if (needGUIUpdate)
            {
                // The toolbar layout is refreshed only when the caller asks for it; the per-frame
                // toolbar and HUD updates above always run.
                GameConfig.CurrentConfig.GameToolbar.UpdateLayout(mouseX, mouseY);
            }
        }

        /// <summary>
        /// Обрабатываем музычку
        /// </summary>
        private void ProcessMusic()
        {
            if (m_levelSound == null)
            {
                return;
            }

            // When the current cue, either the opening one or a loop, stops, a fresh loop cue is
            // fetched and played. If that fetch gives null, m_levelSound stays null and music
            // stays off for the rest of the level.
            if (m_levelSound.IsPlaying)
            {
                return;
            }

            m_levelSound = EngineHelper.SafeGetCue((string)m_map.SceneGraph.ResourceManager.GetObject(m_levelDescription.LevelLoopSoundID, "Sound"));
            if (m_levelSound != null)
            {
                m_levelSound.Play();
            }
        }

        /// <summary>
        /// Отрисовка уровня
        /// </summary>
        public void Draw()
        {
            // Nothing is drawn after Dispose has cleared the map.
            if (m_map != null)
            {
                m_map.Render();
            }
        }

        /// <summary>
        /// Отрисовывает гуй
        /// </summary>
        public virtual void DrawUI(SpriteBatch spriteBatch)
        {
            // Teaser mode hides every UI element, lifebars and toolbar included.
            if (TeaserMode)
            {
                return;
            }

            Matrix viewProj = Map.SceneGraph.ActiveCamera.View * Map.SceneGraph.ActiveCamera.Projection;

            if (GameOptions.CurrentGameOptions.DrawLifebars)
            {
                DrawUnitsHealth(spriteBatch, viewProj);
            }
            DrawUnitsIcon(spriteBatch);

            GameConfig.CurrentConfig.GameToolbar.Draw(spriteBatch);
            GameConfig.CurrentConfig.GameHUD.Draw(spriteBatch, this);
        }

        private void DrawUnitsIcon(SpriteBatch spriteBatch)
        {
            // The sprite batch has its own Begin and End pair here, with non-premultiplied
            // blending; DrawUnitsHealth uses the same setup.
            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            foreach (GameButton button in m_icons)
            {
                // Charging buttons are hidden, so only a ready grenade shows its icon; buttons
                // with no unit are skipped.
                if (button.State == GameButtonState.Charging)
                {
                    continue;
                }
                if (button.Tag != null)
                {
                    button.Draw(spriteBatch);
                }
            }

            spriteBatch.End();
        }

        private void DrawUnitsHealth(SpriteBatch spriteBatch, Matrix viewProj)
        {
            int width = Map.SceneGraph.ActiveCamera.Viewport.Width;
            int height = Map.SceneGraph.ActiveCamera.Viewport.Height;

            LifebarSettings settings = GameConfig.CurrentConfig.GUIPrefabs.LifebarSettings;

            spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

            foreach (EntityNode monster in m_spawnedMonsters)
            {
                Vector2 screenPos = EngineHelper.GetScreenCoords(viewProj, monster.GlobalMatrix, Vector3.UnitY, width, height);
                // The fraction of health left decides both whether the bar shows and how wide it
                // is.
                float percent = monster.Health / monster.InitialHealth;

                // Units at full health get no bar. For the rest, the width shrinks with the
                // fraction: a 40 px bar at 0.25 becomes 10 px. The bar's top-left corner sits at
                // the screen projection of a point one unit above the unit.
                if (percent != 1.0f)
                {
                    Rectangle r = new Rectangle();
                    r.X = (int)screenPos.X;
                    r.Y = (int)screenPos.Y;
                    r.Width = (int)(settings.LifebarWidth * percent);
                    r.Height = settings.LifebarHeight;

                    spriteBatch.Draw(settings.LifebarTexture, r, settings.EnemyLifebarColor);
                }
            }

            // Player units use the same layout, drawn after the monsters and in the player color.
            foreach (EntityNode human in m_spawnedHumans)
            {
                Vector2 screenPos = EngineHelper.GetScreenCoords(viewProj, human.GlobalMatrix, Vector3.UnitY, width, height);
                float percent = human.Health / human.InitialHealth;

                if (percent != 1.0f)
                {
                    Rectangle r = new Rectangle();
                    r.X = (int)screenPos.X;
                    r.Y = (int)screenPos.Y;
                    r.Width = (int)(settings.LifebarWidth * percent);
                    r.Height = settings.LifebarHeight;

                    spriteBatch.Draw(settings.LifebarTexture, r, settings.PlayerLifebarColor);
                }
            }

            spriteBatch.End();
        }

        #endregion
    }
}

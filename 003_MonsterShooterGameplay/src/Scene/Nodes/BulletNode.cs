/*
 * Drives a projectile that moves by its own simple motion and uses a physics sphere only to detect
 * hits. Settings are applied through InitFromBulletSettings, which waits until Initialize has
 * supplied the scene graph and game. It then picks speed and scale, loads the model and material
 * and builds the rigid body. Each Update applies gravity and speed, moves the body to match and
 * ends the bullet when its lifetime runs out, and a collision ends it sooner. KillBullet deals
 * splash damage, plays the death sound, stops the trail sound and spawns any death entity and
 * effect. OnNodePlaced starts the born sound, the trail emitter and the trail sound.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering;
using EngineCore.Rendering.Debug;
using EngineCore.Scene;
using EngineCore.Scene.Controllers;
using EngineCore.Scene.Events;
using EngineCore.Scene.Nodes;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Entities.Weapons;

namespace MonsterShooter.Gameplay.Scene.Nodes
{
    public class BulletNode : INode
    {
        #region fields

        /// <summary>
        /// Source of all tuning values; when it is null, setup uses the error model and skips
        /// physics.
        /// </summary>
        private BulletSettings m_bulletSettings;

        /// <summary>
        /// Added to m_speed, scaled by delta, on every Update; zero keeps the flight straight.
        /// </summary>
        private Vector3 m_gravity = Vector3.Zero;
        private GameModel m_model;
        private VertexPositionColor[] m_debugWireframe;

        private Body m_rigidBody;
        private Sphere m_collisionSphere;

        protected SceneGraph m_sceneGraph;
        private Game m_game;

        private string m_bornEntityOnDeath;

        /// <summary>
        /// Seconds flown, added up in Update. It is compared with ScaleTime to stop scaling and
        /// with m_lifeTime to end the bullet.
        /// </summary>
        private float m_currentTime;
        private float m_lifeTime;

        private Vector3 m_startScale = Vector3.One;
        /// <summary>
        /// Scale change per second. It stays unchanged unless the settings ask for scaling over a
        /// non-zero ScaleTime.
        /// </summary>
        private Vector3 m_scaleSpeed = Vector3.Zero;

        private int m_damage;
        private float m_damageRadius;
        private Vector3 m_speed = Vector3.Zero;
        private float m_size = 1.0f;
        private float m_deathPush;

        private ParticleEmitterNode m_trailEffectNode;
        /// <summary>
        /// -1 by default; entities of the same army get no splash damage.
        /// </summary>
        private int m_army = -1;
        private AudioNode m_trailAudioNode;

        #endregion fields

        #region properties

        [XmlIgnore]
        [Browsable(false)]
        public GameModel Model { get { return m_model; } set { } }

        [XmlElement("Speed")]
        [Category("Bullet")]
        public Vector3 Speed { get { return m_speed; } set { m_speed = value; } }

        [XmlElement("CurrentTime")]
        [Category("Bullet")]
        public float CurrentTime { get { return m_currentTime; } set { m_currentTime = value; } }

        [XmlElement("LifeTime")]
        [Category("Bullet")]
        public float LifeTime { get { return m_lifeTime; } set { m_lifeTime = value; } }

        [Category("Bullet")]
        [XmlElement("Damage")]
        public int Damage { get { return m_damage; } set { m_damage = value; } }

        [XmlElement("DamageRadius")]
        [Category("Bullet")]
        public float DamageRadius { get { return m_damageRadius; } set { m_damageRadius = value; } }

        [XmlElement("DeathPush")]
        [Category("Bullet")]
        public float DeathPush { get { return m_deathPush; } set { m_deathPush = value; } }

        [XmlElement("Army")]
        [Category("Bullet")]
        public int Army { get { return m_army; } set { m_army = value; } }

        [XmlIgnore]
        [Browsable(false)]
        public SceneGraph SceneGraph { get { return m_sceneGraph; } set { ; } }

        [XmlIgnore]
        [Browsable(false)]
        public Game Game { get { return m_game; } set { ; } }

        [XmlIgnore]
        [Browsable(false)]
        public BulletSettings BulletSettings { get { return m_bulletSettings; } set { InitFromBulletSettings(value); } }

        private void InitFromBulletSettings(BulletSettings settings)
        {
            m_bulletSettings = settings;

            // Before Initialize there is no scene graph or game, so only the settings are kept.
            // Initialize calls back here with them.
            if (m_sceneGraph == null)
            {
                return;
            }

            if (m_game == null)
            {
                return;
            }

            m_model = null;

            if (m_bulletSettings == null)
            {
                m_model = new GameModel(Config.ErrorModel);
                return;
            }

            m_gravity = m_bulletSettings.Gravity;
            m_size = m_bulletSettings.BulletSize;
            m_lifeTime = m_bulletSettings.Lifetime;

            // Linear blend across the speed range: with SpeedMin 10, SpeedMax 20 and randVal 0.25
            // the speed is 10*0.75 + 20*0.25 = 12.5.
            float randVal = (float) EngineHelper.Random.NextDouble();
            float speed = m_bulletSettings.SpeedMin*(1.0f - randVal) + m_bulletSettings.SpeedMax*randVal;
            // The direction is the forward axis rotated by Orientation, so Orientation has to be
            // set before this runs.
            m_speed = Vector3.Transform(Vector3.Forward, Orientation);
            m_speed *= speed;

            m_startScale = EngineHelper.GetRandomVector(m_bulletSettings.ScaleStartMin, m_bulletSettings.ScaleStartMax);
            SetScale(m_startScale);
            m_bornEntityOnDeath = m_bulletSettings.BornEntityOnDeath;

            if (m_bulletSettings.NeedScaleInProcess)
            {
                var scaleEnd = EngineHelper.GetRandomVector(m_bulletSettings.ScaleEndMin,
                                                            m_bulletSettings.ScaleEndMax);

                if (m_bulletSettings.ScaleTime != 0.0f)
                {
                    // A start scale of 1, an end of 3 and a ScaleTime of 2 give 1 unit per second
                    // on that axis. With a zero ScaleTime m_scaleSpeed is left unchanged.
                    m_scaleSpeed = (scaleEnd - m_startScale)/m_bulletSettings.ScaleTime;
                }
            }

            MaterialName = m_bulletSettings.MaterialName;
            // The error material stays in use if the model can't be found. In that case m_model
            // stays null and nothing is drawn.
            m_material = Config.ErrorModelMaterial;

            var retrievedModel = (Model)m_sceneGraph.ResourceManager.GetObject(m_bulletSettings.ModelID, "Model");
            if (retrievedModel != null)
            {
                m_material = m_sceneGraph.MaterialManager.GetMaterialByName(MaterialName);

                if (m_material == null)
                {
                    GameLog.WriteLine(LogLevel.High, "Node '" + m_nodeName + "' -- missing material with name '" +
                                                     m_materialName + "'");
                    m_material = Config.ErrorModelMaterial;
                }

                m_model = new GameModel(retrievedModel);
            }

            // Physics is set up even when no model was found, so an invisible bullet still
            // collides.
            InitPhysics(m_game);
        }

        #endregion properties

        #region methods

        /// <summary>
        /// skin2.Tag is whatever the other skin carries; anything that is not an EntityNode becomes
        /// null and excludes nothing from splash damage. A bullet already killed is not killed
        /// again by contacts that come before it is removed.
        /// </summary>
        public bool OnCollision(CollisionSkin skin1, CollisionSkin skin2)
        {
            var hitEntity = skin2.Tag;
            if (!m_needToDelete)
            {
                KillBullet(hitEntity as EntityNode);
            }

            return true;
        }

        private void KillBullet(EntityNode excludeEntity)
        {
            // Splash damage only. The entity hit directly comes in as excludeEntity and gets no
            // TakeDamage event here.
            if (DamageRadius > 0.0f)
            {
                var nodes = m_sceneGraph.FindInRadius(this, DamageRadius, "EntityNode");

                // One argument dictionary is shared by every TakeDamage event sent in this loop.
                var args = new System.Collections.Generic.Dictionary<string, object>();
                args["Node"] = this;
                args["Damage"] = Damage;

                foreach (var node in nodes)
                {
                    var entityNode = node as EntityNode;

                    // Skips the direct hit, members of the bullet's army and entities flagged
                    // NoAttack.
                    if (entityNode != null &&
                        entityNode != excludeEntity &&
                        entityNode.EntitySettings.Army != Army &&
                        !entityNode.EntitySettings.NoAttack)
                    {
                        // A null exclusion list excludes nothing.
                        if (m_bulletSettings.ExcludeDamageEntities != null &&
                            m_bulletSettings.ExcludeDamageEntities.Contains(entityNode.EntitySettingsID))
                        {
                            continue;
                        }

                        entityNode.OnEvent((int) Events.MonsterShooterGameEvents.TakeDamage, args);
                    }
                }
            }

            // Marking for deletion first makes Update return early on later frames and
            // OnCollision skip later contacts, so a bullet is killed at most once.
            m_needToDelete = true;
            EngineHelper.Create3DSound(BulletSettings.DeathSoundID, Position, Game, SceneGraph);

            // Stops the trail sound at once instead of letting it play out. The trail particles
            // are only stopped in Deinitialize.
            if (m_trailAudioNode != null && !m_trailAudioNode.NeedToDelete)
            {
                m_trailAudioNode.Cue.Stop(Microsoft.Xna.Framework.Audio.AudioStopOptions.Immediate);
                m_trailAudioNode = null;
            }

            SpawnEntity();
            SpawnEffect();
        }

        private void SpawnEffect()
        {
            // Only a null ID skips the death effect.
            if (m_bulletSettings.DeathEffectID == null)
            {
                return;
            }

            var effectNode = new ParticleEmitterNode();
            effectNode.NeedToEmit = true;
            effectNode.ParticleSettingsID = m_bulletSettings.DeathEffectID;
            effectNode.Position = Position;
            effectNode.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(effectNode);
        }

        private void SpawnEntity()
        {
            if (String.IsNullOrEmpty(m_bornEntityOnDeath))
            {
                return;
            }

            var entityNode = new EntityNode();
            entityNode.EntitySettingsID = m_bornEntityOnDeath;
            // The new entity keeps the bullet's X and Z, with Y forced to 0.
            entityNode.Position = new Vector3(
                Position.X,
                0.0f,
                Position.Z);
            // Random heading on the XZ plane: an angle of Pi/2 gives the facing (0, 0, 1).
            var rotationAngle = (float) EngineHelper.Random.NextDouble() * MathHelper.Pi * 2.0f;
            var orient = new Vector3(
                (float) Math.Cos(rotationAngle),
                0,
                (float) Math.Sin(rotationAngle));
            entityNode.Orient(orient);

            // Each node spawned here is initialized before it is added to the scene graph.
            entityNode.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(entityNode);
        }

        public override string GetNodeType()
        {
            return "BulletNode";
        }

        public override float GetDistanceSquared(Ray ray)
        {
            // Measured against the model's geometry as placed by GlobalMatrix. Without a model the
            // bullet ranks as far away as possible.
            if (m_model != null)
            {
                return EngineHelper.CalcDistanceSquared(ray, m_model.Model, GlobalMatrix);
            }

            return float.MaxValue;
        }

        public override void OnNodePlaced()
        {
            // Without settings there are no sound or trail IDs to use.
            if (m_bulletSettings == null)
            {
                return;
            }

            EngineHelper.Create3DSound(BulletSettings.BornSoundID, Position, Game, SceneGraph);
            SetupTrailEffect();
            SetupTrailAudio();
        }

        private void SetupTrailEffect()
        {
            if (m_bulletSettings.TrailEffectID == null)
            {
                return;
            }

            m_trailEffectNode = new ParticleEmitterNode();
            m_trailEffectNode.ParticleSettingsID = m_bulletSettings.TrailEffectID;
            m_trailEffectNode.Position = Position;

            var linkController = new LinkToNodeController();
            linkController.NodeToLink = this;
            // The trail emitter follows both the bullet's position and its orientation. The trail
            // sound's link below leaves SaveOrientation unset.
            linkController.SaveOrientation = true;
            m_trailEffectNode.Controller = linkController;

            m_trailEffectNode.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(m_trailEffectNode);
        }

        private void SetupTrailAudio()
        {
            if (m_bulletSettings.TrailSoundID == null)
            {
                return;
            }

            m_trailAudioNode = new AudioNode();
            m_trailAudioNode.SoundID = m_bulletSettings.TrailSoundID;
            m_trailAudioNode.Position = Position;
            var linkController = new LinkToNodeController();
            linkController.NodeToLink = this;
            m_trailAudioNode.Controller = linkController;

            m_trailAudioNode.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(m_trailAudioNode);
        }

        public override void CalcAABB()
        {
            if (m_AABBCalculated)
            {
                return;
            }

            // Without a model there is no box. The flag stays false, so the next call tries again.
            if (m_model == null)
            {
                return;
            }

            m_AABB = m_model.CalcAABB(GlobalMatrix);
            m_AABBCalculated = true;
        }

        #endregion methods

        #region physics

        private void InitPhysics(Game game)
        {
            // Applying settings again replaces any earlier body, so the old one is emptied and
            // disabled before a new one is made.
            if (m_rigidBody != null)
            {
                m_rigidBody.CollisionSkin.RemoveAllPrimitives();

                m_rigidBody.DisableBody();

                m_rigidBody = null;
            }

            // The radius is the settings' BulletSize, centred on the body.
            m_collisionSphere = new Sphere(Vector3.Zero, m_size);
            m_rigidBody = new Body();
            var collision = new CollisionSkin(m_rigidBody);
            collision.AddPrimitive(m_collisionSphere, EngineHelper.DefaultMaterialProperties);
            // OnCollision ends the bullet on contact. The tag lets other skins' callbacks reach
            // this node, as DeathZoneNode does.
            collision.callbackFn += OnCollision;
            collision.Tag = this;
            m_rigidBody.CollisionSkin = collision;

            // SetMass returns a centre of mass, and the skin is moved by its negative so that this
            // point sits at the body's origin.
            Vector3 com = EngineHelper.SetMass(1.0f, ref m_rigidBody);
            collision.ApplyLocalTransform(new Transform(-com, Matrix.Identity));

            m_rigidBody.Position = Position;

            m_rigidBody.EnableBody();
        }

        #endregion physics

        #region INode Members

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            m_sceneGraph = sceneGraph;
            m_game = game;

            // Applies any settings that were assigned before the scene graph and game were known.
            InitFromBulletSettings(m_bulletSettings);

            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
        }

        public override void Deinitialize(Game game)
        {
            base.Deinitialize(game);

            if (m_trailEffectNode != null)
            {
                // Emission stops here, but the emitter node itself is not removed.
                m_trailEffectNode.NeedToEmit = false;
                m_trailEffectNode = null;
            }

            // A bullet initialized without settings, or never initialized, has no rigid body.
            if (m_rigidBody != null)
            {
                m_rigidBody.CollisionSkin.RemoveAllPrimitives();

                m_rigidBody.DisableBody();
            }

            m_rigidBody = null;
            m_collisionSphere = null;
        }

        public override void Render(IGameCamera camera)
        {
            base.Render(camera);

            if (m_model != null)
            {
                // The material is assigned to the model again right before every draw.
                m_material.AssignToModel(m_model.Model, m_model.IsSkinned);
                m_model.Draw(camera, GlobalMatrix);
            }

            if (Config.DebugDraw)
            {
                // The skin wireframe is in local space and is moved by the body's transform before
                // drawing.
                m_debugWireframe = m_rigidBody.CollisionSkin.GetLocalSkinWireframe();
                m_rigidBody.TransformWireframe(m_debugWireframe);
                PhysicsRender.DrawShape(m_debugWireframe);
            }
        }

        public override void Update(float delta, bool editorMode)
        {
            base.Update(delta, editorMode);

            // In the editor the bullet stays put and never expires.
            if (editorMode)
            {
                return;
            }

            if (m_needToDelete)
            {
                return;
            }

            // Speed is updated before position, so gravity acts within the same frame. With
            // gravity (0,-10,0) and delta 0.1 the vertical speed drops by 1 before the move.
            m_speed += m_gravity*delta;
            Position += m_speed*delta;

            // The body is placed by hand each frame, so hits are tested where the scripted flight
            // puts the bullet.
            m_rigidBody.Position = Position;

            m_currentTime += delta;
            // Scaling runs only while CurrentTime is below ScaleTime, so a ScaleTime of 0 never
            // scales.
            if (m_currentTime < m_bulletSettings.ScaleTime)
            {
                Scale(m_scaleSpeed*delta);
            }

            // Expiry has no direct hit, so nothing is excluded from splash damage.
            if (m_currentTime > m_lifeTime)
            {
                KillBullet(null);
            }
        }
        #endregion INode Members
    }
}

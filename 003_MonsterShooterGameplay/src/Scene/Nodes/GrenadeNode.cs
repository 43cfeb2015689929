/*
 * A thrown explosive scene node whose behaviour comes from its ExplosiveWeaponSettings. Initialize
 * stores the game and scene graph and loads the model and material. OnNodePlaced then attaches a
 * rigid-body sphere whose collision callback explodes the grenade. An explosion sends TakeDamage
 * to nearby entities of other armies, flags the node for deletion, plays a sound and spawns a
 * particle emitter. Settings must be assigned before Initialize, and Initialize must run before
 * OnNodePlaced, because the controller is initialized with the game stored there.
 */
namespace MonsterShooter.Gameplay.Scene.Nodes
{
    using Config       = EngineCore.Common.Config;
    using EngineHelper = EngineCore.Common.EngineHelper;

    using IGameCamera = EngineCore.Common.Cameras.IGameCamera;
    using GameLog     = EngineCore.Common.GameLog;
    using LogLevel    = EngineCore.Common.LogLevel;
    using SceneGraph  = EngineCore.Scene.SceneGraph;
    using GameModel   = EngineCore.Scene.GameModel;
    using INode       = EngineCore.Scene.Nodes.INode;

    using ExplosiveWeaponSettings  = MonsterShooter.Gameplay.Entities.Weapons.ExplosiveWeaponSettings;
    using MonsterShooterGameEvents = MonsterShooter.Gameplay.Scene.Events.MonsterShooterGameEvents;

    using System.Xml.Serialization;
    using JigLibX.Collision;
    using JigLibX.Geometry;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System.Collections.Generic;

    //---------------------------------------------------
    public class GrenadeNode : EngineCore.Scene.Nodes.INode 
    {
        // Public properties -----------------------------
        [XmlIgnore]
        public ExplosiveWeaponSettings Settings { get; set; }
        /// <summary>
        /// Compared with each nearby entity's EntitySettings.Army, so entities of the same army
        /// take no damage.
        /// </summary>
        [XmlIgnore]
        public int Army { get; set; }

        /// <summary>
        /// The setter discards its value; only Initialize sets the backing field.
        /// </summary>
        [XmlIgnore]
        public Game Game
        {
            get { return m_game; }
            set {}
        }

        /// <summary>
        /// As with Game, the setter is a no-op and Initialize supplies the value.
        /// </summary>
        [XmlIgnore]
        public SceneGraph SceneGraph
        {
            get { return m_sceneGraph; }
            set {}
        }

        // Callbacks -------------------------------------
        public bool OnCollision (CollisionSkin skin1, CollisionSkin skin2)
        {
            // Any contact explodes the grenade, whatever the other skin is. Contacts that come
            // before the deletion flag is handled explode nothing more.
            if (!m_needToDelete)
            {
                this.Explode();
            }
            return true;
        }

        // Private data ----------------------------------
        private SceneGraph m_sceneGraph;
        private Game       m_game;
        private GameModel  m_model;

        // Private methods -------------------------------
        private void Explode ()
        {       
            // With a radius of zero or less, no damage is dealt, but the delete flag, sound and
            // effect below still happen.
            if (this.Settings.DamageRadius > 0f)
            {
                // The cast to EntityNode in the loop relies on this "EntityNode" type filter.
                List<INode> nodes = m_sceneGraph.FindInRadius (this, this.Settings.DamageRadius, "EntityNode");
                // One argument dictionary is shared by every receiver, carrying this grenade as
                // "Node" and the settings damage as "Damage".
                Dictionary<string,object> args = new Dictionary<string,object> ();
                args["Node"]   = this;
                args["Damage"] = this.Settings.Damage;

                foreach (INode n in nodes)
                {
                    // For example, a grenade of Army 1 damages an entity of Army 2 whose NoAttack
                    // is false, but skips any Army 1 entity.
                    if (((n as EntityNode).EntitySettings.Army != Army) && !(n as EntityNode).EntitySettings.NoAttack)
                    {
                        n.OnEvent ((int) MonsterShooterGameEvents.TakeDamage, args);
                    }
                }
            }

            // Setting this flag makes later OnCollision calls on this node do nothing, so each
            // grenade explodes once.
            m_needToDelete = true;

            EngineHelper.Create3DSound (this.Settings.ExplosionSoundID, this.Position, this.Game, this.SceneGraph);
            this.SpawnEffect ();
        }

        private void SpawnEffect ()
        {
            // Without an effect ID the explosion still deals damage and plays its sound, but shows
            // no particles.
            if (this.Settings.ExplosionEffectID == null)
                return;

            // The emitter starts at the grenade's position at the moment of explosion and is
            // initialized before it is added to the graph.
            EngineCore.Scene.Nodes.ParticleEmitterNode emitter = new EngineCore.Scene.Nodes.ParticleEmitterNode ();
            emitter.NeedToEmit = true;
            emitter.ParticleSettingsID = this.Settings.ExplosionEffectID;
            emitter.Position = this.Position;
            emitter.Initialize (m_game, m_sceneGraph);
            m_sceneGraph.AddNode (emitter);
        }

        // Scene nodes overloads -------------------------
        public override void OnNodePlaced ()
        {
            // A sphere of ShapeRadius centred on the node, with mass 1, free to move and rotate,
            // and OnCollision as its contact handler.
            base.Controller = new EngineCore.Scene.Controllers.RigidBodyController () {
                CollisionShape    = new Sphere (Vector3.Zero, this.Settings.ShapeRadius),
                CollisionCallback = new CollisionCallbackFn (this.OnCollision),
                CanRotate         = true,
                OffsetPosition    = Vector3.Zero,
                Mass              = 1.0f,
                Immovable         = false,
            };

            // Uses m_game, which is only set by Initialize.
            base.Controller.Initialize (m_game, this);

            EngineHelper.Create3DSound (this.Settings.BornSoundID, this.Position, this.Game, this.SceneGraph);
        }

        public override string GetNodeType ()
        {
            return "GrenadeNode";
        }

        /// <summary>
        /// When no model was loaded, returns float.MaxValue, the largest possible distance.
        /// </summary>
        public override float GetDistanceSquared (Ray ray)
        {
            if (m_model != null)
            {
                return EngineHelper.CalcDistanceSquared (ray, m_model.Model, this.GlobalMatrix);
            }

            return float.MaxValue;
        }

        /// <summary>
        /// The box is computed once from the GlobalMatrix of that moment; later calls return at
        /// once wherever the node has moved. Without a model nothing is cached, so a later call
        /// tries again.
        /// </summary>
        public override void CalcAABB ()
        {
            if (m_AABBCalculated)
                return;

            if (m_model == null)
                return;

            m_AABB = m_model.CalcAABB (this.GlobalMatrix);
            m_AABBCalculated = true;
        }

        public override void Initialize (Game game, SceneGraph sceneGraph)
        {
            m_sceneGraph = sceneGraph;
            m_game       = game;
            // The error material stays in place if the model is missing; m_model then stays null,
            // so Render draws nothing and CalcAABB does nothing.
            m_material   = Config.ErrorModelMaterial;

            Model modelPointer = (Model) m_sceneGraph.ResourceManager.GetObject (Settings.ModelID, "Model");

            if (modelPointer != null)
            {   
                // The material is looked up by name only when the model exists; an unknown name
                // logs a warning and falls back to the error material.
                m_material = m_sceneGraph.MaterialManager.GetMaterialByName (Settings.MaterialName);
                
                if (m_material == null)
                {
                    GameLog.WriteLine (LogLevel.Warning, "Node '" + m_nodeName + "' -- missing material with name '" + Settings.MaterialName + "'");
                    m_material = Config.ErrorModelMaterial;
                }
                
                m_model = new EngineCore.Scene.GameModel (modelPointer);
            }
        }

        public override void Render (IGameCamera camera)
        {
            base.Render (camera);

            if (m_model != null)
            {
                // The material is reassigned on every render, just before drawing, and takes the
                // model's skinning flag into account.
                m_material.AssignToModel (m_model.Model, m_model.IsSkinned);
                m_model.Draw (camera, this.GlobalMatrix);
            }
        }

        // Constructors ----------------------------------
        public GrenadeNode ()
        {}
    }
}

using System;
using System.Linq;
using EngineCore.Rendering.Particles;
using EngineCore.Common.Cameras;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using EngineCore.Rendering.Debug;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Class represents a particle effect in the scene graph.
    /// </summary>
    public class ParticleEmitterNode : INode
    {
        /// <summary>
        /// Holds the collection of particle settings/textures used when
        /// instancing particles on render.
        /// </summary>
        private ParticleSettingsCollection m_settings;

        /// <summary>
        /// Should have all particle systems needed to represent the particle effect
        /// in the scene graph.
        /// </summary>
        private ParticleEmitter[] m_particleEmitters;

        /// <summary>
        /// Id of the settings collection this node represents.
        /// </summary>
        private string m_particleSettingsID;

        /// <summary>
        /// Position of the node when it was created.
        /// </summary>
        private Vector3 m_previousPosition;

        /// <summary>
        /// Whether deletion of the node is left to the user/editor.
        /// </summary>
        private bool m_manualDeletionControl;

        /// <summary>
        /// Read only for its ActiveCamera, which the particle systems face when updated.
        /// </summary>
        private SceneGraph m_sceneGraph;

        /// <summary>
        /// Whether the node is set up to emit new particles or not.
        /// </summary>
        private bool m_needToEmit = true;

        /// <summary>
        /// Draw order, to be drawn after models.
        /// </summary>
        [XmlIgnore]
        public override int DrawOrder
        {
            get { return 4; }
        }

        /// <summary>
        /// Convenient property for accessing the array of particle systems.
        /// </summary>
        [XmlIgnore]
        public ParticleEmitter[] ParticleEmitters
        {
            get { return m_particleEmitters; }
            set { m_particleEmitters = value; }
        }

        /// <summary>
        /// Id of the settings collection this node represents.
        /// </summary>
        [XmlAttribute("ParticleSettingsID")]
        public string ParticleSettingsID
        {
            get { return m_particleSettingsID; }
            set { m_particleSettingsID = value; }
        }

        /// <summary>
        /// Flag for setting control of node deletion to the user/editor.
        /// </summary>
        [XmlIgnore]
        public bool ManualDeletionControl
        {
            get { return m_manualDeletionControl; }
            set { m_manualDeletionControl = value; }
        }

        /// <summary>
        /// Flag for deletion - returns true, unless the ParticleEmitterNode was
        /// initialized to control it's own deletion with it's child particle
        /// emmiters.
        /// </summary>
        [XmlIgnore]
        public override bool NeedToDelete
        {
            get
            {
                // With manual control, deletion waits for the explicit flag. Otherwise the node
                // asks to be deleted once every emitter has zero live particles.
                if ( m_manualDeletionControl ) return base.NeedToDelete;

                // A null array means Initialize failed or particles are disabled, so the node
                // deletes itself right away.
                if ( m_particleEmitters == null )
                    return true;

                foreach ( var emitter in m_particleEmitters )
                {
                    if ( emitter.ParticleSystem.AliveParticles != 0 )
                        return false;
                }

                return true;
            }
            set
            {
                base.NeedToDelete = value;
            }
        }

        [XmlIgnore]
        public bool NeedToEmit
        {
            get { return m_needToEmit; }
            set { m_needToEmit = value; }
        }

        /// <summary>
        /// Creates instance of the node and zeroes properties.
        /// </summary>
        public ParticleEmitterNode()
        {
            // The AABB is marked as already calculated so that cached-box logic elsewhere never
            // skips this node. CalcAABB here ignores the flag and rebuilds the box every call.
            m_particleEmitters = null;
            m_previousPosition = Position;
            m_AABBCalculated = true;
        }

        /// <summary>
        /// Returns node type.
        /// </summary>
        /// <returns></returns>
        public override string GetNodeType()
        {
            return "ParticleEmitterNode";
        }

        /// <summary>
        /// Returns false, as we want to draw this outside of a debugging loop.
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        public override bool CheckCriteria( NodeCriteria criteria )
        {
            // Only Normal matches, so filters for Glow or Transparent never select particle nodes.
            if ( criteria == NodeCriteria.Normal ) return true;
            else return false;
        }

        /// <summary>
        /// Gets the distance from the ray to the bounding sphere of any particle system.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        public override float GetDistanceSquared( Ray ray )
        {
            float? dist = m_AABB.Intersects( ray );
            // Intersects returns the distance along the ray, which is squared to match other
            // nodes. For example, a hit at 3 units gives 9, and a miss gives float.MaxValue.
            if ( dist != null ) return ( (float)dist * (float)dist );
            else return float.MaxValue;
        }

        /// <summary>
        /// Sets up particle systems from the passed in SceneGraph's content library.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        public override void Initialize( Game game, SceneGraph sceneGraph )
        {
            m_sceneGraph = sceneGraph;

            // With particle effects disabled, the node asks to be deleted and never builds
            // emitters. Later calls then see a null array.
            if ( !Common.Config.EnableParticleEffects )
            {
                NeedToDelete = true;
                return;
            }
                        
            if ( m_controller != null )
                m_controller.Initialize( game, this );

            m_material = Common.Config.ErrorModelMaterial;

            m_settings = (ParticleSettingsCollection)sceneGraph.ResourceManager
                .GetObject( m_particleSettingsID, "Particle" );

            // On a missing settings collection the emitter array stays null. Update and Render
            // then skip the node and NeedToDelete reports true.
            if ( m_settings == null )
            {
                Common.GameLog.WriteLine(
                    Common.LogLevel.Error,
                    "Can't load particle settings with id '" + m_particleSettingsID + "'" );
                return;
            }

            var quat = Quaternion.CreateFromRotationMatrix( Orientation );
            
            // construct particle system array and init
            int count = m_settings.Array.Length;
            m_particleEmitters = new ParticleEmitter[ count ];
            for ( int i = 0; i < count; i++ )
            {
                m_particleEmitters[ i ] = new ParticleEmitter();
                m_particleEmitters[ i ].Initialize( game, m_settings.Array[ i ] );
                m_particleEmitters[ i ].ParticleSystem.Rotation = quat;
                // Every emitter shares the collection-wide scale, but each has its own settings
                // entry.
                m_particleEmitters[ i ].ParticleSystem.Scale = m_settings.Scale;

                // IsOneShot tells the library that the particle system is only going
                // to emit once.
                if ( m_settings.Array[ i ].IsOneShot )
                    m_particleEmitters[ i ].Burst( Position );
                // IsOneShot is also how the look if a particle system should be 
                // allowed to be culled for performance reasons.  Never allow non-
                // oneshot to be culled.
                else if ( !m_manualDeletionControl )
                    m_particleEmitters[ i ].ParticleSystem.AddParticle( Position, Vector3.Zero );
            }
        }

        /// <summary>
        /// Forces all particle systems to destroy unmanaged resources.
        /// </summary>
        /// <param name="game"></param>
        public override void Deinitialize( Game game )
        {
            base.Deinitialize( game );

            if ( m_settings != null )
            {
                // The loop length comes from m_settings, which matches the array length because
                // both are sized from the same settings in Initialize.
                int count = m_settings.Array.Length;
                for ( int i = 0; i < count; i++ )
                {
                    if ( m_particleEmitters[ i ] != null )
                    {
                        m_particleEmitters[ i ].Dispose();
                        m_particleEmitters[ i ] = null;
                    }
                }

                m_settings = null;
            }
        }

        /// <summary>
        /// Creates and returns an AABB surrounding all particle systems in the
        /// ParticleEmitterNode instance.
        /// </summary>
        public override void CalcAABB()
        {
            // The box starts as a point at Position, so it always contains the node even when it
            // has no emitters.
            BoundingBox container = new BoundingBox( Position, Position );
            if ( m_particleEmitters != null )
            {
                foreach ( var emitter in m_particleEmitters )
                {
                    container = BoundingBox.CreateMerged( container,
                                                          emitter.ParticleSystem.GetBoundingBox() );
                }
            }
            m_AABB = container;
        }

        /// <summary>
        /// Resets particle systems back to their emitter settings.
        /// </summary>
        public void Reset()
        {
            if ( m_particleEmitters == null ) return;
            var quat = Quaternion.CreateFromRotationMatrix( Orientation );
            int count = m_settings.Array.Length;
            for ( int i = 0; i < count; i++ )
            {
                m_particleEmitters[ i ].ParticleSystem.Rotation = quat;
                // IsOneShot tells the library that the particle system is only going
                // to emit once.
                if ( m_particleEmitters[ i ].ParticleSystem.Settings.IsOneShot )
                    m_particleEmitters[ i ].Burst( Position );
                else
                    m_particleEmitters[ i ].CurrentTime = 0.0f;
            }
        }

        /// <summary>
        /// Updates particle systems.
        /// </summary>
        /// <param name="delta"></param>
        /// <param name="editorMode"></param>
        public override void Update( float delta, bool editorMode )
        {
            base.Update( delta, editorMode );

            if ( m_particleEmitters == null ) 
                return;

            // In editor mode emitters are not updated at all, so particles freeze in place as well
            // as stopping new emission.
            if ( editorMode ) // Don't emit when in editor mode
                return;

            var quat = Quaternion.CreateFromRotationMatrix( Orientation );

            int count = m_settings.Array.Length;
            for ( int i = 0; i < count; i++ )
            {
                m_particleEmitters[ i ].ParticleSystem.Rotation = quat;
                // IsOneShot tells the library that the particle system is only going
                // to emit once.
                if ( !m_particleEmitters[ i ].ParticleSystem.Settings.IsOneShot
                     && NeedToEmit )
                {
                    // One-shot systems are skipped because they already emitted in their burst.
                    // NeedToEmit only gates continuous emission, so existing particles still
                    // update.
                    m_particleEmitters[ i ].Emit( delta, Position );
                }

                // Moves the system's particles and turns their quads to face the active camera.
                m_particleEmitters[ i ].ParticleSystem.Update( delta, m_sceneGraph.ActiveCamera );
            }
        }

        /// <summary>
        /// Draws all particle systems.
        /// </summary>
        /// <param name="camera"></param>
        public override void Render( IGameCamera camera )
        {
            if ( Common.Config.DebugDraw )
            {
                AABBRender.Draw( m_AABB, m_AABBColor, camera );
            }

            if ( m_particleEmitters == null )
                return;

            int count = m_settings.Array.Length;
            for ( int i = 0; i < count; i++ )
            {
                m_particleEmitters[ i ].Draw( camera );
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Cameras;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Class represents a static or skinned model in a scene.
    /// </summary>
    public class ModelNode : INode
    {
        /// <summary>
        /// Models only allow 4 lights total.
        /// </summary>
        private const int LightCount = 4;

        /// <summary>
        /// Container for model and model animation data.
        /// </summary>
        private GameModel m_gameModel;

        /// <summary>
        /// Details the drawing order of the node; first determines transparency,
        /// then glow flag, returning a higher value as they are prioritized.
        /// </summary>
        [XmlIgnore]
        public override int DrawOrder
        {
            // The four combinations map to 0 through 3, so opaque non-glowing models come first,
            // then glowing, then transparent glowing, then plain transparent. Particle emitters
            // return 4 and so come after all of them.
            get
            {
                bool glow = CheckCriteria(NodeCriteria.Glow);
                bool trans = CheckCriteria(NodeCriteria.Transparent);

                if (!trans && glow)
                    return 1;
                if (trans && glow)
                    return 2;
                if (trans && !glow)
                    return 3;

                // nontransparent, noglow
                return 0;
            }
        }

        /// <summary>
        /// Provides read access to the internal GameModel instance, and write access
        /// to allow setting up resources internally.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public GameModel Model
        {
            get { return m_gameModel; }
            set { m_gameModel = value; }
        }

        /// <summary>
        /// Tells this node it needs to calculate things like skinning for processing
        /// the next rendering pass.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public bool NeedToUpdate
        {
            get { return m_needToUpdate; }
            set { m_needToUpdate = value; }
        }

        /// <summary>
        /// The model's ID in the content library.
        /// </summary>
        [Category("Common")]
        [XmlAttribute("ModelID")]
        public string ModelID
        {
            get { return m_modelID; }
            set { m_modelID = value; }
        }

        /// <summary>
        /// Returns the node type (ModelNode).
        /// </summary>
        /// <returns>Returns the node type (ModelNode).</returns>
        public override string GetNodeType()
        {
            return "ModelNode";
        }

        /// <summary>
        /// Gets the distance from the Ray to the Bounding Sphere.
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        public override float GetDistanceSquared( Ray ray )
        {
            if ( m_gameModel != null )
            {
                return EngineCore.Common.EngineHelper.CalcDistanceSquared( ray, m_gameModel.Model, GlobalMatrix );
            }
            return float.MaxValue;
        }

        /// <summary>
        /// Updates which lights are closest to this node.
        /// </summary>
        /// <param name="lights"></param>
        public override void CheckLights( IList<LightNode> lights )
        {
            // The light set is kept until Update sees the position change, so moving lights alone
            // never trigger a new pick. This method also reads m_gameModel without a null check,
            // so it must only run after Initialize.
            if ( m_lightsUpdated )
                return;

            // Convert model center to world space
            Vector3 center = Vector3.Transform( m_gameModel.Center, GlobalMatrix );

            // At most LightCount entries of m_lights are filled; Render passes the same array and
            // count, so the two calls must agree on LightCount.
            EngineCore.Common.EngineHelper.CheckLights( center, lights, m_lights, LightCount );

            m_lightsUpdated = true;
        }

        /// <summary>
        /// Creates a reference from this node to it's model data, stored
        /// in the content library, and creates a GameModel instance.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="sceneGraph"></param>
        public override void Initialize( Game game, SceneGraph sceneGraph )
        {
            EngineCore.Common.GameLog.WriteLine( EngineCore.Common.LogLevel.Info,
            "Loading node model \"" + m_modelID + "\";\n" + 
            "  Position: " + m_position + "\n" +
            "  Scale: " + m_scale );

            // A missing or failed lookup falls back to the configured error model and its
            // material, so a bad ModelID still renders something instead of leaving m_gameModel
            // null.
            var model = (Model)sceneGraph.ResourceManager.GetObject( m_modelID, "Model" );

            if ( model == null )
            {
                EngineCore.Common.GameLog.WriteLine( EngineCore.Common.LogLevel.Error,
                    "Can't load node model \"" + m_modelID + "\"" );
                model = EngineCore.Common.Config.ErrorModel;
                m_material = EngineCore.Common.Config.ErrorModelMaterial;
            }

            // The GameModel must exist before base.Initialize runs, since the base setup may
            // depend on the model being present.
            m_gameModel = new GameModel( model );

            base.Initialize( game, sceneGraph );

            // Seeding m_lastPos here stops the first Update from treating the initial placement as
            // a move.
            m_lastPos = Position;
        }

        /// <summary>
        /// Creates and returns the AABB that should currently surround this model
        /// in worldspace.
        /// </summary>
        public override void CalcAABB()
        {
            // The cached flag is cleared elsewhere; this method never resets it, so the box stays
            // stale until that happens.
            if ( m_AABBCalculated )
                return;

            if ( m_gameModel == null )
                return;

            m_AABB = m_gameModel.CalcAABB( GlobalMatrix );

            m_AABBCalculated = true;
        }

        /// <summary>
        /// Update any node animation data.
        /// </summary>
        /// <param name="delta"></param>
        public override void Update( float delta, bool editorMode )
        {
            base.Update( delta, editorMode );

            // Animation advances only for skinned models and only while NeedToUpdate is set,
            // letting callers freeze a pose without unloading it.
            if ( m_needToUpdate && m_gameModel.IsSkinned )
            {
                m_gameModel.AnimationPlayer.Update( delta, GlobalMatrix );
            }

            // Any change of position, even a tiny one, clears the light cache so CheckLights picks
            // again on its next call.
            if ( m_lastPos != Position )
            {
                m_lightsUpdated = false;
            }

            m_lastPos = Position;
        }

        /// <summary>
        /// Draws the model.
        /// </summary>
        /// <param name="camera"></param>
        public override void Render( IGameCamera camera )
        {
            base.Render( camera );

            // The material is assigned on every draw because the same Model may be shared with
            // other nodes using different materials.
            m_material.AssignToModel( m_gameModel.Model, m_gameModel.IsSkinned );

            EngineCore.Common.EngineHelper.SetupModelLighting( m_gameModel.Model, m_lights, LightCount );

            m_gameModel.Draw( camera, GlobalMatrix );
        }

        /// <summary>
        /// Closest lights to this node.
        /// </summary>
        private LightNode[] m_lights = new LightNode[ LightCount ];

        /// <summary>
        /// Container for the model to reference in the content library.
        /// </summary>
        private string m_modelID;

        /// <summary>
        /// Flag on wheter to update animation data.
        /// </summary>
        private bool m_needToUpdate = true;

        /// <summary>
        /// Whether the lights have been updated.
        /// </summary>
        private bool m_lightsUpdated;

        /// <summary>
        /// Used to detect changes in the position.
        /// </summary>
        private Vector3 m_lastPos;
    }
}

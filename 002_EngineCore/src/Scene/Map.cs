using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using JigLibX.Math;
using JigLibX.Physics;
using JigLibX.Geometry;
using JigLibX.Collision;

using EngineCore.Common.Cameras;
using EngineCore.Common.Serialization;
using EngineCore.Scene.Nodes;
using EngineCore.Scene.Controllers;
using EngineCore.Rendering;
using EngineCore.Rendering.Materials;
using EngineCore.Rendering.Debug;
using EngineCore.Common.Resources;
using EngineCore.Common;

namespace EngineCore.Scene
{
    /// <summary>
    /// Class to represent the game world.
    /// </summary>
    public class Map : IDisposable
    {
        // Root node of the scene.
        private SceneGraph m_sceneGraph = null;
        // Content manager to use.
        private ContentManager m_contentManager = null;
        // Graphics device to use.
        private GraphicsDevice m_graphicsDevice = null;
        // Main game object.
        private Game m_game = null;
        // Material manager object.
        private MaterialManager m_materialManager = null;
        // Resource manager object.
        private ResourceManager m_resourceManager = null;
        // Global ambient value to be added before rendering materials.
        private Color m_globalAmbient = Color.Black;
        // Physics system.
        private PhysicsSystem m_physics = null;
        // Editor mode flag.
        private bool m_editorMode = false;
        // Initialization flag.
        private bool m_initialized = false;

        #region Properties

        /// <summary>
        /// Global ambient value to be added before rendering materials.
        /// </summary>
        [XmlElement("GlobalAmbient")]
        public Color GlobalAmbient
        {
            get
            {
                return this.m_globalAmbient;
            }
            set
            {
                this.m_globalAmbient = value;

                // Before Initialize no material manager exists, so the ambient value is only
                // stored and applied later.
                if(null != this.m_materialManager)
                {
                    UpdateGlobalAmbient();
                }
            }
        }
        /// <summary>
        /// Editor mode flag.
        /// </summary>
        [XmlAttribute("EditorMode")]
        public bool EditorMode
        {
            get
            {
                return this.m_editorMode;
            }
            set
            {
                this.m_editorMode = value;
            }
        }

        /// <summary>
        /// Scene graph to be used (root node).
        /// </summary>
        [XmlElement("SceneGraph", typeof(SceneGraph))]
        public SceneGraph SceneGraph
        {
            get
            {
                return this.m_sceneGraph;
            }
            set
            {
                this.m_sceneGraph = value;
            }
        }

        /// <summary>
        /// Physics system used in the scene.
        /// </summary>
        [XmlIgnore]
        public PhysicsSystem Physics
        {
            get
            {
                return this.m_physics;
            }
            set
            {
            }
        }

        /// <summary>
        /// Reference to the game object.
        /// </summary>
        [XmlIgnore]
        public Game Game
        {
            get
            {
                return this.m_game;
            }
            set
            {
            }
        }

        #endregion

        #region Serialization and Deserialization

        /// <summary>
        /// Serializes a map object to a file.
        /// </summary>
        /// <param name="map">Map to serialize</param>
        /// <param name="path">Destination file path</param>
        static public void SaveMap(Map map, string path)
        {
            try
            {
                // The writer is closed even if Serialize throws.
                XmlSerializer serializer = new XmlSerializer(typeof(Map));
                using TextWriter writer = new StreamWriter(path);
                serializer.Serialize(writer, map);
                writer.Close();
            }
            catch(FileNotFoundException e)
            {
                GameLog.WriteLine(LogLevel.Error, "Load Failed.");
                GameLog.WriteLine(LogLevel.Error, e.ToString());
            }
            catch(System.InvalidOperationException e)
            {
                GameLog.WriteLine(LogLevel.Error, "Save Failed.");
                GameLog.WriteLine(LogLevel.Error, e.ToString());
            }
        }       

        /// <summary>
        /// Deserializes a map from a file.
        /// </summary>
        /// <param name="path">Serialized file path</param>
        /// <param name="game">Game object to use.</param>
        /// <param name="manager">Material manager to use</param>
        /// <param name="resourceManager">Resource manager to use</param>
        /// <returns>Deserialized Map object</returns>
        static public Map LoadMap(string path, Game game, MaterialManager manager, ResourceManager resourceManager)
        {
            Map map = null;
            
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Map));                                
                using TextReader reader = new StreamReader(path);
                XmlReaderSettings settings = new XmlReaderSettings();
                // DTDs are prohibited and external resolution is disabled while reading the map
                // file.
                settings.ProhibitDtd = true;
                settings.XmlResolver = null;
                XmlReader xmlReader = XmlReader.Create(reader, settings);
                map = (Map)serializer.Deserialize(xmlReader);
                reader.Close();
                // Initialize runs only after a successful deserialize. On a caught failure the
                // method returns null, so callers must check the result.
                map.Initialize(game, manager, resourceManager);
            }
            catch(FileNotFoundException e)
            {
                GameLog.WriteLine(LogLevel.Error, "Load Failed.");
                GameLog.WriteLine(LogLevel.Error, e.ToString());
            }
            catch(System.InvalidOperationException e)
            {
                GameLog.WriteLine(LogLevel.Error, "Load Failed.");
                GameLog.WriteLine(LogLevel.Error, e.ToString());
            }         

            return map;
        }    

        #endregion

        /// <summary>
        /// Default constructor that doesn't set necessary members (i.e. content manager,
        /// game reference, etc.)
        /// NOTE: You should call Initialize in order to set map from a deserialized file.
        /// </summary>
        public Map()
        {
            this.m_graphicsDevice = null;
            this.m_contentManager = null;
            this.m_game = null;
            this.m_resourceManager = null;
            this.m_materialManager = null;
            this.m_globalAmbient = Color.Black;
            this.m_physics = null;
            // A new graph is created so deserialization and direct use both start from a non-null
            // scene graph.
            this.m_sceneGraph = new SceneGraph();
            
            // Create physics system
            this.m_physics = new PhysicsSystem();
            // The physics system is created here, not deserialized. The single iteration counts
            // trade accuracy for speed.
            this.m_physics.CollisionSystem = new CollisionSystemSAP();
            this.m_physics.NumCollisionIterations = 1;
            this.m_physics.NumContactIterations = 1;
            this.m_physics.NumPenetrationRelaxtionTimesteps = 1;
        }

        /// <summary>
        /// Updates the global ambient color when the map is deserialized.
        /// </summary>
        private void UpdateGlobalAmbient()
        {
            if(null == this.m_materialManager)
            {
                return;
            }

            // Update all the materials in the material manager.
            foreach(IMaterial material in this.m_materialManager.Materials)
            {
                material.GlobalAmbient = this.m_globalAmbient;
            }
            // Change the error model material as well.
            Config.ErrorModelMaterial.GlobalAmbient = this.m_globalAmbient;
        }

        /// <summary>
        /// Initializes this map object, should be called after the map has been deserialized.
        /// (NOTE: Should be called after Serializes members are reconstructed but before the object is placed in the world.)
        /// </summary>
        /// <param name="game">Current game object to be used.</param>
        /// <param name="materialManager">Materials manager object to be used.</param>
        /// <param name="resourceManager">Resources manager objects to be used.</param>
        public void Initialize(Game game, MaterialManager materialManager, ResourceManager resourceManager)
        {
            // A second call does nothing, so the first call's managers stay in use.
            if(true == this.m_initialized)
            {
                return;
            }

            this.m_game = game;
            this.m_graphicsDevice = game.GraphicsDevice;
            this.m_contentManager = game.Content;
            this.m_materialManager = materialManager;
            this.m_resourceManager = resourceManager;

            // The scene graph is initialized before the ambient update so its materials exist when
            // the ambient is applied.
            this.m_sceneGraph.Initialize(game, materialManager, resourceManager);

            if(null != this.m_materialManager)
            {
                UpdateGlobalAmbient();
            }

            this.m_initialized = true;
        }

        /// <summary>
        /// Clears the map releasing all resources.
        /// </summary>
        public void ClearMap()
        {
            if(false == this.m_initialized)
            {
                return;
            }          
            
            this.m_sceneGraph.Clear();
        }

        #region IDisposable Members

        /// <summary>
        /// Clear the map releasing resources.
        /// NOTE: Should be called before the game quits.
        /// </summary>
        public void Dispose()
        {
            // An uninitialized map skips cleanup, but the flag is still reset.
            if(true == this.m_initialized)
            {
                ClearMap();
                this.SceneGraph.Dispose();                
            }

            this.m_initialized = false;
        }

        #endregion      

        /// <summary>
        /// Updates the logic for the scene objects.
        /// </summary>
        /// <param name="gameTime">A snapshot of the game timing values provided by the framework</param>
        public void Update(GameTime gameTime)
        {
            if(false == this.m_initialized)
            {
                return;
            }

            // JigLibX uses a global current system, so each map sets its own before updating in
            // case several maps exist.
            PhysicsSystem.CurrentPhysicsSystem = this.m_physics;
            
            // Update the scene graph.
            m_sceneGraph.Update(gameTime, this.m_editorMode);
        }

        /// <summary>
        /// Draws the scene graph.
        /// </summary>
        public void Render()
        {
            if(false == this.m_initialized)
            {
                return;
            }
            
            // Update the global ambient color.
            UpdateGlobalAmbient();

            // Draw the scene graph.
            m_sceneGraph.Render();
        }
    }
}

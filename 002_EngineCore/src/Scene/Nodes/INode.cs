using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Scene.Events;
using EngineCore.Scene.Controllers;
using EngineCore.Rendering.Materials;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Abstract base class for all scene nodes.
    /// </summary>
    public abstract class INode : IGameEventHandler
    {
        #region Node properties
        /// <summary>
        /// Natural draw order (smaller draw order values first)
        /// </summary>
        [XmlIgnore]
        public virtual int DrawOrder => int.MaxValue;
        
        /// <summary>
        /// Option for grouping in editor. Otherwise is NOT used/needed in game or logic
        /// </summary>
        [Category("Common"), XmlAttribute("Name")]
        public string Name
        {
            get { return m_nodeName; }
            set { m_nodeName = value; }
        }

        /// <summary>
        /// Movement properties
        /// </summary>
        [XmlElement("Position"), Category("Transform")]
        public Vector3 Position
        {
            // Every position change clears the AABB flag, so CalcAABB rebuilds the box on the next
            // Update, and the controller is told about the move.
            get { return m_position; }
            set
            {
                m_position = value;
                m_AABBCalculated = false;
                UpdateControllerPosition();
            }
        }

        [Browsable(false), XmlIgnore]
        public IController Controller
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        [Category("Transform"), XmlElement("Scale")]
        public Vector3 ScaleVector
        {
            get { return m_scale; }
            set
            {
                m_scale = value;
                m_AABBCalculated = false;
                UpdateControllerPosition();
            }
        }

        [XmlElement("Rotation"), Category("Transform")]
        public Matrix Orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                m_AABBCalculated = false;
                UpdateControllerOrientation();
            }
        }

        [Browsable(false), XmlIgnore]
        public Matrix GlobalMatrix
        {
            // Scale is applied first, then rotation, then translation. For example, scale (2,2,2)
            // with position (10,0,0) maps the local point (1,0,0) to (12,0,0) when there is no
            // rotation.
            get => Matrix.CreateScale(m_scale) * m_orientation * Matrix.CreateTranslation(m_position);
            // The setter does nothing; the matrix is always built from position, scale and
            // orientation, so assigning to it has no effect.
            set { }
        }
        
        [Browsable(false), XmlIgnore]
        public virtual bool NeedToDelete
        {
            get { return m_needToDelete; }
            set { m_needToDelete = value; }
        }
        
        /// <summary>
        /// Node will be saved to scene file if true
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public bool NeedToSerialize
        {
            get { return m_needToSerialize; }
            set { m_needToSerialize = value; }
        }

        /// <summary>
        /// AABB wireframe color
        /// </summary>
        [XmlIgnore, Browsable(false)]
        public Color AABBColor
        {
            get { return m_AABBColor; }
            set { m_AABBColor = value; }
        }

        /// <summary>
        /// 8-9 faster than building it with coordinates from animation controller
        /// </summary>
        [XmlIgnore, ContentSerializerIgnore, Browsable(false)]
        public BoundingBox AABB
        {
            get { return m_AABB; }
            // The setter does nothing; derived nodes fill m_AABB in CalcAABB.
            set { }
        }

        /// <summary>
        /// Visibility flag. Idea was to use between CalcAABB and CheckCriteria during rendering, but its not needed anymore.
        /// </summary>
        [XmlAttribute("Visible"), Browsable(false)]
        public bool IsVisible
        {
            get { return m_isVisible; }
            set { m_isVisible = value; }
        }

        [Category("Common"), XmlAttribute("Material")]
        public string MaterialName
        {
            get { return m_materialName; }
            set { m_materialName = value; }
        }

        [XmlIgnore, Browsable(false)]
        public IMaterial Material
        {
            get { return m_material; }
            set { m_material = value; }
        }

        #endregion

        #region Node lifecycle methods
        
        /// <summary>
        /// Event handler
        /// </summary>
        /// <param name="type">standard - 0 - delete, 1 - translate, 2 - rotate</param>
        /// <param name="data">additional data</param>
        /// <returns>true - event was processed, false - event was skipped</returns>
        public override bool OnEvent(int type, object data)
        {
            // for standard events, do standard handling
            if (type == (int) CommonGameEvents.Delete)
            {
                // Deletion is only flagged here; the node is removed later by whatever reads
                // NeedToDelete.
                m_needToDelete = true;
                return true;
            }
            if (type == (int) CommonGameEvents.Move)
            {
                // The cast throws if the data is not a boxed Vector3.
                var offset = (Vector3)data;
                Translate(offset);
                return true;
            }
            if (type == (int) CommonGameEvents.Rotate)
            {
                // X, Y and Z are passed to Rotate as pitch, yaw and roll, in that order.
                var angles = (Vector3)data;
                Rotate(angles.X, angles.Y, angles.Z);
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Called after this node get's placed into scene graph
        /// </summary>
        public virtual void OnNodePlaced()
        {
        }
        
        /// <summary>
        /// Called post scene graph initialization. Use it for detecting lights that needs to affect this node.
        /// </summary>
        /// <param name="lights">List of lights in scene</param>
        public virtual void CheckLights(IList<LightNode> lights)
        {
        }
        
        /// <summary>
        /// Check if this node passes 'criteria' to be rendered
        /// </summary>
        /// <param name="criteria">List of node criteria flags</param>
        /// <returns>true if node needs to be rendered in specific 'criteria' pass</returns>
        public virtual bool CheckCriteria(NodeCriteria criteria)
        {
            // Calls the material directly, so Initialize must have run first; otherwise m_material
            // is null.
            if (criteria == NodeCriteria.Glow)
                return m_material.CheckCriteria(MaterialCriteria.Glow);
            if (criteria == NodeCriteria.Transparent)
                return m_material.CheckCriteria(MaterialCriteria.Transparent);
            return false;
        }
        
        /// <summary>
        /// Slow method (uses expensive Vector3.Distance).
        /// Redefine this method if your node needs different Distance definitions.
        /// </summary>
        /// <param name="ray">Ray</param>
        /// <returns>Squared distance from ray handle (in case of sprite is sprite position, etc..) to ray source</returns>
        public abstract float GetDistanceSquared(Ray ray);
        
        /// <summary>
        /// Fast method. Should return squared distance from Near plane or any other fast defined measure
        /// </summary>
        /// <param name="camera">Camera</param>
        /// <returns>Squared distance from AABB center to camera position</returns>
        public virtual float GetDistanceSquaredFast(IGameCamera camera)
        {
            // Uses the cached AABB, which lags by one Update after a move. For example, Min
            // (0,0,0) and Max (2,2,2) give the center (1,1,1).
            var aabbCenter = (m_AABB.Max + m_AABB.Min) * 0.5f;
            return (camera.Position - aabbCenter).LengthSquared();
        }

        /// <summary>
        /// Deinitialize method.
        /// </summary>
        /// <param name="game">Game context</param>
        public virtual void Deinitialize(Game game)
        {
            if (m_controller != null)
            {
                m_controller.Deinitialize(game, this);
            }
        }

        /// <summary>
        /// Initialize method.
        /// Must be called after after rendering manager, input manager and resource manager are initialized.
        /// </summary>
        public virtual void Initialize(Game game, SceneGraph sceneGraph)
        {
            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
            
            // prepare game material, if most of initialization were done already
            m_material = sceneGraph.MaterialManager.GetMaterialByName(m_materialName);
            if (m_material == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "Node '" + m_nodeName + "' -- missing material with name '" + m_materialName + "'");
                m_material = Config.ErrorModelMaterial;   
            }
        }
        
        /// <summary>
        /// Update method.
        /// </summary>
        /// <param name="delta">Delta time s.</param>
        /// <param name="editorMode">True if editor mode enabled</param>
        public virtual void Update(float delta, bool editorMode)
        {
            // recalc AABB if needed
            CalcAABB();
            // update controlers
            if (!editorMode && m_controller != null)
            {
                // The controller writes the orientation and position fields by ref, which bypasses
                // the property setters and their notifications.
                m_controller.Update(ref m_orientation, ref m_position, delta);
                // recalc AABB in case controler has changed position/orientation
                m_AABBCalculated = false;
            }
        }
        
        /// <summary>
        /// Render method.
        /// </summary>
        /// <param name="camera">Camera</param>
        public virtual void Render(IGameCamera camera)
        {
            if (Config.DebugDraw)
            {
                if (m_controller != null)
                {
                    m_controller.DebugDraw(camera);  
                }
            }
        }
        
        #endregion
        
        /// <summary>
        /// Redefined only to show name of node in editor dropdown menus
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Method will be called to recalculate Aabb if its needed
        /// </summary>
        public abstract void CalcAABB();

        /// <summary>
        /// Name of the node type
        /// </summary>
        public abstract string GetNodeType();

        private void UpdateControllerOrientation()
        {
            if (m_controller != null)
            {
                m_controller.OnOrientationChanged(this);
            }
        }

        private void UpdateControllerPosition()
        {
            if (m_controller != null)
            {
                m_controller.OnPositionChanged(this);
            }   
        }
        
        
        /// <summary>
        /// Extra simple AABB collision check
        /// </summary>
        /// <param name="node">Node to check against</param>
        /// <returns>False if there is no collision</returns>
        public bool CheckAABBCollision(INode node)
        {
            // A node never collides with itself.
            if (node == this) return false;

            // check if source node is intersecting current one
            if (!m_AABB.Intersects(node.AABB)) return false;

            return true;
        }
        
        // position helpers
        public void Translate(Vector3 translation)
        {
            m_position += translation;
            m_AABBCalculated = false;
            UpdateControllerPosition();
        }

        
        // scale helpers
        public void SetScale(Vector3 scale)
        {
            m_scale = scale;
            m_AABBCalculated = false;
            // Scale changes notify the controller through the position callback; there is no
            // separate scale callback.
            UpdateControllerPosition();
        }

        public void SetScale(float sx, float sy, float sz)
        {
            m_scale = new Vector3(sx, sy, sz);
            m_AABBCalculated = false;
            UpdateControllerPosition();
        }
        
        public void Scale(Vector3 scale)
        {
            // Adds to the current scale rather than multiplying it. For example, (1,1,1) plus
            // (0.5,0,0) gives (1.5,1,1).
            m_scale += scale;
            m_AABBCalculated = false;
            UpdateControllerPosition();
        }

        public void Scale(float sx, float sy, float sz)
        {
            m_scale += new Vector3(sx, sy, sz);
            m_AABBCalculated = false;
            UpdateControllerPosition();
        }
        
        
        // orientation helpers
        public Vector3 GetAngles()
        {
            return EngineHelper.GetEulerAnglesFromRotationMatrix(m_orientation);
        }
        
        public void SetAngles(Vector3 angles)
        {
            // XNA's yaw, pitch and roll map to the Y, X and Z angles, so the Vector3 is read as
            // pitch=X, yaw=Y, roll=Z.
            m_orientation = Matrix.CreateFromYawPitchRoll(angles.Y,angles.X, angles.Z);
            m_AABBCalculated = false;
            UpdateControllerOrientation();
        }
        
        public void SetAngles(float x, float y, float z)
        {
            m_orientation = Matrix.CreateFromYawPitchRoll(y, x, z);
            m_AABBCalculated = false;
            UpdateControllerOrientation();
        }
        
        public void Rotate(Vector3 rotationAxis, float angle)
        {
            // The new rotation is multiplied on the right, so it is applied after the current
            // orientation.
            m_orientation *= Matrix.CreateFromAxisAngle(rotationAxis, angle);
            m_AABBCalculated = false;
            UpdateControllerOrientation();
        }
        
        public void Rotate(float x, float y, float z)
        {
            m_orientation *= Matrix.CreateFromYawPitchRoll(y, x, z);
            m_AABBCalculated = false;
            UpdateControllerOrientation();
        }
        
        public void Orient(Vector3 direction)
        {
            // The direction must not be zero or parallel to Up, or CreateWorld cannot build a
            // valid basis.
            m_orientation = Matrix.CreateWorld(Vector3.Zero, direction, Vector3.Up);
            m_AABBCalculated = false;
            UpdateControllerOrientation();
        }

        public virtual void GetDirection(out Vector3 result)
        {
            // Local +Z is taken as the node's forward direction.
            var transformDir = Vector3.UnitZ;
            Vector3.Transform(ref transformDir, ref m_orientation, out result);
        }
        
        protected Vector3 m_position = Vector3.Zero;
        protected Vector3 m_scale = Vector3.One;
        protected Matrix m_orientation = Matrix.Identity;
        
        protected bool m_AABBCalculated = false;
        protected BoundingBox m_AABB = new BoundingBox();
        protected Color m_AABBColor = Color.Magenta;
        protected bool m_isVisible = true;
        
        protected string m_nodeName = "generic";
        protected bool m_needToSerialize = true;
        protected bool m_needToDelete = false;
        
        protected IController m_controller = null;

        protected IMaterial m_material = null; // required form rendering
        protected string m_materialName = "";
    }
}

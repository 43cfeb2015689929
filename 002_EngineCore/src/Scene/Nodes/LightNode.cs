using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Node that encapsulates light properties
    /// </summary>
    public class LightNode : INode
    {
        private const float MarkerRadius = 1f;

        /// <summary>
        /// Color vector
        /// </summary>
        [XmlIgnore]
        public Vector4 ColorVector = Color.White.ToVector4();
        
        // Debug sphere
        [Browsable(false), XmlIgnore]
        public DebugSphere DebugSphere
        {
            get { return m_debugSphere;}
            set { }
        }

        /// <summary>
        /// Light falloff coefficient
        /// </summary>
        [XmlElement("Falloff"), Category("Light")]
        public float Falloff
        {
            get { return m_falloff; }
            set { m_falloff = value; }
        }
        
        /// <summary>
        /// Light attenuation radius
        /// </summary>
        [Category("Light"), XmlElement("Radius")]
        public float Radius
        {
            get { return m_radius; }
            set { m_radius = value; }
        }
        
        /// <summary>
        /// Optimization  parameter
        /// </summary>
        [Browsable(false), XmlIgnore]
        public float RadiusSquared
        {
            // For example, the default radius of 30 gives 900.
            get { return m_radius * m_radius; }
        }
        
        /// <summary>
        /// Light color
        /// </summary>
        [Category("Light"), XmlElement("Color")]
        public Color Color
        {
            get { return m_color; }
            set 
            {
                // The debug sphere colour is not set from m_color at construction; it changes only
                // through this setter.
                m_debugSphere.SetColor(value);
                m_color = value;
                ColorVector = m_color.ToVector4();
            }
        }
        
        #region Life cycle methods
        
        public override string GetNodeType()
        {
            return "LightNode";
        }

        /// <summary>
        /// Light only lives in lights pass
        /// </summary>
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            return false;
        }

        /// <summary>
        /// Get distance using sphere test in point 
        /// </summary>
        /// <param name="ray"></param>
        /// <returns></returns>
        public override float GetDistanceSquared(Ray ray)
        {
            // Picking uses a fixed sphere of radius MarkerRadius, whatever the light's radius is.
            BoundingSphere sphere = new BoundingSphere(Position, MarkerRadius);
            float? result;
            sphere.Intersects(ref ray, out result);
            if (result.HasValue)
            {
                // Intersects returns the distance along the ray, so it is squared to match the
                // method contract. This assumes a unit-length ray direction.
                return result.Value * result.Value;
            }
            return Single.MaxValue;
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game, SceneGraph sceneGraph)
        {
            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
            m_material = Config.ErrorModelMaterial;
        }

        /// <summary>
        /// Small AABB
        /// </summary>
        public override void CalcAABB()
        {
            if (m_AABBCalculated) return;
            // simple
            m_AABB.Min = Position - new Vector3(MarkerRadius);
            m_AABB.Max = Position + new Vector3(MarkerRadius);
            m_AABBCalculated = true;
        }

        /// <summary>
        /// Render debug representation of light
        /// </summary>
        /// <param name="camera"></param>
        public override void Render(IGameCamera camera)
        {
            if (Config.DebugDraw)
            {
                // The first draw is a solid marker of the sphere's own size at the light position.
                m_debugSphere.World = Matrix.CreateTranslation(Position);
                ShapeRender.Draw(m_debugSphere, camera, FillMode.Solid);  
                // The second draw is scaled by the light's radius and drawn as a wireframe to show
                // the attenuation range. The scale is multiplied before the translation so the
                // sphere stays centered on Position.
                m_debugSphere.World = Matrix.CreateScale(m_radius) * m_debugSphere.World;
                ShapeRender.Draw(m_debugSphere, camera, FillMode.WireFrame);   
            }
        }
        #endregion

        /// <summary>
        /// Debug shape
        /// </summary>
        private DebugSphere m_debugSphere = new DebugSphere(8, 8); 
        private float m_radius = 30f;
        private float m_falloff = 2f;
        private Color m_color = Color.White;
    }
}

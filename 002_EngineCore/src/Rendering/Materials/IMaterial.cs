/*
 * Abstract base for materials. It holds the serialized name and resource path, plus a global
 * ambient color that is kept out of XML. It declares what derived materials must provide:
 * Initialize, assigning effects to models or mesh parts, criteria checks, and saving, switching
 * and restoring techniques. GlobalAmbient is virtual so a derived material can forward changes
 * into its shaders, and Update does nothing unless overridden.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Rendering.Effects.Parameters;
using EngineCore.Common;
using EngineCore.Common.Resources;

namespace EngineCore.Rendering.Materials
{
    public abstract class IMaterial
    {
        #region ** fields

        /// <summary>
        /// These defaults remain when the XML omits Name or Path, since the serializer only
        /// overwrites the elements it finds.
        /// </summary>
        protected string m_name = "Default material";
        protected string m_path = "";

        protected Color m_globalAmbient = Color.Black;

        #endregion

        #region ** interface

        #region public:

        #region Properties:
        /// <summary>
        /// Material name.
        /// </summary>
        [XmlElement("Name"), Category("Common")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Material resource path.
        /// </summary>
        [XmlElement("Path"), Browsable(false)]
        public string Path
        {
            get { return m_path; }
            set { m_path = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public virtual Color GlobalAmbient
        {
            get { return m_globalAmbient; }
            set { m_globalAmbient = value; }
        }

        #endregion

        #region Common

        /// <summary>
        /// Receives the frame delta. Only materials with time-dependent state, such as the
        /// scrolling offset in AnimatedMaterial, need to override it.
        /// </summary>
        public virtual void Update(float delta)
        {

        }

        public override string ToString()
        {
            // Returns the material name, so anything that shows the object as text displays Name.
            return m_name;
        }

        #endregion

        #region MaterialManager functionality

        /// <summary>
        /// In BasicMaterial and its subclasses this is where the effects are created, so it must
        /// run before Update, the technique methods or the assignment methods use them.
        /// </summary>
        public abstract void Initialize(Game game, MaterialManager materialManager);
        #endregion

        #region Criteria working

        public abstract void AssignToModel(Model model, bool skinned);
        public abstract void AssignToMeshPart(ModelMeshPart part, bool skinned);

        /// <summary>
        /// Saves current shader techniques.
        /// </summary>
        public abstract void PushTechnique();
        public abstract void SetTechniqueByName(string name);

        /// <summary>
        /// Restore shader techniques.
        /// </summary>
        public abstract void PopTechnique();

        /// <summary>
        /// Check match criteria.
        /// </summary>
        public abstract bool CheckCriteria(MaterialCriteria criteria);

        #endregion

        #endregion

        #endregion
    }
}

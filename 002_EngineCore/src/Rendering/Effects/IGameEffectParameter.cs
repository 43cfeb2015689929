using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Resources;

namespace EngineCore.Rendering.Effects
{
    /// <summary>
    /// One named shader parameter of a game effect, read from the effect's XML file and written
    /// into the shader before every draw.
    /// </summary>
    public abstract class IGameEffectParameter
    {
        private string m_name;

        /// <summary>
        /// Name of the shader parameter this value is written to.
        /// </summary>
        [XmlElement("Name")]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// True once the parameter has run its course; the effect is then finished.
        /// </summary>
        [XmlIgnore]
        public virtual bool NeedToDelete
        {
            get { return false; }
        }

        /// <summary>
        /// Each subclass builds its own instance and copies its fields, then calls
        /// SetIGameEffectParameterCommon for the shared state.
        /// </summary>
        public abstract IGameEffectParameter Clone(Game game);

        protected void SetIGameEffectParameterCommon(IGameEffectParameter parameter, Game game)
        {
            parameter.Name = Name;
        }

        /// <summary>
        /// Only updateable parameters get Update calls from the effect.
        /// </summary>
        public virtual bool IsUpdateable()
        {
            return false;
        }

        public virtual void Update(float delta)
        {
        }

        public abstract void SetupEffect(Effect shader);

        public virtual void Initialize(Game game, ResourceManager resourceManager)
        {
        }

        public virtual void Deinitialize()
        {
        }
    }
}

/*
 * Holds one float and writes it into the shader parameter whose name matches the inherited Name.
 * The value comes from the XML "Value" element and stays fixed after loading. Clone copies the
 * value onto a fresh instance and then applies the shared base settings. IsUpdateable returns
 * false because nothing here changes the value over time.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Effects.Parameters
{
    public class FloatEffectParameter : IGameEffectParameter
    {
        #region ** fields

        private float m_value;

        #endregion

        #region ** interface

        #region public:

        [XmlElement("Value")]
        public float Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        public FloatEffectParameter()
        {
            m_value = 0;
        }

        public override IGameEffectParameter Clone(Game game)
        {
            FloatEffectParameter param = new FloatEffectParameter();

            param.Value = Value;

            SetIGameEffectParameterCommon(param, game);

            return param;
        }

        public override bool IsUpdateable()
        {
            return false;
        }

        #endregion

        #region protected:
        
        public override void SetupEffect(Effect shader)
        {
            shader.Parameters[Name].SetValue(m_value);
        }

        #endregion

        #endregion
    }
}

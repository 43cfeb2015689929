/*
 * Holds a fixed Vector3 read from the XML "Value" element and writes it into the effect parameter
 * named by Name whenever SetupEffect runs. Clone copies the vector onto a fresh instance and then
 * applies the common base settings. IsUpdateable returns false, so no per-frame Update changes the
 * value.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Effects.Parameters
{
    public class Vector3EffectParameter : IGameEffectParameter
    {
        #region ** fields

        private Vector3 m_value;

        #endregion

        #region ** interface

        #region public:

        /// <summary>
        /// Vector3 parameter value.
        /// </summary>
        [XmlElement("Value")]
        public Vector3 Value
        {
            get { return m_value; }
            set { m_value = value; }
        }


        public Vector3EffectParameter()
        {
            // When the XML has no Value element the zero vector remains, because the serializer
            // only overwrites the elements it finds.
            m_value = Vector3.Zero;
        }


        public override IGameEffectParameter Clone(Game game)
        {
            Vector3EffectParameter param = new Vector3EffectParameter();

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

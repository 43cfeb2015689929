/*
 * Scrolls a texture-coordinate offset. The Vector2 Value starts from XML, and each Update adds
 * TransformSpeed scaled by the frame delta. SetupEffect writes the current offset into the shader
 * parameter named by Name, and IsUpdateable returns true so the per-frame Update is applied.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Effects.Parameters
{
    public class TexCoordsEffectParameter : IGameEffectParameter
    {
        #region ** fields

        private Vector2 m_value;
        private Vector2 m_transformSpeed;

        #endregion

        #region ** interface

        #region public:

        [XmlElement("Value")]
        public Vector2 Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [XmlElement("TransformSpeed")]
        public Vector2 TransformSpeed
        {
            get { return m_transformSpeed; }
            set { m_transformSpeed = value; }
        }

        public TexCoordsEffectParameter()
        {
            m_value = Vector2.Zero;
            m_transformSpeed = Vector2.Zero;
        }

        public override IGameEffectParameter Clone(Game game)
        {
            TexCoordsEffectParameter param = new TexCoordsEffectParameter();

            // Copies the current accumulated Value rather than the starting one, so a clone
            // carries on from wherever the source offset has reached.
            param.Value = Value;
            param.TransformSpeed = TransformSpeed;

            SetIGameEffectParameterCommon(param, game);

            return param;
        }

        public override bool IsUpdateable()
        {
            return true;
        }

        public override void Update(float delta)
        {
            // Example: TransformSpeed (0.2, 0) with delta 0.5 moves Value from (0, 0) to (0.1, 0).
            // The offset is never wrapped, so it keeps growing for as long as updates run.
            m_value += m_transformSpeed * delta;
        }

        public override void SetupEffect(Effect shader)
        {
            shader.Parameters[Name].SetValue(m_value);
        }

        #endregion
        #endregion
    }
}

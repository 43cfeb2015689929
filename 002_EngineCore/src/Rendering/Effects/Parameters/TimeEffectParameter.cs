/*
 * Drives a normalized time value. Update advances an elapsed time until it passes Duration,
 * SetupEffect sends elapsed divided by Duration to the parameter named by Name, and NeedToDelete
 * becomes true once elapsed exceeds Duration. Only Duration is serialized, so every new instance
 * and every clone starts counting from zero.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Effects.Parameters
{
    public class TimeEffectParameter : IGameEffectParameter
    {
        #region ** fields

        private float m_duration;
        private float m_currentTime;

        #endregion

        #region ** interface

        #region public:

        [XmlElement("Duration")]
        public float Duration
        {
            get { return m_duration; }
            set { m_duration = value; }
        }

        #region IGameEffectParameter:

        [XmlIgnore]
        public override bool NeedToDelete
        {
            get 
            { 
                return m_currentTime > m_duration;
            }
        }

        #endregion

        public TimeEffectParameter()
        {
            m_currentTime = 0;
            m_duration = 0;
        }

        public override IGameEffectParameter Clone(Game game)
        {
            TimeEffectParameter param = new TimeEffectParameter();

            param.Duration = Duration;

            SetIGameEffectParameterCommon(param, game);

            return param;
        }

        public override bool IsUpdateable()
        {
            return true;
        }

        public override void Update(float delta)
        {
            // Example: with Duration 2 and delta 0.5, four updates reach 2.0, which is not yet
            // past Duration, so a fifth update gives 2.5. After that the value stops growing and
            // the shader receives 1.25, which is above 1.
            if (m_currentTime > m_duration)
                return;

            m_currentTime += delta;
        }

        public override void SetupEffect(Effect shader)
        {
            // A zero Duration sends 0 instead of dividing by zero. In that case the first Update
            // with a positive delta already makes NeedToDelete true.
            shader.Parameters[Name].SetValue(m_duration == 0 ? 0 : m_currentTime / m_duration);
        }

        #endregion

        #endregion
    }
}

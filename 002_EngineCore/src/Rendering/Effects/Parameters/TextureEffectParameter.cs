/*
 * Binds a 2D texture to the effect parameter named by Name. The path comes from XML, while the
 * Texture2D is kept out of serialization and is loaded in Initialize through
 * EngineHelper.SafeLoadTexture, but only when no texture is present yet. Clone gives the copy the
 * same texture object, and Deinitialize drops both the texture and its path.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common.Resources;
using EngineCore.Common;

namespace EngineCore.Rendering.Effects.Parameters
{
    public class TextureEffectParameter : IGameEffectParameter
    {
        #region ** fields

        private string m_texturePath;
        private Texture2D m_texture;

        #endregion

        #region ** interface

        #region public:

        [XmlElement("TexturePath")]
        public string TexturePath
        {
            get { return m_texturePath; }
            set { m_texturePath = value; }
        }

        [XmlIgnore]
        public Texture2D Texture
        {
            get { return m_texture; }
            set { m_texture = value; }
        }

        public TextureEffectParameter()
        {
            m_texturePath = null;
            m_texture = null;
        }

        public override IGameEffectParameter Clone(Game game)
        {
            TextureEffectParameter param = new TextureEffectParameter();

            param.TexturePath = TexturePath;
            // The copy references the same Texture2D instance rather than a new texture, so a
            // later Initialize on the copy finds it non-null and skips loading.
            param.Texture = Texture;

            SetIGameEffectParameterCommon(param, game);

            return param;
        }

        public override void Initialize(Game game, ResourceManager resourceManager)
        {
            // Loading happens only when the field is null, so a texture assigned directly or
            // inherited through Clone is kept.
            if (m_texture == null)
            {
                m_texture = EngineHelper.SafeLoadTexture(game, m_texturePath);
            }
        }

        public override bool IsUpdateable()
        {
            return false;
        }

        public override void Deinitialize()
        {
            m_texture = null;
            m_texturePath = null;
        }

        #endregion

        #region protected:

        public override void SetupEffect(Effect shader)
        {
            // When there is no texture the parameter is left untouched, so the shader keeps
            // whatever value it held before.
            if (m_texture != null)
            {
                shader.Parameters[Name].SetValue(m_texture);
            }
        }

        #endregion

        #endregion
    }
}

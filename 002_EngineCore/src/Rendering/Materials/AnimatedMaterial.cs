/*
 * Adds texture scrolling on top of GlowMaterial. Its LoadShaders override substitutes the animated
 * static and skinned effects, which the inherited Initialize then configures. Each Update adds
 * TranslationSpeed times delta to an accumulated offset and writes it into the
 * "textureTranslation" parameter of both effects, and ResetTranslation returns the offset to zero.
 * Unlike GlowMaterial, CheckCriteria also matches MaterialCriteria.None.
 */
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace EngineCore.Rendering.Materials
{
    public class AnimatedMaterial : GlowMaterial
    {
        #region ** fields

        private Vector2 m_translationSpeed = Vector2.Zero;
        private Vector2 m_resultTranslation = Vector2.Zero;

        #endregion

        #region ** interface

        #region public:
        [XmlElement("TranslationSpeed"), Category("Common")]
        public Vector2 TranslationSpeed
        {
            get { return m_translationSpeed; }
            set { m_translationSpeed = value; }
        }


        public void ResetTranslation()
        {
            m_resultTranslation = Vector2.Zero;
        }
        
        #region IMaterial:

        /// <summary>
        /// Accepts Glow and None and rejects every other criterion.
        /// </summary>
        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            if (criteria == MaterialCriteria.Glow)
                return true;
            if (criteria == MaterialCriteria.None)
                return true;

            return false;
        }

        #endregion
        
        #endregion

        #region protected:

        #region IMaterial:

        protected override void LoadShaders(Game game)
        {
            // Called from the inherited Initialize in place of the glow shaders, so these effects
            // receive the basic and glow parameters as well.
            Effect loaded = game.Content.Load<Effect>(@"Common\Shaders\AnimatedMaterial\StaticMesh_Animated");
            m_staticMeshEffect = loaded.Clone();

            loaded = game.Content.Load<Effect>(@"Common\Shaders\AnimatedMaterial\SkinnedMesh_Animated");
            m_skinnedMeshEffect = loaded.Clone();
        }

        public override void Update(float delta)
        {
            // Update dereferences both effects, so Initialize must have run first. Example: speed
            // (0, 1) at delta 0.016 advances the offset by (0, 0.016) each frame, and the offset
            // is never wrapped.
            m_resultTranslation += m_translationSpeed * delta;

            m_staticMeshEffect.Parameters["textureTranslation"].SetValue(m_resultTranslation);
            m_skinnedMeshEffect.Parameters["textureTranslation"].SetValue(m_resultTranslation);
        }

        #endregion

        #endregion

        #endregion
    }
}

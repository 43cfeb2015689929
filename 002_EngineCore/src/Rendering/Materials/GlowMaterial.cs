/*
 * Extends BasicMaterial with a glow texture and a separate glow rendering technique. Its
 * LoadShaders override supplies glow-capable static and skinned effects, which
 * BasicMaterial.Initialize loads and configures. This class's Initialize then loads the glow
 * texture and writes it to the "glowTexture" parameter of both effects. EnableGlowTechnique saves
 * each effect's current technique and switches to a glow technique, and DisableGlowTechnique
 * restores them, using saved slots that are separate from those of PushTechnique and PopTechnique.
 */
using System;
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
    public class GlowMaterial : BasicMaterial, IGlowable
    {
        #region ** fields

        private string m_glowTexturePath;
        private Texture2D m_glowTexture;
        private EffectTechnique m_oldSkinnedGlowTechnique;
        private EffectTechnique m_oldStaticGlowTechnique;

        #endregion

        #region ** interface

        #region public:

        #region Properties:


        [XmlElement("GlowTexturePath"), Category("Textures")]
        public string GlowTexturePath
        {
            get { return m_glowTexturePath; }
            set { m_glowTexturePath = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Texture2D GlowTexture
        {
            get { return m_glowTexture; }
            set 
            { 
                m_glowTexture = value;

                // Only the glow texture parameter is written. Unlike the base setters, this does
                // not run SetShaderParameters, so the current technique is kept.
                SetGlowParameters(m_staticMeshEffect);
                SetGlowParameters(m_skinnedMeshEffect);
            }
        }

        #endregion

        #region IMaterial

        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            // Only Glow matches, so this material is not chosen for MaterialCriteria.None,
            // although AnimatedMaterial, which derives from it, is.
            if (criteria == MaterialCriteria.Glow)
                return true; 

            return false;
        }

        #endregion

        #endregion

        #region protected:
        
        private void SetGlowParameters(Effect effect)
        {
            effect.Parameters["glowTexture"].SetValue(m_glowTexture);
        }

        #region IMaterial:

        public override void Initialize(Game game, MaterialManager materialManager)
        {
            // The base call runs LoadShaders, which resolves to this class's override or a
            // subclass's. The glow texture is therefore written into the glow-capable effects
            // loaded there.
            base.Initialize(game, materialManager);

            try
            {
                // Follows the same rules as the base textures: the file is read from under the
                // content root, an empty path clears the texture, and a failure is logged and
                // leaves the texture null.
                if (!String.IsNullOrEmpty(m_glowTexturePath))
                    m_glowTexture = Texture2D.FromFile(game.GraphicsDevice, System.IO.Path.Combine(game.Content.RootDirectory, m_glowTexturePath));
                else
                    m_glowTexture = null;
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load glow texture : \"" + m_glowTexturePath + "\"");
                GameLog.WriteLine(LogLevel.Debug, "Details:");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());

                m_glowTexture = null;
            }

            SetGlowParameters(m_staticMeshEffect);
            SetGlowParameters(m_skinnedMeshEffect);
        }

        protected override void LoadShaders(Game game)
        {
            Effect loaded = game.Content.Load<Effect>(@"Common\Shaders\GlowMaterial\StaticMesh_Glow");
            m_staticMeshEffect = loaded.Clone();

            loaded = game.Content.Load<Effect>(@"Common\Shaders\GlowMaterial\SkinnedMesh_Glow");
            m_skinnedMeshEffect = loaded.Clone();
        }

        #endregion

        #region IGlowable:

        public void EnableGlowTechnique()
        {
            m_oldStaticGlowTechnique = m_staticMeshEffect.CurrentTechnique;
            // Without a glow texture "GlowShading" is used, otherwise "GlowMapShading". The saved
            // technique is whatever was current at the time, including one set through
            // SetTechniqueByName.
            m_staticMeshEffect.CurrentTechnique = m_glowTexture == null ? m_staticMeshEffect.Techniques["GlowShading"] : m_staticMeshEffect.Techniques["GlowMapShading"];

            m_oldSkinnedGlowTechnique = m_skinnedMeshEffect.CurrentTechnique;
            m_skinnedMeshEffect.CurrentTechnique = m_glowTexture == null ? m_skinnedMeshEffect.Techniques["GlowShading"] : m_skinnedMeshEffect.Techniques["GlowMapShading"];
        }

        public void DisableGlowTechnique()
        {
            // The null checks skip restoring when EnableGlowTechnique was never called. The saved
            // techniques are not cleared afterwards, so a repeated call restores the same ones
            // again.
            if (m_oldStaticGlowTechnique != null)
            {
                m_staticMeshEffect.CurrentTechnique = m_oldStaticGlowTechnique;
            }

            if (m_oldSkinnedGlowTechnique != null)
            {
                m_skinnedMeshEffect.CurrentTechnique = m_oldSkinnedGlowTechnique;
            }
        }

        #endregion

        #endregion
        
        #endregion
    }
}

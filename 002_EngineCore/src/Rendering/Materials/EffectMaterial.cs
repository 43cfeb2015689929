/*
 * Draws meshes with one of two cloned effects, a static one and a skinned one, whose color and
 * texture parameters come from this object's serialized color and texture paths. Initialize loads
 * the effects through the overridable LoadShaders, reads the textures from files under the content
 * root and pushes all parameters into both effects. Property setters push the parameters again
 * afterwards, and do nothing before Initialize because both effects are still null. Technique
 * changes act on both effects together. PushTechnique/PopTechnique keep one saved pair and the
 * glow switch keeps a separate saved pair, so neither overwrites the other's saved techniques.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using EngineCore.Common;
using System.IO;

namespace EngineCore.Rendering.Materials
{
    public class EffectMaterial : IMaterial, IGlowable
    {
        private Color m_materialColor = Color.White;
        #region Shaders properties

        private string m_diffuseTexturePath;
        private Texture2D m_diffuseTexture;

        private string m_glowTexturePath;
        private Texture2D m_glowTexture;

        private Effect m_staticMeshEffect;
        private Effect m_skinnedMeshEffect;

        /// <summary>
        /// Techniques saved by PushTechnique and restored by PopTechnique.
        /// </summary>
        private EffectTechnique m_oldStaticTechnique;
        private EffectTechnique m_oldSkinnedTechnique;

        /// <summary>
        /// Techniques saved by EnableGlowTechnique and restored by DisableGlowTechnique.
        /// </summary>
        private EffectTechnique m_oldSkinnedGlowTechnique;
        private EffectTechnique m_oldStaticGlowTechnique;
        
        [XmlIgnore]
        [Browsable(false)]
        public Microsoft.Xna.Framework.Graphics.Effect StaticMeshEffect
        {
            get { return m_staticMeshEffect; }
            set { }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Microsoft.Xna.Framework.Graphics.Effect SkinnedMeshEffect
        {
            get { return m_skinnedMeshEffect; }
            set { }
        }

        [Category("Colors")]
        [XmlElement("MaterialColor")]
        public Color MaterialColor
        {
            get
            {
                return m_materialColor;
            }
            // Pushes the color into both effects at once, with the same technique reset that
            // SetShaderParameters applies.
            set
            {
                m_materialColor = value;
                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Texture2D DiffuseTexture
        {
            get
            {
                return m_diffuseTexture;
            }
            set { m_diffuseTexture = value; SetShaderParameters(m_staticMeshEffect); SetShaderParameters(m_skinnedMeshEffect); }
        }

        [Category("Textures")]
        [XmlElement("DiffuseTexturePath")]
        public string DiffuseTexturePath
        {
            get { return m_diffuseTexturePath; }
            // Only stores the path. The texture is read from it in Initialize, so a later change
            // has no effect until Initialize runs again.
            set { m_diffuseTexturePath = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Texture2D GlowTexture
        {
            get
            {
                return m_glowTexture;
            }
            set { m_glowTexture = value; SetShaderParameters(m_staticMeshEffect); SetShaderParameters(m_skinnedMeshEffect); }
        }
        

        [Category("Textures")]
        [XmlElement("GlowTexturePath")]
        public string GlowTexturePath
        {
            get { return m_glowTexturePath; }
            // Stored only and read in Initialize. An empty or null path leaves GlowTexture null,
            // which makes EnableGlowTechnique pick GlowShading.
            set { m_glowTexturePath = value; }
        }    
                        
        #endregion

        #region Overrides
        /// <summary>
        /// Holds a single saved pair, so a second push before a pop replaces the first saved
        /// techniques.
        /// </summary>
        public override void PushTechnique()
        {
            m_oldStaticTechnique = m_staticMeshEffect.CurrentTechnique;
            m_oldSkinnedTechnique = m_skinnedMeshEffect.CurrentTechnique;
        }

        public override void PopTechnique()
        {
            m_staticMeshEffect.CurrentTechnique = m_oldStaticTechnique;
            m_skinnedMeshEffect.CurrentTechnique = m_oldSkinnedTechnique;
        }

        public override void SetTechniqueByName(string name)
        {
            // The two effects are checked separately, so a name found in only one switches that
            // one and logs a warning for the other.
            EffectTechnique technique = m_staticMeshEffect.Techniques[name];
            if (technique != null)
                m_staticMeshEffect.CurrentTechnique = technique;
            else
                GameLog.WriteLine(LogLevel.Warning, "Missing static effect technique with name '" + name + "'");

            technique = m_skinnedMeshEffect.Techniques[name];
            if (technique != null)
                m_skinnedMeshEffect.CurrentTechnique = technique;
            else
                GameLog.WriteLine(LogLevel.Warning, "Missing skinned effect technique with name '" + name + "'");
        }

        /// <summary>
        /// Reports itself as both a glow and an alpha material; any other criteria gives false.
        /// </summary>
        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            if (criteria == MaterialCriteria.Glow)
                return true;
            if(criteria == MaterialCriteria.Alpha)
                return true;
            return false;
        }

        /// <summary>
        /// The skinned flag alone picks the effect. The same effect instance is shared by every
        /// part it is assigned to.
        /// </summary>
        public override void AssignToMeshPart(ModelMeshPart part, bool skinned)
        {
            if (!skinned)
                part.Effect = m_staticMeshEffect;
            else
                part.Effect = m_skinnedMeshEffect;
        }

        public override void AssignToModel(Model model, bool skinned)
        {
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (!skinned)
                        part.Effect = m_staticMeshEffect;
                    else
                        part.Effect = m_skinnedMeshEffect;
                }
            }
        }

        /// <summary>
        /// Clone gives this material its own effect instances, so setting parameters here does not
        /// change the effect the content manager returns to other loads of the same asset. The
        /// method is virtual so a derived class can load other shader assets.
        /// </summary>
        protected virtual void LoadShaders(Microsoft.Xna.Framework.Game game)
        {
            Effect staticShader = game.Content.Load<Effect>("Common\\Shaders\\EffectMaterial\\StaticMesh_Effect");
            m_staticMeshEffect = staticShader.Clone();
            Effect skinnedShader = game.Content.Load<Effect>("Common\\Shaders\\EffectMaterial\\SkinnedMesh_Effect");
            m_skinnedMeshEffect = skinnedShader.Clone();
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game, MaterialManager materialManager)
        {
            // The effects must exist before the textures are pushed into them at the end of this
            // method.
            LoadShaders(game);

            try
            {
                // Paths are relative to Content.RootDirectory. With root "Content" and path
                // "Textures\\a.png", the file read is "Content\\Textures\\a.png". A failed load is
                // logged and leaves the texture null, and initialization continues.
                if (!string.IsNullOrEmpty(m_diffuseTexturePath))
                {
                    m_diffuseTexture = Texture2D.FromFile(game.GraphicsDevice, System.IO.Path.Combine(game.Content.RootDirectory, m_diffuseTexturePath));
                }
                else
                {
                    m_diffuseTexture = null;
                }
            }
            catch (Exception e)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load diffuse texture : \"" + m_diffuseTexturePath + "\"");
                GameLog.WriteLine(LogLevel.Debug, "Details:");
                GameLog.WriteLine(LogLevel.Debug, e.ToString());
                m_diffuseTexture = null;
            }
            try
            {
                // The glow texture gets the same handling. Whether it ends up null later decides
                // between the GlowShading and GlowMapShading techniques.
                if (!string.IsNullOrEmpty(m_glowTexturePath))
                {
                    m_glowTexture = Texture2D.FromFile(game.GraphicsDevice, System.IO.Path.Combine(game.Content.RootDirectory, m_glowTexturePath));
                }
                else
                {
                    m_glowTexture = null;
                }
            }
            catch (Exception e)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load specular texture : \"" + m_glowTexturePath + "\"");
                GameLog.WriteLine(LogLevel.Debug, "Details:");
                GameLog.WriteLine(LogLevel.Debug, e.ToString());
                m_glowTexture = null;
            }
            
            SetShaderParameters(m_staticMeshEffect);
            SetShaderParameters(m_skinnedMeshEffect);
        }

        /// <summary>
        /// Also resets the current technique to WithoutLighting each time, which discards any
        /// technique chosen by SetTechniqueByName.
        /// </summary>
        protected void SetShaderParameters(Effect effect)
        {
            // Lets property setters run before Initialize, when no effects exist yet.
            if (effect == null)
                return;
            effect.Parameters["materialColor"].SetValue(m_materialColor.ToVector4());            
            effect.Parameters["glowTexture"].SetValue(m_glowTexture);
            effect.Parameters["diffuseTexture"].SetValue(m_diffuseTexture);
            effect.CurrentTechnique = effect.Techniques["WithoutLighting"];
        }
        #endregion

        #region IGlowable realization
        public void EnableGlowTechnique()
        {
            // Saves the current technique first so DisableGlowTechnique can return to it. Each
            // call overwrites the saved technique with whatever is current at that moment.
            m_oldStaticGlowTechnique = m_staticMeshEffect.CurrentTechnique;
            m_staticMeshEffect.CurrentTechnique = m_glowTexture == null ? m_staticMeshEffect.Techniques["GlowShading"] : m_staticMeshEffect.Techniques["GlowMapShading"];

            m_oldSkinnedGlowTechnique = m_skinnedMeshEffect.CurrentTechnique;
            m_skinnedMeshEffect.CurrentTechnique = m_glowTexture == null ? m_skinnedMeshEffect.Techniques["GlowShading"] : m_skinnedMeshEffect.Techniques["GlowMapShading"];
        }
        
        public void DisableGlowTechnique()
        {
            // Before any EnableGlowTechnique the saved techniques are null, and the current ones
            // are left unchanged.
            if(m_oldStaticGlowTechnique != null)
                m_staticMeshEffect.CurrentTechnique = m_oldStaticGlowTechnique;

            if(m_oldSkinnedGlowTechnique != null)
                m_skinnedMeshEffect.CurrentTechnique = m_oldSkinnedGlowTechnique;
        }

        #endregion

        
    }
}

/*
 * Turns XML-described surface settings (colors, specular values, diffuse and specular texture
 * paths) into state on two effects, one for static meshes and one for skinned meshes. Initialize
 * first calls the virtual LoadShaders, then loads the textures from files under the content root,
 * then pushes every value into both effects through SetShaderParameters, which also picks the
 * technique. Property setters repeat that push, so changes made after Initialize reach the shaders
 * immediately. AssignToModel and AssignToMeshPart hand the effects to model parts, and
 * PushTechnique, SetTechniqueByName and PopTechnique switch techniques temporarily.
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
    public class BasicMaterial : IMaterial
    {
        #region ** fields

        //Diffuse
        protected string m_diffuseTexturePath;
        /// <summary>
        /// Filled by Initialize from m_diffuseTexturePath. It stays null when the path is empty or
        /// loading failed, and a null value selects a technique without diffuse texturing.
        /// </summary>
        protected Texture2D m_diffuseTexture;

        //Specular
        protected string m_specularTexturePath;
        protected Texture2D m_specularTexture;
        protected Color m_ambientColor = Color.Black;
        protected Color m_materialColor = Color.White;
        /// <summary>
        /// These defaults remain when the XML omits SpecularPower or SpecularIntensity, since the
        /// serializer only overwrites the elements it finds.
        /// </summary>
        protected float m_specularPower = 10;
        protected float m_specularIntensity = 1;

        //Shader
        protected Effect m_staticMeshEffect;
        /// <summary>
        /// Both effects are per-material clones created by LoadShaders and stay null until
        /// Initialize runs.
        /// </summary>
        protected Effect m_skinnedMeshEffect;
        /// <summary>
        /// Each effect has a single saved slot for PushTechnique and PopTechnique. A second push
        /// overwrites the first, so pushes do not nest.
        /// </summary>
        protected EffectTechnique m_oldStaticTechnique;
        protected EffectTechnique m_oldSkinnedTechnique;

        #endregion

        #region ** interface

        #region public:

        [XmlIgnore]
        [Browsable(false)]
        public Effect StaticMeshEffect
        {
            get { return m_staticMeshEffect; }
            // Assignments are discarded; the effect is only ever set by LoadShaders.
            set { }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Effect SkinnedMeshEffect
        {
            get { return m_skinnedMeshEffect; }
            set { }
        }

        [XmlIgnore]
        [Browsable(false)]
        public override Color GlobalAmbient
        {
            get
            {
                return base.GlobalAmbient;
            }
            set
            {
                // Changing the global ambient after Initialize rewrites the combined ambient in
                // both effects. Like every SetShaderParameters call, it also resets their current
                // technique.
                base.GlobalAmbient = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("AmbientColor"), Category("Colors")]
        public Color AmbientColor
        {
            get { return m_ambientColor; }
            set 
            {
                m_ambientColor = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("MaterialColor"), Category("Colors")]
        public Color MaterialColor
        {
            get { return m_materialColor; }
            set 
            {
                m_materialColor = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("SpecularPower"), Category("Specular")]
        public float SpecularPower
        {
            get { return m_specularPower; }
            set 
            { 
                m_specularPower = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("SpecularIntensity"), Category("Specular")]
        public float SpecularIntensity
        {
            get { return m_specularIntensity; }
            set 
            { 
                m_specularIntensity = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect); 
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Texture2D DiffuseTexture
        {
            get { return m_diffuseTexture; }
            set 
            { 
                m_diffuseTexture = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("DiffuseTexturePath"), Category("Textures")]
        public string DiffuseTexturePath
        {
            get { return m_diffuseTexturePath; }
            // Only the path is serialized. Changing it has no effect on rendering until Initialize
            // loads the texture again.
            set { m_diffuseTexturePath = value; }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Texture2D SpecularTexture
        {
            get { return m_specularTexture; }
            set 
            { 
                m_specularTexture = value;

                SetShaderParameters(m_staticMeshEffect);
                SetShaderParameters(m_skinnedMeshEffect);
            }
        }

        [XmlElement("SpecularTexturePath"), Category("Textures")]
        public string SpecularTexturePath
        {
            get { return m_specularTexturePath; }
            set { m_specularTexturePath = value; }
        }

        #region IMaterial:
        
        public override void PushTechnique()
        {
            // Must be called before PopTechnique. The saved fields start as null, and PopTechnique
            // assigns them without checking.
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
            // Effect.Techniques returns null for an unknown name. Each effect is checked
            // separately, so one effect can switch while the other keeps its technique and only a
            // warning is logged.
            EffectTechnique staticTechnique = m_staticMeshEffect.Techniques[name];
            if (staticTechnique != null)
            {
                m_staticMeshEffect.CurrentTechnique = staticTechnique;
            }
            else
            {
                GameLog.WriteLine(LogLevel.Warning, "Missing static effect technique with name '" + name + "'");
            }

            EffectTechnique skinnedTechnique = m_skinnedMeshEffect.Techniques[name];
            if (skinnedTechnique != null)
            {
                m_skinnedMeshEffect.CurrentTechnique = skinnedTechnique;
            }
            else
            {
                GameLog.WriteLine(LogLevel.Warning, "Missing skinned effect technique with name '" + name + "'");
            }
        }

        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            // The plain material matches no criterion.
            return false;
        }
        
        public override void AssignToMeshPart(ModelMeshPart part, bool skinned)
        {
            if (!skinned)
            {
                part.Effect = m_staticMeshEffect;
            }
            else
            {
                part.Effect = m_skinnedMeshEffect;
            }
        }
        
        public override void AssignToModel(Model model, bool skinned)
        {
            // Every part of every mesh receives the same Effect instance, so all parts share one
            // set of parameter values.
            foreach (ModelMesh mesh in model.Meshes)
            {
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    if (!skinned)
                    {
                        part.Effect = m_staticMeshEffect;
                    }
                    else
                    {
                        part.Effect = m_skinnedMeshEffect;
                    }
                }
            }
        }

        public override void Initialize(Game game, MaterialManager materialManager)
        {
            // Shaders are loaded first so that the SetShaderParameters calls at the end have
            // effects to write into. Subclasses choose different shaders by overriding
            // LoadShaders.
            LoadShaders(game);

            try
            {
                // The path is combined with the content root and read directly from the file, not
                // through the content pipeline. An empty or null path simply clears the texture
                // without logging.
                if (!String.IsNullOrEmpty(m_diffuseTexturePath))
                    m_diffuseTexture = Texture2D.FromFile(game.GraphicsDevice, System.IO.Path.Combine(game.Content.RootDirectory, m_diffuseTexturePath));
                else
                    m_diffuseTexture = null;
            }
            catch (Exception ex)
            {
                // A failed load is logged and the texture is cleared, so initialization continues
                // and the material falls back to a technique without that map.
                GameLog.WriteLine(LogLevel.Error, "Can't load diffuse texture : \"" + m_diffuseTexturePath + "\"");
                GameLog.WriteLine(LogLevel.Debug, "Details:");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());

                m_diffuseTexture = null;
            }

            try
            {
                if (!String.IsNullOrEmpty(m_specularTexturePath))
                    m_specularTexture = Texture2D.FromFile(game.GraphicsDevice, System.IO.Path.Combine(game.Content.RootDirectory, m_specularTexturePath));
                else
                    m_specularTexture = null;
            }
            catch (Exception ex)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load specular texture : \"" + m_specularTexturePath + "\"");
                GameLog.WriteLine(LogLevel.Debug, "Details:");
                GameLog.WriteLine(LogLevel.Debug, ex.ToString());

                m_specularTexture = null;
            }


            SetShaderParameters(m_staticMeshEffect);
            SetShaderParameters(m_skinnedMeshEffect);
        }

        #endregion

        #endregion

        #region protected:

        protected virtual void LoadShaders(Game game)
        {
            // Content.Load caches assets, so the loaded effect would be shared. Cloning gives this
            // material its own parameter values, independent of other materials using the same
            // asset.
            Effect loaded = game.Content.Load<Effect>(@"Common\Shaders\BasicMaterial\StaticMesh_Basic");
            m_staticMeshEffect = loaded.Clone();

            loaded = game.Content.Load<Effect>(@"Common\Shaders\BasicMaterial\SkinnedMesh_Basic");
            m_skinnedMeshEffect = loaded.Clone();
        }

        /// <summary>
        /// Sets parameters of shader. Call it when shader constructed or changed.
        /// </summary>
        protected void SetShaderParameters(Effect effect)
        {
            // Effects are null until LoadShaders runs, and XML deserialization can call the
            // property setters before then. This guard makes those early calls store only the
            // field.
            if (effect == null)
                return;

            //Basic color parameters
            Vector4 globalAmbientColor = GlobalAmbient.ToVector4() + m_ambientColor.ToVector4();

            // Both colors are added channel by channel, alpha included. For example, global (0.2,
            // 0.2, 0.2, 1) plus ambient (0.1, 0.1, 0.1, 1) gives (0.3, 0.3, 0.3, 2).
            effect.Parameters["ambientColor"].SetValue(globalAmbientColor);
            effect.Parameters["materialColor"].SetValue(m_materialColor.ToVector4());

            //Specular lighting
            effect.Parameters["specularPower"].SetValue(m_specularPower);
            effect.Parameters["specularIntensity"].SetValue(m_specularIntensity);
            effect.Parameters["specularTexture"].SetValue(m_specularTexture);

            //Diffuse lighting
            effect.Parameters["diffuseTexture"].SetValue(m_diffuseTexture);

            //Select shader mode
            if (Config.DynamicLighting)
            {
                // With Config.DynamicLighting on, diffuse plus specular textures pick
                // "PhongDiffuseSpecularMap" and a diffuse texture alone picks
                // "PhongDiffuseSpecular". Without a diffuse texture "FlatShading" is used, even
                // when a specular texture exists.
                if (m_diffuseTexture != null)
                {
                    if (m_specularTexture != null)
                    {
                        effect.CurrentTechnique = effect.Techniques["PhongDiffuseSpecularMap"];
                    }
                    else
                    {
                        effect.CurrentTechnique = effect.Techniques["PhongDiffuseSpecular"];
                    }
                }
                else
                {
                    effect.CurrentTechnique = effect.Techniques["FlatShading"];
                }
            }
            else
            {
                // With dynamic lighting off, "WithoutLighting" is used regardless of textures.
                // Because this branch overwrites CurrentTechnique, any property setter replaces a
                // technique chosen earlier through SetTechniqueByName.
                effect.CurrentTechnique = effect.Techniques["WithoutLighting"];
            }
        }


        #endregion

        #endregion
    }
}

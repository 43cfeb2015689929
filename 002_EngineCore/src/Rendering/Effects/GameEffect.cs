using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Common.Resources;
using EngineCore.Rendering.Effects.Parameters;
using EngineCore.Scene.Nodes;

namespace EngineCore.Rendering.Effects
{
    /// <summary>
    /// Game effect read from an XML file: a model drawn with a shader whose parameters come from
    /// the file. ShaderPath and ModelPath are content asset names.
    /// </summary>
    [XmlRoot("GameEffect")]
    public class GameEffect : IGameEffect
    {
        #region ** fields

        private string m_shaderPath;
        private string m_modelPath;
        private List<IGameEffectParameter> m_parameters = new List<IGameEffectParameter>();
        private Effect m_shader;
        private Model m_model;
        private Matrix[] m_boneTransforms;

        #endregion

        #region ** interface

        [XmlElement("ShaderPath")]
        public string ShaderPath
        {
            get { return m_shaderPath; }
            set { m_shaderPath = value; }
        }

        [XmlElement("ModelPath")]
        public string ModelPath
        {
            get { return m_modelPath; }
            set { m_modelPath = value; }
        }

        [XmlArray("Parameters")]
        [XmlArrayItem("Float", typeof(FloatEffectParameter))]
        [XmlArrayItem("TexCoords", typeof(TexCoordsEffectParameter))]
        [XmlArrayItem("Texture", typeof(TextureEffectParameter))]
        [XmlArrayItem("Time", typeof(TimeEffectParameter))]
        [XmlArrayItem("Vector3", typeof(Vector3EffectParameter))]
        public List<IGameEffectParameter> Parameters
        {
            get { return m_parameters; }
            set { m_parameters = value; }
        }

        /// <summary>
        /// Finished once any parameter is (a Time parameter past its Duration).
        /// </summary>
        [XmlIgnore]
        public override bool NeedToDelete
        {
            get { return m_parameters.Exists(p => p.NeedToDelete); }
        }

        /// <summary>
        /// Reads an effect file; path is relative to the content root. Null (logged) on failure.
        /// </summary>
        public static GameEffect Load(Game game, string path)
        {
            try
            {
                string file = Path.Combine(game.Content.RootDirectory, path.Replace('\\', Path.DirectorySeparatorChar));
                using (FileStream stream = File.OpenRead(file))
                {
                    return (GameEffect)new XmlSerializer(typeof(GameEffect)).Deserialize(stream);
                }
            }
            catch (Exception e)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load game effect '" + path + "': " + e.Message);
                return null;
            }
        }

        /// <summary>
        /// The copy shares the loaded shader and model and gets its own parameters.
        /// </summary>
        public override IGameEffect Clone(Game game)
        {
            GameEffect effect = new GameEffect();
            effect.m_shaderPath = m_shaderPath;
            effect.m_modelPath = m_modelPath;
            effect.m_shader = m_shader;
            effect.m_model = m_model;
            effect.m_boneTransforms = m_boneTransforms;
            foreach (IGameEffectParameter parameter in m_parameters)
            {
                effect.m_parameters.Add(parameter.Clone(game));
            }
            return effect;
        }

        public override void Initialize(Game game, ResourceManager resourceManager)
        {
            if (m_shader == null)
            {
                m_shader = game.Content.Load<Effect>(m_shaderPath);
            }
            if (m_model == null)
            {
                m_model = game.Content.Load<Model>(m_modelPath);
                m_boneTransforms = new Matrix[m_model.Bones.Count];
                m_model.CopyAbsoluteBoneTransformsTo(m_boneTransforms);
            }
            foreach (IGameEffectParameter parameter in m_parameters)
            {
                parameter.Initialize(game, resourceManager);
            }
        }

        public override void Deinitialize()
        {
            foreach (IGameEffectParameter parameter in m_parameters)
            {
                parameter.Deinitialize();
            }
        }

        public override void Update(float delta)
        {
            foreach (IGameEffectParameter parameter in m_parameters)
            {
                if (parameter.IsUpdateable())
                {
                    parameter.Update(delta);
                }
            }
        }

        /// <summary>
        /// Draws every mesh part of the model with the shader, alpha-blended and without depth
        /// writes (a pass's own render states win); the device states are reset afterwards.
        /// </summary>
        public override void Draw(IGameCamera camera, INode owner, Matrix world)
        {
            if (m_shader == null || m_model == null)
            {
                return;
            }
            GraphicsDevice device = m_shader.GraphicsDevice;
            m_shader.Parameters["View"]?.SetValue(camera.View);
            m_shader.Parameters["Projection"]?.SetValue(camera.Projection);
            foreach (IGameEffectParameter parameter in m_parameters)
            {
                parameter.SetupEffect(m_shader);
            }
            device.BlendState = BlendState.NonPremultiplied;
            device.DepthStencilState = DepthStencilState.DepthRead;
            foreach (ModelMesh mesh in m_model.Meshes)
            {
                m_shader.Parameters["World"]?.SetValue(m_boneTransforms[mesh.ParentBone.Index] * world);
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    device.SetVertexBuffer(part.VertexBuffer);
                    device.Indices = part.IndexBuffer;
                    foreach (EffectPass pass in m_shader.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        device.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.VertexOffset, part.StartIndex, part.PrimitiveCount);
                    }
                }
            }
            device.BlendState = BlendState.Opaque;
            device.DepthStencilState = DepthStencilState.Default;
        }

        #endregion
    }
}

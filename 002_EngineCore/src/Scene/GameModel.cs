using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using EngineCore;
using EngineCore.Rendering.Materials;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Common.Resources;
using EngineCore.Common.Cameras;
using EngineCore.Common;

namespace EngineCore.Scene
{
    /// <summary>
    /// Model class that adds skinning support and other extended features.
    /// </summary>
    public class GameModel
    {
        // Model object reference.
        private Model m_model = null;
        // Skinning data.
        private SkinningData m_skinningData = null;
        // Animation data for the model.
        private AnimationPlayer m_animationPlayer;
        // Flag that indicates whether this is a skinned model object or not.
        private bool m_isSkinnedModel = false;
        // Geometric descriptor of the model object.
        private Vector3 m_center;
        private Vector3[] m_obb;

        #region Properties

        /// <summary>
        /// Vertices of the OBB of this object in local coordinates.
        /// </summary>
        public Vector3[] OBB
        {
            get
            {
                return this.m_obb;
            }
            set
            {
            }
        }

        /// <summary>
        /// Center of this object in local coordinates.
        /// </summary>
        public Vector3 Center
        {
            get
            {
                return this.m_center;
            }
            set
            {
            }
        }

        /// <summary>
        /// Animation player.
        /// </summary>
        public AnimationPlayer AnimationPlayer
        {
            get
            {
                return this.m_animationPlayer;
            }
            set
            {
            }
        }

        /// <summary>
        /// Model skinning data.
        /// </summary>
        public SkinningData SkinningData
        {
            get
            {
                return this.m_skinningData;
            }
            set
            {
            }
        }

        /// <summary>
        /// Inner model.
        /// </summary>
        public Model Model
        {
            get
            {
                return this.m_model;
            }
            set
            {
            }
        }

        /// <summary>
        /// Indicates whether the model has skinning data.
        /// </summary>
        public bool IsSkinned
        {
            get
            {
                return this.m_isSkinnedModel;
            }
            set
            {
            }
        }

        #endregion

        /// <summary>
        /// Creates a GameModel from an XNA model object.
        /// </summary>
        /// <param name="model">XNA model to be used</param>
        public GameModel(Model model)
        {
            this.m_model = model;

            // The model's Tag must be a dictionary with the IsSkinned, Skin, Center and OBB keys;
            // a missing key throws.
            Dictionary<string, object> tagData = model.Tag as Dictionary<string, object>;

            // Set animations.
            this.m_animationPlayer = null;
            this.m_skinningData = null;
            this.m_obb = null;
            // The skinning data is read even for unskinned models. The socket lookups below depend
            // on it being present.
            this.m_isSkinnedModel = (bool)tagData["IsSkinned"];
            this.m_skinningData = (SkinningData)tagData["Skin"];

            if(true == this.m_isSkinnedModel)
            {
                // An animation player exists only for skinned models; Draw relies on this when it
                // reads skin transforms.
                this.m_animationPlayer = new AnimationPlayer(this.m_skinningData);
            }            

            // Copy geometric data.
            this.m_center = (Vector3)tagData["Center"];
            // The OBB must hold at least eight corners, because CalcAABB indexes 0 to 7.
            this.m_obb = (Vector3[])tagData["OBB"];
        }

        /// <summary>
        /// Retrieve world space transform for the bone associated with the given 
        /// socket name.
        /// </summary>
        /// <param name="world">World transform to use to calculatea final transform</param>
        /// <param name="socketName">Name of the socket to get the world transform from</param>
        /// <returns>Final world-space transform associated with the socket</returns>
        public Matrix GetSocketWorldTransform(Matrix world, string socketName)
        {
            // A null or unknown socket returns the zero matrix instead of throwing.
            if(null == socketName)
            {
                return EngineHelper.ZeroMatrix;
            }

            if(false == this.m_skinningData.BoneIndices.ContainsKey(socketName))
            {
                GameLog.WriteLine(LogLevel.Warning, "Missing socket name [" + socketName + "]");
                return EngineHelper.ZeroMatrix;
            }

            // The bind pose is used rather than the animated pose, so sockets do not follow
            // playing animations. The model's world matrix is applied last.
            return this.m_skinningData.BindPose[this.m_skinningData.BoneIndices[socketName]]
                * world;
        }

        /// <summary>
        /// Retrieve local space transform for the bone associated with the given 
        /// socket name.
        /// </summary>
        /// <param name="socketName">Name of the socket to get the local transform from</param>
        /// <returns>Final local-space transform associated with the socket</returns>
        public Matrix GetSocketLocalTransform(string socketName)
        {
            if(null == socketName)
            {
                return EngineHelper.ZeroMatrix;
            }

            if(false == this.m_skinningData.BoneIndices.ContainsKey(socketName))
            {
                GameLog.WriteLine(LogLevel.Warning, "Missing socket name [" + socketName + "]");
                return EngineHelper.ZeroMatrix;
            }

            return this.m_skinningData.BindPose[this.m_skinningData.BoneIndices[socketName]];           
        }

        /// <summary>
        /// Retrieves a list of animations avaiable in the model.
        /// </summary>
        /// <returns>List of animations avialable in the model</returns>
        public List<string> GetAnimationList()
        {
            // Returns null, not an empty list, when there is no skinning data.
            if(null == this.m_skinningData)
            {
                return null;
            }

            List<string> animationList = new List<string>();

            foreach(string name in this.m_skinningData.Animations.Keys)
            {
                animationList.Add(name);
            }

            return animationList;
        }

        //
        // Support for oriented bounding box.
        //
        static private Vector3[] tempOBB = new Vector3[8];
        /// <summary>
        /// Calculates model AABB.
        /// </summary>
        /// <param name="world">World matrix.</param>
        public BoundingBox CalcAABB(Matrix world)
        {
            // Calculate OBB in world coordinates.
            for(int i = 0; i < 8; i++)
            {
                // The eight corners are transformed to world space so the AABB encloses the
                // rotated box. The static buffer is shared by all instances, so this method is not
                // reentrant across threads.
                tempOBB[i] = Vector3.Transform(this.m_obb[i], world);
            }

            return BoundingBox.CreateFromPoints(tempOBB);
        }

        /// <summary>
        /// Draws the model.
        /// </summary>
        /// <param name="camera">Camera used to view the model.</param>
        /// <param name="world">World matrix.</param>
        public void Draw(IGameCamera camera, Matrix world)
        {
            foreach(ModelMesh mesh in this.m_model.Meshes)
            {
                foreach(Effect effect in mesh.Effects)
                {
                    // Every effect must declare World, View, Projection and CameraPosition
                    // parameters, or the indexer returns null and SetValue throws.
                    effect.Parameters["World"].SetValue(world);
                    effect.Parameters["View"].SetValue(camera.View);
                    effect.Parameters["Projection"].SetValue(camera.Projection);
                    effect.Parameters["CameraPosition"].SetValue(camera.Position);
                }

                if(true == this.m_isSkinnedModel)
                {
                    // The skin transforms are fetched once per mesh and shared by all of that
                    // mesh's effects.
                    Matrix[] skinTransforms = this.m_animationPlayer.GetSkinTransforms();

                    foreach(Effect effect in mesh.Effects)
                    {
                        effect.Parameters["Bones"].SetValue(skinTransforms);
                    }
                }

                // The device state changed by drawing is left as it is.
                mesh.Draw();
            }
        }
    }
}

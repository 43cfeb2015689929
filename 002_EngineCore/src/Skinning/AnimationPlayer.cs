using System.Collections.Generic;
using Microsoft.Xna.Framework;
using EngineCore.Common;

namespace EngineCore.Skinning
{
    /// <summary>
    /// Plays the clips of a skinned model through its AnimationBlender and keeps the bone
    /// matrices for drawing (skin transforms) and for attaching things to bones (world
    /// transforms). Bone rotations set by AI actions are added on top of the animation.
    /// </summary>
    public class AnimationPlayer
    {
        private SkinningData m_skinningData;
        private AnimationBlender m_animationBlender;

        // Bind pose split into parts, the blended local pose, and the resulting matrices.
        private Vector3[] m_bindScales;
        private Quaternion[] m_bindRotations;
        private Vector3[] m_bindTranslations;
        private Vector3[] m_scales;
        private Quaternion[] m_rotations;
        private Vector3[] m_translations;
        private Matrix[] m_worldTransforms;
        private Matrix[] m_skinTransforms;

        // Extra rotations added by the AI, per bone index, about the bone's own or the world axes.
        private Dictionary<int, Matrix> m_userLocalRotations = new Dictionary<int, Matrix>();
        private Dictionary<int, Matrix> m_userWorldRotations = new Dictionary<int, Matrix>();

        public AnimationBlender AnimationBlender
        {
            get { return m_animationBlender; }
        }

        /// <summary>
        /// Starts with no clip, posed in the bind pose at the origin.
        /// </summary>
        public AnimationPlayer(SkinningData skinningData)
        {
            m_skinningData = skinningData;
            int boneCount = skinningData.BindPose.Count;
            m_animationBlender = new AnimationBlender(boneCount);
            m_bindScales = new Vector3[boneCount];
            m_bindRotations = new Quaternion[boneCount];
            m_bindTranslations = new Vector3[boneCount];
            m_scales = new Vector3[boneCount];
            m_rotations = new Quaternion[boneCount];
            m_translations = new Vector3[boneCount];
            m_worldTransforms = new Matrix[boneCount];
            m_skinTransforms = new Matrix[boneCount];
            for (int i = 0; i < boneCount; i++)
            {
                skinningData.BindPose[i].Decompose(out m_bindScales[i], out m_bindRotations[i], out m_bindTranslations[i]);
            }
            Update(0, Matrix.Identity);
        }

        /// <summary>
        /// Replaces every clip with this one, looping forward.
        /// </summary>
        public void StartAnimation(string name, float speed)
        {
            StartAnimation(name, speed, LoopType.Cycle, PlaybackType.Forward);
        }

        /// <summary>
        /// Replaces every clip with this one, with no crossfade or blending.
        /// </summary>
        public void StartAnimation(string name, float speed, LoopType loopType, PlaybackType playbackType)
        {
            AnimationBlendData data = CreateBlendData(name, 1.0f, speed, loopType, playbackType, BlendType.Weighted);
            if (data == null)
            {
                return;
            }
            m_animationBlender.ClearAllAnimations();
            m_animationBlender.AddAnimation(data);
        }

        /// <summary>
        /// Adds a clip to the ones playing; it becomes the last entry of the blender's BlendData
        /// (a playing clip of the same name is replaced).
        /// </summary>
        public void StartBlendedAnimation(string name, float weight, float speed, LoopType loopType, PlaybackType playbackType, BlendType blendType)
        {
            AnimationBlendData data = CreateBlendData(name, weight, speed, loopType, playbackType, blendType);
            if (data != null)
            {
                m_animationBlender.AddAnimation(data);
            }
        }

        /// <summary>
        /// Fades the playing clips out and this one in over crossfadeTime seconds.
        /// </summary>
        public void CrossfadeTo(string name, float crossfadeTime, float speed, LoopType loopType, PlaybackType playbackType)
        {
            if (crossfadeTime <= 0)
            {
                StartAnimation(name, speed, loopType, playbackType);
                return;
            }
            AnimationBlendData data = CreateBlendData(name, 1.0f, speed, loopType, playbackType, BlendType.Weighted);
            if (data == null)
            {
                return;
            }
            m_animationBlender.StopAnimation(name);
            m_animationBlender.FadeOutAll(crossfadeTime);
            data.FadeWeight = 0.0f;
            data.FadeSpeed = 1.0f / crossfadeTime;
            m_animationBlender.AddAnimation(data);
        }

        /// <summary>
        /// Clip length in seconds; 0 for an unknown clip.
        /// </summary>
        public float GetAnimDuration(string name)
        {
            AnimationClip clip;
            return m_skinningData.Animations.TryGetValue(name, out clip) ? (float)clip.Duration.TotalSeconds : 0.0f;
        }

        /// <summary>
        /// Advances the clips and rebuilds the bone matrices for a model placed at rootWorld.
        /// </summary>
        public void Update(float delta, Matrix rootWorld)
        {
            m_animationBlender.Update(delta);

            m_bindScales.CopyTo(m_scales, 0);
            m_bindRotations.CopyTo(m_rotations, 0);
            m_bindTranslations.CopyTo(m_translations, 0);
            m_animationBlender.BlendPose(m_scales, m_rotations, m_translations);

            // Parents come before their children in the hierarchy.
            Matrix userRotation;
            for (int bone = 0; bone < m_worldTransforms.Length; bone++)
            {
                Matrix local = Matrix.CreateScale(m_scales[bone]) * Matrix.CreateFromQuaternion(m_rotations[bone]) * Matrix.CreateTranslation(m_translations[bone]);
                if (m_userLocalRotations.TryGetValue(bone, out userRotation))
                {
                    local = userRotation * local;
                }
                int parent = m_skinningData.SkeletonHierarchy[bone];
                Matrix world = local * (parent < 0 ? rootWorld : m_worldTransforms[parent]);
                if (m_userWorldRotations.TryGetValue(bone, out userRotation))
                {
                    // Turn about the world axes through the bone's own position.
                    Vector3 position = world.Translation;
                    world.Translation = Vector3.Zero;
                    world *= userRotation;
                    world.Translation = position;
                }
                m_worldTransforms[bone] = world;
                m_skinTransforms[bone] = m_skinningData.InverseBindPose[bone] * world;
            }
        }

        /// <summary>
        /// The live skin matrices (inverse bind pose times world), one per bone.
        /// </summary>
        public Matrix[] GetSkinTransforms()
        {
            return m_skinTransforms;
        }

        /// <summary>
        /// The live world matrices, one per bone.
        /// </summary>
        public Matrix[] GetWorldTransforms()
        {
            return m_worldTransforms;
        }

        /// <summary>
        /// World transform of the named bone; result is left untouched for an unknown bone.
        /// </summary>
        public void GetWorldTransform(string boneName, ref Matrix result)
        {
            int bone;
            if (boneName != null && m_skinningData.BoneIndices.TryGetValue(boneName, out bone))
            {
                result = m_worldTransforms[bone];
            }
        }

        /// <summary>
        /// Turns localDirection (in the bone's space) into worldDirection; worldDirection is left
        /// untouched for an unknown bone.
        /// </summary>
        public void GetWorldBoneDirection(string boneName, ref Vector3 worldDirection, ref Vector3 localDirection)
        {
            int bone;
            if (boneName != null && m_skinningData.BoneIndices.TryGetValue(boneName, out bone))
            {
                worldDirection = Vector3.TransformNormal(localDirection, m_worldTransforms[bone]);
            }
        }

        /// <summary>
        /// Adds a rotation (radians) about the world X, Y and Z axes to the named bone.
        /// </summary>
        public void UpdateUserBoneWorldRotation(string boneName, float angleX, float angleY, float angleZ)
        {
            AddUserRotation(m_userWorldRotations, boneName, angleX, angleY, angleZ);
        }

        /// <summary>
        /// Adds a rotation (radians) about the bone's own X, Y and Z axes to the named bone.
        /// </summary>
        public void UpdateUserBoneLocalRotation(string boneName, float angleX, float angleY, float angleZ)
        {
            AddUserRotation(m_userLocalRotations, boneName, angleX, angleY, angleZ);
        }

        private void AddUserRotation(Dictionary<int, Matrix> rotations, string boneName, float angleX, float angleY, float angleZ)
        {
            int bone;
            if (boneName == null || !m_skinningData.BoneIndices.TryGetValue(boneName, out bone))
            {
                return;
            }
            Matrix rotation;
            if (!rotations.TryGetValue(bone, out rotation))
            {
                rotation = Matrix.Identity;
            }
            rotations[bone] = rotation * Matrix.CreateRotationX(angleX) * Matrix.CreateRotationY(angleY) * Matrix.CreateRotationZ(angleZ);
        }

        private AnimationBlendData CreateBlendData(string name, float weight, float speed, LoopType loopType, PlaybackType playbackType, BlendType blendType)
        {
            AnimationClip clip;
            if (name == null || !m_skinningData.Animations.TryGetValue(name, out clip))
            {
                GameLog.WriteLine(LogLevel.Warning, "AnimationPlayer: unknown animation '" + name + "'");
                return null;
            }
            bool backward = playbackType == PlaybackType.Backward;
            AnimationBlendData data = new AnimationBlendData();
            data.Name = name;
            data.AnimationClip = clip;
            data.BlendWeight = weight;
            data.Speed = speed;
            data.LoopType = loopType;
            data.PlaybackType = playbackType;
            data.BlendType = blendType;
            data.Direction = backward ? -1 : 1;
            data.TimeStamp = backward ? (float)clip.Duration.TotalSeconds : 0.0f;
            return data;
        }
    }
}

using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace EngineCore.Skinning
{
    /// <summary>
    /// Plays the clips of one skinned model together. Weighted clips give the base pose as their
    /// normalised weighted average; then, in start order, Absolute clips override the bones they
    /// animate and Additive clips add their change from the first key on top.
    /// A non-looping Weighted clip holds its last frame when it ends; a non-looping Absolute or
    /// Additive clip is removed when it ends.
    /// </summary>
    public class AnimationBlender
    {
        private List<AnimationBlendData> m_blendData = new List<AnimationBlendData>();
        private List<string> m_loopedClips = new List<string>();

        // Per-bone accumulators of the weighted pass.
        private float[] m_weights;
        private Vector3[] m_scales;
        private Vector3[] m_translations;
        private Quaternion[] m_rotations;

        /// <summary>
        /// Clips in start order; a clip started later is appended at the end.
        /// </summary>
        public List<AnimationBlendData> BlendData
        {
            get { return m_blendData; }
        }

        /// <summary>
        /// Raised when a looping clip wraps (or bounces); the sender is the clip name.
        /// </summary>
        public event EventHandler OnAnimationLoop;

        public AnimationBlender(int boneCount)
        {
            m_weights = new float[boneCount];
            m_scales = new Vector3[boneCount];
            m_translations = new Vector3[boneCount];
            m_rotations = new Quaternion[boneCount];
        }

        /// <summary>
        /// Drops every clip at once, with no blend-out.
        /// </summary>
        public void ClearAllAnimations()
        {
            m_blendData.Clear();
        }

        public void StopAnimation(string name)
        {
            m_blendData.RemoveAll(data => data.Name == name);
        }

        /// <summary>
        /// True if the clip is not playing or has finished a non-looping run.
        /// </summary>
        public bool IsAnimEnded(string name)
        {
            AnimationBlendData data = m_blendData.Find(d => d.Name == name);
            return data == null || data.Ended;
        }

        /// <summary>
        /// Appends a clip, replacing an entry of the same name.
        /// </summary>
        internal void AddAnimation(AnimationBlendData data)
        {
            StopAnimation(data.Name);
            m_blendData.Add(data);
        }

        /// <summary>
        /// Starts fading every playing clip out over time seconds.
        /// </summary>
        internal void FadeOutAll(float time)
        {
            foreach (AnimationBlendData data in m_blendData)
            {
                data.FadeSpeed = -data.FadeWeight / time;
            }
        }

        /// <summary>
        /// Advances clip times and crossfades, then raises the loop events.
        /// </summary>
        internal void Update(float delta)
        {
            m_loopedClips.Clear();
            for (int i = m_blendData.Count - 1; i >= 0; --i)
            {
                AnimationBlendData data = m_blendData[i];
                data.FadeWeight = MathHelper.Clamp(data.FadeWeight + data.FadeSpeed * delta, 0.0f, 1.0f);
                if (data.FadeSpeed < 0 && data.FadeWeight <= 0)
                {
                    m_blendData.RemoveAt(i);
                    continue;
                }
                if (data.FadeSpeed > 0 && data.FadeWeight >= 1)
                {
                    data.FadeSpeed = 0;
                }
                if (data.PlaybackType == PlaybackType.Manual || data.Ended)
                {
                    continue;
                }
                float duration = (float)data.AnimationClip.Duration.TotalSeconds;
                float time = data.TimeStamp + delta * data.Speed * data.Direction;
                if (time > duration || time < 0)
                {
                    if (data.LoopType == LoopType.Cycle)
                    {
                        time = duration > 0 ? time - duration * (float)Math.Floor(time / duration) : 0;
                        m_loopedClips.Add(data.Name);
                    }
                    else if (data.LoopType == LoopType.PingPong)
                    {
                        time = MathHelper.Clamp(time > duration ? 2 * duration - time : -time, 0, duration);
                        data.Direction = -data.Direction;
                        m_loopedClips.Add(data.Name);
                    }
                    else
                    {
                        time = MathHelper.Clamp(time, 0, duration);
                        data.Ended = true;
                        if (data.BlendType != BlendType.Weighted)
                        {
                            m_blendData.RemoveAt(i);
                        }
                    }
                }
                data.TimeStamp = time;
            }
            // Raised after the loop, so handlers may stop or start clips.
            if (OnAnimationLoop != null)
            {
                foreach (string name in m_loopedClips)
                {
                    OnAnimationLoop(name, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Blends the local pose of every bone into scales, rotations and translations, which hold
        /// the bind pose on entry (bones no clip animates keep it).
        /// </summary>
        internal void BlendPose(Vector3[] scales, Quaternion[] rotations, Vector3[] translations)
        {
            Vector3 scale = Vector3.One;
            Vector3 translation = Vector3.Zero;
            Quaternion rotation = Quaternion.Identity;

            Array.Clear(m_weights, 0, m_weights.Length);
            foreach (AnimationBlendData data in m_blendData)
            {
                float weight = data.BlendWeight * data.FadeWeight;
                if (data.BlendType != BlendType.Weighted || weight <= 0)
                {
                    continue;
                }
                foreach (KeyValuePair<int, BoneClip> boneClip in data.AnimationClip.BoneClips)
                {
                    int bone = boneClip.Key;
                    boneClip.Value.GetInterpolatedTransform(data.TimeStamp, ref scale, ref rotation, ref translation);
                    if (m_weights[bone] == 0)
                    {
                        m_scales[bone] = Vector3.Zero;
                        m_translations[bone] = Vector3.Zero;
                        m_rotations[bone] = new Quaternion(0, 0, 0, 0);
                    }
                    else if (Quaternion.Dot(m_rotations[bone], rotation) < 0)
                    {
                        // Same rotation, other hemisphere: keeps the sum from cancelling out.
                        rotation = -rotation;
                    }
                    m_weights[bone] += weight;
                    m_scales[bone] += scale * weight;
                    m_translations[bone] += translation * weight;
                    m_rotations[bone] += rotation * weight;
                }
            }
            for (int bone = 0; bone < m_weights.Length; bone++)
            {
                if (m_weights[bone] > 0)
                {
                    scales[bone] = m_scales[bone] / m_weights[bone];
                    translations[bone] = m_translations[bone] / m_weights[bone];
                    rotations[bone] = Quaternion.Normalize(m_rotations[bone]);
                }
            }

            foreach (AnimationBlendData data in m_blendData)
            {
                if (data.BlendType == BlendType.Weighted)
                {
                    continue;
                }
                bool additive = data.BlendType == BlendType.Additive;
                float weight = additive ? data.BlendWeight * data.FadeWeight : data.FadeWeight;
                foreach (KeyValuePair<int, BoneClip> boneClip in data.AnimationClip.BoneClips)
                {
                    int bone = boneClip.Key;
                    if (additive)
                    {
                        boneClip.Value.GetInterpolatedAdditiveTransform(data.TimeStamp, ref scale, ref rotation, ref translation);
                        scales[bone] *= Vector3.Lerp(Vector3.One, scale, weight);
                        translations[bone] += translation * weight;
                        rotations[bone] = rotations[bone] * Quaternion.Slerp(Quaternion.Identity, rotation, weight);
                    }
                    else
                    {
                        boneClip.Value.GetInterpolatedTransform(data.TimeStamp, ref scale, ref rotation, ref translation);
                        scales[bone] = Vector3.Lerp(scales[bone], scale, weight);
                        translations[bone] = Vector3.Lerp(translations[bone], translation, weight);
                        rotations[bone] = Quaternion.Slerp(rotations[bone], rotation, weight);
                    }
                }
            }
        }
    }
}

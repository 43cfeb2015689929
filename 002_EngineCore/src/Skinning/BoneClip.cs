/*
 * Stores one bone's keyframes as parallel arrays of times, translations, scales and rotations, and
 * samples them at a given time. A binary search finds the keyframe pair around the time and a
 * blend factor between them; the sampling methods then lerp all three components with that factor.
 * The additive variant returns the sampled pose relative to keyframe 0. The search needs Times
 * sorted ascending, and each found index is used on all four arrays, so they must be equally long.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EngineCore.Skinning {
    public class BoneClip {
        [ContentSerializer]
        public float[] Times;

        [ContentSerializer]
        public Vector3[] Translations;

        [ContentSerializer]
        public Vector3[] Scales;

        [ContentSerializer]
        public Quaternion[] Rotations;

        public BoneClip(float[] times, Vector3[] translations, Vector3[] scales, Quaternion[] rotations) {
            Times = times;
            Translations = translations;
            Scales = scales;
            Rotations = rotations;
        }

        private BoneClip() { } // for deserialization

        /// <summary>
        /// Builds new arrays through temporary lists, so the copy's keyframe arrays are separate
        /// from this clip's; Vector3 and Quaternion are structs, so elements copy by value.
        /// </summary>
        public BoneClip Copy() {
            List<float> times = new List<float>();
            List<Vector3> translations = new List<Vector3>();
            List<Vector3> scales = new List<Vector3>();
            List<Quaternion> rotations = new List<Quaternion>();

            times.AddRange(Times);
            translations.AddRange(Translations);
            scales.AddRange(Scales);
            rotations.AddRange(Rotations);
            return new BoneClip(times.ToArray(), translations.ToArray(), scales.ToArray(), rotations.ToArray());
        }

        /// <summary>
        /// Binary search narrowing [currIndex, nextIndex] until they are adjacent. Example: Times
        /// {0,1,2,3}, time 1.5: mid 2 gives next=2, mid 1 gives curr=1, so the value is
        /// (1.5-1)/(2-1)=0.5. Time 3 ends with curr=2, next=3 and a value of 1. Time 5 ends with
        /// next=4, which equals Length.
        /// </summary>
        private void CalculateInterpolationParameters(float time, ref int currIndex, ref int nextIndex, ref float interpolationValue) {
            interpolationValue = 0;
            nextIndex = Times.Length;
            currIndex = 0;

            while (nextIndex - currIndex > 1) {
                int index = (currIndex + nextIndex) / 2;

                if (time > Times[index]) {
                    currIndex = index;
                } else {
                    nextIndex = index;
                }
            }

            // nextIndex still equal to Length means time is past every key; interpolationValue
            // stays 0 and callers clamp to the last keyframe.
            if (nextIndex == Times.Length) {
                return;
            }

            interpolationValue = (time - Times[currIndex]) / (Times[nextIndex] - Times[currIndex]);
        }

        public void GetInterpolatedTransform(float time, ref Vector3 scale, ref Quaternion rotation, ref Vector3 translation) {
            // A single keyframe is a static pose, returned without searching; the clamp below
            // would give the same values.
            if (Times.Length == 1) {
                scale = Scales[0];
                rotation = Rotations[0];
                translation = Translations[0];
                return;
            }


            int nextIndex = 0;
            int currIndex = 0;
            float interpolationValue = 0;

            CalculateInterpolationParameters(time, ref currIndex, ref nextIndex, ref interpolationValue);

            // Time is not wrapped here, so past the final key the pose stays at the last keyframe.
            if (nextIndex == Times.Length) {
                scale = Scales[Times.Length - 1];
                rotation = Rotations[Times.Length - 1];
                translation = Translations[Times.Length - 1];
                return;
            }

            translation = Vector3.Lerp(Translations[currIndex], Translations[nextIndex], interpolationValue);
            scale = Vector3.Lerp(Scales[currIndex], Scales[nextIndex], interpolationValue);
            rotation = Quaternion.Lerp(Rotations[currIndex], Rotations[nextIndex], interpolationValue);
        }

        /// <summary>
        /// Gives the sampled pose as a change from keyframe 0: translation minus the first
        /// translation, scale divided component-wise by the first scale, and rotation
        /// pre-multiplied by the conjugate of the first rotation. Example: first translation
        /// (1,0,0) and sampled (3,0,0) give (2,0,0); first scale (2,2,2) and sampled (4,4,4) give
        /// (2,2,2).
        /// </summary>
        public void GetInterpolatedAdditiveTransform(float time, ref Vector3 scale, ref Quaternion rotation, ref Vector3 translation) {
            // One keyframe has no motion relative to itself, so the change is the identity
            // transform.
            if (Times.Length == 1) {
                scale = Vector3.One;
                translation = Vector3.Zero;
                rotation = Quaternion.Identity;
                return;
            }

            int nextIndex = 0;
            int currIndex = 0;
            float interpolationValue = 0;

            CalculateInterpolationParameters(time, ref currIndex, ref nextIndex, ref interpolationValue);

            if (nextIndex == Times.Length) {
                // Past the end, the change holds at the last keyframe relative to the first one.
                scale = Scales[Times.Length - 1] / Scales[0];
                translation = Translations[Times.Length - 1] - Translations[0];
                rotation = Quaternion.Conjugate(Rotations[0]) * Rotations[Times.Length - 1];
                return;
            }

            translation = Vector3.Lerp(Translations[currIndex], Translations[nextIndex], interpolationValue) - Translations[0];
            scale = Vector3.Lerp(Scales[currIndex], Scales[nextIndex], interpolationValue) / Scales[0];
            rotation = Quaternion.Conjugate(Rotations[0]) * Quaternion.Lerp(Rotations[currIndex], Rotations[nextIndex], interpolationValue);
        }
    }
}

/*
 * Holds a skinned model's animation clips by name together with per-bone tables: bind pose,
 * inverse bind pose, a skeleton hierarchy list, and separate maps from bone name to index and
 * back. The constructor stores the given collections as references, without copying or checking
 * them, and nothing here keeps the two bone maps in step. The private setters are used only at
 * construction.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace EngineCore.Skinning {
    public class SkinningData {
        [ContentSerializer]
        public Dictionary<string, AnimationClip> Animations {
            get;
            private set;
        }

        [ContentSerializer]
        public List<Matrix> BindPose {
            get;
            private set;
        }

        [ContentSerializer]
        public List<Matrix> InverseBindPose {
            get;
            private set;
        }

        [ContentSerializer]
        public List<int> SkeletonHierarchy {
            get;
            private set;
        }

        [ContentSerializer]
        public Dictionary<string, int> BoneIndices {
            get;
            private set;
        }

        [ContentSerializer]
        public Dictionary<int, string> BoneNames {
            get;
            private set;
        }

        /// <summary>
        /// Parameterless constructor used by the content serializer, which then fills the
        /// ContentSerializer-marked properties through their private setters.
        /// </summary>
        private SkinningData() {
        }

        public SkinningData(Dictionary<string, AnimationClip> animations,
                            List<Matrix> bindPose, List<Matrix> inverseBindPose,
                            List<int> skeletonHierarchy, Dictionary<string, int> boneIndices,
                            Dictionary<int, string> boneNames) {
            Animations = animations;
            BindPose = bindPose;
            InverseBindPose = inverseBindPose;
            SkeletonHierarchy = skeletonHierarchy;
            BoneIndices = boneIndices;
            BoneNames = boneNames;
        }
    }
}

using Microsoft.Xna.Framework;

namespace EngineCore.Skinning.AnimTree
{
    /// <summary>
    /// One node of an AnimTree: produces a local transform for each bone, possibly from the
    /// other controllers of its tree.
    /// </summary>
    public abstract class IAnimationController
    {
        private string m_name;

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        public abstract void Initialize(SkinningData skinningData, AnimTree tree);

        public abstract void Update(float delta);

        public abstract void GetTransform(int boneId, out Vector3 scale, out Quaternion rotation, out Vector3 translation);
    }
}

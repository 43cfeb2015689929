/*
 * A BasicMaterial variant that loads the transparent static and skinned shaders instead of the
 * base ones and reports itself only as an alpha material.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace EngineCore.Rendering.Materials
{
    public class TransparentMaterial : BasicMaterial
    {
        public override bool CheckCriteria(MaterialCriteria criteria)
        {
            if (criteria == MaterialCriteria.Alpha)
                return true;
            return false;
        }

        /// <summary>
        /// Clones the loaded effects so that parameter changes stay on this material's own
        /// instances.
        /// </summary>
        protected override void LoadShaders(Game game)
        {
            Effect staticShader = game.Content.Load<Effect>("Common\\Shaders\\TransparentMaterial\\StaticMesh_Transparent");
            m_staticMeshEffect = staticShader.Clone();
            Effect skinnedShader = game.Content.Load<Effect>("Common\\Shaders\\TransparentMaterial\\SkinnedMesh_Transparent");
            m_skinnedMeshEffect = skinnedShader.Clone();
        }
    }
}

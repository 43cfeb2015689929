/*
 * Hosts a game effect loaded by GameEffectID from the scene graph's resource manager. Initialize
 * marks the node for deletion when custom effects are disabled. Otherwise it initializes the
 * controller, sets a placeholder material, then loads and initializes the effect. While the effect
 * is loaded, deletion follows the effect's own flag. Update advances the effect only outside
 * editor mode, and Render draws it with the node's world matrix.
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Rendering.Effects;
using EngineCore.Common;
using EngineCore.Common.Cameras;
using EngineCore.Rendering.Debug;

namespace EngineCore.Scene.Nodes
{
    public class EffectNode : INode
    {
        private const float MarkerRadius = 1f;

        /// <summary>
        /// Game effect
        /// </summary>
        [XmlIgnore]
        public IGameEffect GameEffect { get; set; }
        
        /// <summary>
        /// Game effect ID
        /// </summary>
        [XmlElement("GameEffectID")]
        public string GameEffectID { get; set; }

        #region Life cycle methods

        /// <summary>
        /// Mark node as to be deleted if all effect particles were deleted
        /// </summary>
        [XmlIgnore]
        public override bool NeedToDelete
        {
            // Once GameEffect is loaded, the effect alone decides; a value written through the
            // setter shows only while GameEffect is null.
            get { return GameEffect != null ? GameEffect.NeedToDelete : m_needToDelete; }
            set { base.NeedToDelete = value; }
        }
        public override string GetNodeType()
        {
            return "EffectNode";
        }

        /// <summary>
        /// Effect node does not pass any render criteria
        /// </summary>
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            // False for every criteria, so the node never enters a criteria-filtered render pass.
            return false;
        }

        /// <summary>
        /// Method will use node position as ray distance point
        /// </summary>
        public override float GetDistanceSquared(Ray ray)
        {
            // Straight distance from the ray origin to the node position, ignoring ray direction.
            return (Position - ray.Position).LengthSquared();
        }

        public override void Initialize(Microsoft.Xna.Framework.Game game, SceneGraph sceneGraph)
        {
            if (!Config.EnableCustomEffects)
            {
                // destroy node if custom effects are disabled
                NeedToDelete = true;
                return;
            }
            
            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }
            m_material = Config.ErrorModelMaterial;
            // A missing ID yields null, which is logged below and leaves the node inert rather
            // than throwing.
            GameEffect = (IGameEffect)sceneGraph.ResourceManager.GetObject(GameEffectID, "GameEffect");

            if (GameEffect == null)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load game effect with ID '" + GameEffectID + "'");
                // With GameEffect null, Render and Update do nothing and NeedToDelete falls back
                // to the node's own flag.
                return;
            }
            
            // The effect receives the resource manager so it can load its own resources.
            GameEffect.Initialize(game, sceneGraph.ResourceManager);
        }

        /// <summary>
        /// Small AABB
        /// </summary>
        public override void CalcAABB()
        {
            if (m_AABBCalculated) return;
            // simple
            m_AABB.Min = Position - new Vector3(MarkerRadius);
            // Fixed 2-unit cube around the position, used only for bounds, not for drawing.
            m_AABB.Max = Position + new Vector3(MarkerRadius);
            m_AABBCalculated = true;
        }

        public override void Render(IGameCamera camera)
        {
            if (GameEffect == null) return;
            // GlobalMatrix is scale times orientation times translation; base.Render is not
            // called, so controller debug drawing is skipped.
            GameEffect.Draw(camera, null, GlobalMatrix);
        }

        public override void Update(float delta, bool editorMode)
        {
            base.Update(delta, editorMode);
            // base.Update has already recalculated the AABB; in editor mode the effect is frozen
            // and the controller is not run.
            if (editorMode) return;
            if (GameEffect == null) return;
            GameEffect.Update(delta);
        }

        #endregion
    }
}

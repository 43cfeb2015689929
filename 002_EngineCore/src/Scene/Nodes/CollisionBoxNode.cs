/*
 * Wraps a single JigLibX box primitive whose size comes from the node's scale. Initialize first
 * lets the base class create the collision skin, then builds the box from Position, Orientation
 * and scale, adds it to the skin, and registers the skin with the current physics collision
 * system. Update copies the node transform into the box every frame, so Initialize must run before
 * Update.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using JigLibX.Geometry;
using JigLibX.Math;
using JigLibX.Physics;

namespace EngineCore.Scene.Nodes
{
    /// <summary>
    /// Wraps collision box primitive
    /// </summary>
    public class CollisionBoxNode : ICollisionNode
    {
        public override Primitive GetPrimitive() { return m_collisionBox; }

        public override string GetNodeType()
        {
            return "CollisionBoxNode";
        }
        
        public override bool CheckCriteria(NodeCriteria criteria)
        {
            // Returns true only for the transparent pass; other criteria are rejected without
            // consulting the material.
            if (criteria == NodeCriteria.Transparent) return true;
            return false;
        }

        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            base.Initialize(game, sceneGraph);
            m_collisionBox = new Box(Position, Orientation, m_scale);
            m_collisionSkin.AddPrimitive(m_collisionBox, EngineHelper.DefaultMaterialProperties);
            PhysicsSystem.CurrentPhysicsSystem.CollisionSystem.AddCollisionSkin(m_collisionSkin);
            // Keeps a reference to the primitive the skin holds at index 0, so Update's changes
            // act on that object rather than on the one built above.
            m_collisionBox = (Box)m_collisionSkin.GetPrimitiveLocal(0);
        }

        public override void Deinitialize(Game game)
        {
            base.Deinitialize(game);
            // base.Deinitialize has already removed the skin; clearing the reference makes
            // GetPrimitive return null afterwards.
            m_collisionBox = null;
        }

        public override void Update(float delta, bool editorMode)
        {
            m_collisionBox.Position = Position;
            m_collisionBox.Orientation = Orientation;
            // Scale is used directly as side lengths, so scale (2,1,4) gives a 2 by 1 by 4 box.
            m_collisionBox.SideLengths = ScaleVector;
            base.Update(delta, editorMode);
        }

        private Box m_collisionBox;
    }
}

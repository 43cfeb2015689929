/*
 * Acts as a collision plane that sets NeedToDelete on whatever node the touching skin carries as
 * its tag, as BulletNode's sphere does.
 */
using EngineCore.Common.Cameras;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using JigLibX.Collision;

namespace MonsterShooter.Gameplay.Scene.Nodes
{
    public class DeathZoneNode : CollisionPlaneNode
    {
        public override bool OnCollide(CollisionSkin skin0, CollisionSkin skin1)
        {
            if (skin1.Tag is INode)
            {
                (skin1.Tag as INode).NeedToDelete = true;
            }

            return true;
        }
    }
}

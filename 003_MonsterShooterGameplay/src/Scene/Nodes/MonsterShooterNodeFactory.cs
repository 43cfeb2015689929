/*
 * Builds gameplay nodes for the engine. From a content item, only the exact type "EntitySettings"
 * yields a node: an EntityNode bound to the item's ID; every other type yields null. CreateCopy
 * makes a new node of the same kind for five known node types, copying only the fields listed in
 * each branch, and returns null for any other type.
 */
namespace MonsterShooter.Gameplay.Scene.Nodes
{
    using ExplosiveWeaponSettings = MonsterShooter.Gameplay.Entities.Weapons.ExplosiveWeaponSettings;

    using Game                 = Microsoft.Xna.Framework.Game;
    using ContentItem          = EngineCore.Common.Resources.ContentItem;
    using ICustomNodeFactory   = EngineCore.Scene.Nodes.ICustomNodeFactory;
    using CameraScrollNode     = EngineCore.Scene.Nodes.CameraScrollNode;
    using INode                = EngineCore.Scene.Nodes.INode;
    using SceneGraph           = EngineCore.Scene.SceneGraph;

    //---------------------------------------------------
    public class MonsterShooterNodeFactory : ICustomNodeFactory
    {
        // Public interface ------------------------------
        public INode CreateNodeFromContentItem (ContentItem item, Game game, SceneGraph sceneGraph)
        {
            INode ret = null;

            // An exact, case-sensitive string comparison.
            if (item.Type == "EntitySettings")
                ret = new EntityNode () { EntitySettingsID = item.ID };
            
            return ret;
        }

        public INode CreateCopy (INode node, Game game, SceneGraph sceneGraph)
        {
            INode ret = null;

            if (node is EntityNode)
            {
                EntityNode entnode = node as EntityNode;
                // Only the settings ID carries over; the copy is otherwise a fresh node.
                ret = new EntityNode () { EntitySettingsID = entnode.EntitySettingsID };
            }
            else if (node is BulletNode)
            {
                BulletNode bnode = node as BulletNode;
                ret = new BulletNode () { BulletSettings = bnode.BulletSettings, Army = bnode.Army };
            }
            else if (node is EntityGeneratorNode)
            {
                EntityGeneratorNode genode = node as EntityGeneratorNode;
                EntityGeneratorNode copy = new EntityGeneratorNode ();
                // The IDs are appended to the copy's own list rather than the list being assigned,
                // so later edits to the list held by either node do not reach the other.
                copy.EntitySettingsIDList.AddRange(genode.EntitySettingsIDList);
                copy.SpawnInterval = genode.SpawnInterval;
                copy.SpawnCount = genode.SpawnCount;
                copy.SpawnRadius = genode.SpawnRadius;

                ret = copy;
            }
            else if (node is CameraScrollNode)
            {
                // No fields are copied for a camera scroll node.
                ret = new CameraScrollNode ();
            }
            else if (node is GrenadeNode)
            {
                GrenadeNode gnode = node as GrenadeNode;
                // Army and Settings are copied; the copy still needs Initialize, which reads
                // Settings to load its model.
                ret = new GrenadeNode () { Army = gnode.Army, Settings = gnode.Settings };
            }

            return ret;
        }
        
        // Constructors ----------------------------------
        public MonsterShooterNodeFactory ()
        {}
    }
}

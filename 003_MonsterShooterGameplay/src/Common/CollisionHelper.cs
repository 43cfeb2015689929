/*
 * Filters physics collision pairs by the scene nodes attached to them. ConsiderSkinPair reads each
 * JigLibX skin's Tag as an INode and looks up the pair of runtime types in a fixed table; each
 * entry names two node types and a rule that returns whether the pair should collide. Pairs whose
 * tags are not nodes, or whose types have no entry, collide. The table is matched in order, by
 * exact type equality, in both orders. One shared instance is exposed through Instance.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MonsterShooter.Gameplay.Scene;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using JigLibX;
using JigLibX.Collision;
using JigLibX.Geometry;
using JigLibX.Physics;

namespace MonsterShooter.Gameplay.Common
{
    public class CollisionHelper : CollisionSkinPredicate2
    {
        internal delegate bool CheckTypes(EngineCore.Scene.Nodes.INode node0, EngineCore.Scene.Nodes.INode node1);
        internal class CheckInfo
        {
            public Type Type0;
            public Type Type1;
            public CheckTypes CheckTypes;
        }
        /// <summary>
        /// Builds an entry that turns off collisions between two nodes of the same type; the
        /// two-type overload does the same for a mixed pair.
        /// </summary>
        internal static CheckInfo GetDefaultHandler<T>()
        {
            return new CheckInfo()
            {
                Type0 = typeof(T),
                Type1 = typeof(T),
                CheckTypes = (EngineCore.Scene.Nodes.INode node1, EngineCore.Scene.Nodes.INode node2) => { return false; }
            };
        }
        internal static CheckInfo GetDefaultHandler<T0, T1>()
        {
            return new CheckInfo()
            {
                Type0 = typeof(T0),
                Type1 = typeof(T1),
                CheckTypes = (EngineCore.Scene.Nodes.INode node1, EngineCore.Scene.Nodes.INode node2) => { return false; }
            };
        }
        /// <summary>
        /// The first entry whose types match decides. Bullet pairs, grenade pairs, grenade–bullet
        /// pairs and grenade–entity pairs never collide, while entity pairs and bullet–entity pairs
        /// get the rules written out.
        /// </summary>
        CheckInfo[] ToCheck = new CheckInfo[] 
        {
            GetDefaultHandler<EngineCore.Scene.Nodes.ICollisionNode>(),
            GetDefaultHandler<BulletNode>(),
            GetDefaultHandler<GrenadeNode>(),
            GetDefaultHandler<GrenadeNode, BulletNode>(),
            GetDefaultHandler<GrenadeNode, EntityNode>(),
            new CheckInfo() 
            {
                Type0 = typeof(EntityNode), Type1 = typeof(EntityNode),
                CheckTypes = (EngineCore.Scene.Nodes.INode node1, EngineCore.Scene.Nodes.INode node2)=>
                {
                    EntityNode entityNode0 = node1 as EntityNode;
                    EntityNode entityNode1 = node2 as EntityNode;
                    // Units of one army in different collision groups pass through each other, as
                    // does any same-army pair where either side has a character controller. Only
                    // different armies, or same-group pairs without controllers, reach the health
                    // checks.
                    if (entityNode0.EntitySettings.Army == entityNode1.EntitySettings.Army &&
                        entityNode0.EntitySettings.CollisionGroup != entityNode1.EntitySettings.CollisionGroup)
                        return false;
                    if (entityNode0.CharacterController != null && entityNode1.EntitySettings.Army == entityNode0.EntitySettings.Army)
                        return false;
                    if (entityNode1.CharacterController != null && entityNode0.EntitySettings.Army == entityNode1.EntitySettings.Army)
                        return false;
                    // Entities with negative health stop colliding; exactly zero still collides
                    // here, unlike the bullet rule below.
                    if (entityNode0.Health < 0.0f)
                        return false;
                    if (entityNode1.Health < 0.0f)
                        return false;
                    return true;
                }
            },
            new CheckInfo() 
            {
                Type0 = typeof(BulletNode), Type1 = typeof(EntityNode),
                CheckTypes = (EngineCore.Scene.Nodes.INode node1, EngineCore.Scene.Nodes.INode node2)=>
                {
                    BulletNode bulletNode = node1 as BulletNode;
                    EntityNode characterNode = node2 as EntityNode;
                    BulletSettings bulletSettings = bulletNode.BulletSettings;
                    // A bullet ignores entities at zero health or below, any whose settings ID is
                    // in the bullet's exclusion list, and any of its own army.
                    if (characterNode.Health <= 0.0f)
                        return false;
                    if (bulletSettings.ExcludeDamageEntities != null && bulletSettings.ExcludeDamageEntities.Contains(characterNode.EntitySettingsID))
                        return false;
                    if (characterNode.EntitySettings.Army == bulletNode.Army)
                        return false;
                    return true;
                }
            },

        };

        public static CollisionHelper Instance = new CollisionHelper();

        public override bool ConsiderSkinPair(CollisionSkin skin0, CollisionSkin skin1)
        {
            EngineCore.Scene.Nodes.INode node0 = skin0.Tag as EngineCore.Scene.Nodes.INode;
            EngineCore.Scene.Nodes.INode node1 = skin1.Tag as EngineCore.Scene.Nodes.INode;
            if (node0 == null || node1 == null)
                return true;
            Type type0 = node0.GetType();
            Type type1 = node1.GetType();
            foreach (var checkInfo in ToCheck)
            {
                // When the types match in reverse order the nodes are swapped, so each rule
                // receives its Type0 node first and its casts hold.
                if (type0 == checkInfo.Type0 && type1 == checkInfo.Type1)
                    return checkInfo.CheckTypes(node0, node1);
                if (type1 == checkInfo.Type0 && type0 == checkInfo.Type1)
                    return checkInfo.CheckTypes(node1, node0);
            }
            return true;
        }
    }
}

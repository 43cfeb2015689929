/*
 * Spawns a new EntityNode with the configured settings ID at the owner's position and adds it to
 * the owner's scene graph, once for each time it is processed, so a state that runs it every
 * update spawns one entity per update.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionCreateEntity : FSMAction
    {
        private EntityNode m_node;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        private String m_id;

        public String ID
        {
            get { return m_id; }
            set { m_id = value; }
        }

        public ActionCreateEntity(EntityNode node, String id)
        {
            m_node = node;
            m_id = id;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            EntityNode entity = new EntityNode();
            // The settings ID is set before Initialize, which receives the owner's game and scene
            // graph, and the node joins the graph only after it has been initialized.
            entity.EntitySettingsID = m_id;
            // Only the position is copied from the owner, not its rotation.
            entity.Position = m_node.Position;
            entity.Initialize(m_node.Game, m_node.SceneGraph);
            m_node.SceneGraph.AddNode(entity);
        }
    }
}

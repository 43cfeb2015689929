/*
 * Sets NeedToDelete on the node each time Process runs, which only flags the node; removing it is
 * left to code that reads the flag.
 */
using System;
using System.Collections.Generic;

using EngineCore.Scene.Nodes;

using Microsoft.Xna.Framework;

namespace EngineCore.Common.AI.Actions
{
    public class ActionDeleteNode : FSMAction
    {
        private INode m_node;
        public INode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public ActionDeleteNode(INode node)
        {
            m_node = node;
        }

        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            // Unlike the animation actions there is no null check, so Node must be set before
            // Process runs.
            m_node.NeedToDelete = true;
        }
    }
}

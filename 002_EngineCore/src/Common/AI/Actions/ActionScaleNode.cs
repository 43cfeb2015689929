/*
 * Moves a node's scale toward a target over a fixed time. The constructor turns the difference
 * between the target and the node's scale at that moment into a per-time-unit rate. Process passes
 * rate times delta to the node's Scale method until the elapsed time passes scaleTime.
 */
using System;
using System.Collections.Generic;

using EngineCore.Scene.Nodes;

using Microsoft.Xna.Framework;

namespace EngineCore.Common.AI.Actions
{
    public class ActionScaleNode : FSMAction
    {
        private INode m_node;
        public INode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        private Vector3 m_scaleSpeed;

        private float m_scaleTime;
        private float m_currentTime;

        public ActionScaleNode(INode node, Vector3 targetScale, float scaleTime)
        {
            m_node = node;
            // Current scale (1,1,1), target (3,3,3) and time 2 give a rate of (1,1,1); a zero time
            // gives a zero rate and avoids the division.
            if(scaleTime != 0.0f)
                m_scaleSpeed = (targetScale-node.ScaleVector)/scaleTime;
            else
                m_scaleSpeed = Vector3.Zero;
            m_scaleTime = scaleTime;
            m_currentTime = 0.0f;
        }

        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            // The check comes before delta is added, so steps continue while elapsed time is at
            // most scaleTime: with time 2 and delta 0.5, five steps are applied.
            if (m_currentTime > m_scaleTime)
                return;
            m_currentTime += delta;
            m_node.Scale(m_scaleSpeed * delta);
        }
    }
}

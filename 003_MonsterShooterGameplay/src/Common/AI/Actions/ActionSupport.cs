using System;
using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSupport

    public class ActionSupport : FSMAction
    {
        #region Variables

        EntityNode m_node;
        string m_perkID;
        /// <summary>
        /// Marks the supporter itself. Entities carrying it are skipped, which also keeps the
        /// supporter out of its own list.
        /// </summary>
        string m_ownPerkID;
        List<EntityNode> m_supportedNodes;
        /// <summary>
        /// Reused buffer, because removing from m_supportedNodes while enumerating it would throw.
        /// </summary>
        List<EntityNode> m_nodesToRemove;
        RadiusType m_radiusType;

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public string PerkID
        {
            get { return m_perkID; }
            set { m_perkID = value; }
        }

        #endregion

        #region Constructor

        public ActionSupport(EntityNode node, RadiusType radiusType, string perkID, string ownPerkID)
        {
            m_radiusType = radiusType;
            m_node = node;
            m_perkID = perkID;
            m_ownPerkID = ownPerkID;
            m_supportedNodes = new List<EntityNode>();
            m_nodesToRemove = new List<EntityNode>();
            // The own perk is added once, at construction.
            m_node.AddPerk(m_ownPerkID);
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            float radius = 0.0f;

            if (m_radiusType == RadiusType.SearchRadius1)
            {
                radius = m_node.EntitySettings.SearchRadius1;
            }
            else if (m_radiusType == RadiusType.SearchRadius2)
            {
                radius = m_node.EntitySettings.SearchRadius2;
            }
            else if (m_radiusType == RadiusType.SearchRadius3)
            {
                radius = m_node.EntitySettings.SearchRadius3;
            }

            // A radius type outside the three handled leaves radius at 0, so every ally at a
            // nonzero distance loses the perk.
            float sqrRadius = radius * radius;
            float distance = 0.0f;

            foreach (EntityNode node in m_supportedNodes)
            {
                // Deleted allies are dropped from the list without having the perk removed.
                if (node.NeedToDelete)
                {
                    m_nodesToRemove.Add(node);
                    continue;
                }

                distance = (m_node.Position - node.Position).LengthSquared();

                // Squared distance is compared with the squared radius. With radius 5, an ally 6
                // away gives 36 > 25 and loses the perk.
                if (distance > sqrRadius)
                {
                    if (node.HasPerk(m_perkID))
                        node.RemovePerk(m_perkID);

                    m_nodesToRemove.Add(node);
                }
                else
                {
                    if (!node.HasPerk(m_perkID))
                        node.AddPerk(m_perkID);
                }
            }

            foreach (EntityNode node in m_nodesToRemove)
                m_supportedNodes.Remove(node);

            m_nodesToRemove.Clear();

            List<INode> found = m_node.SceneGraph.FindInRadius(m_node, radius, "EntityNode");

            foreach (INode node in found)
            {
                EntityNode entityNode = node as EntityNode;

                if (m_supportedNodes.Contains(entityNode))
                    continue;

                if (entityNode.EntitySettings.NoAttack)
                    continue;

                if (entityNode.Health <= 0.0f)
                    continue;

                if (entityNode.HasPerk(m_ownPerkID))
                    continue;

                if (entityNode.EntitySettings.Army != m_node.EntitySettings.Army)
                    continue;

                m_supportedNodes.Add(entityNode);
            }

            // The same list object is stored, so later changes made here are visible to readers of
            // the variable.
            variables["ActionSupport.Nodes"] = m_supportedNodes;
            variables["ActionSupport.PerkID"] = m_perkID;
        }

        #endregion
    }

    #endregion
}

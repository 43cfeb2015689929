using System.Collections.Generic;
using Microsoft.Xna.Framework;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSearchForEntity

    public class ActionSearchForEntity : FSMAction
    {
        #region Variables

        EntityNode m_searcher;
        string m_entityID;


        #endregion

        #region Properties

        public EntityNode Searcher
        {
            get { return m_searcher; }
            set { m_searcher = value; }
        }

        public string EntityID
        {
            get { return m_entityID; }
            set { m_entityID = value; }
        }

        #endregion

        #region Constructor

        public ActionSearchForEntity(EntityNode searcher, string id)
        {
            m_searcher = searcher;
            m_entityID = id;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            float radius = m_searcher.EntitySettings.SearchRadius1;
            List<INode> found = m_searcher.SceneGraph.FindInRadius(m_searcher, radius, m_searcher.GetNodeType());
            int count = found.Count;

            EntityNode outNode = null;
            // Squared distances are compared, so no square root is needed. A match at distance 3
            // inside radius 5 gives 9 against 25 and wins unless a closer one follows.
            float minLength = radius * radius;

            for (int i = 0; i < count; i++)
            {
                EntityNode node = found[i] as EntityNode;

                if (node.EntitySettingsID != m_entityID)
                    continue;

                if (node.Health <= 0.0f)
                    continue;

                Vector3 deltaPos = node.Position - m_searcher.Position;

                if ((deltaPos).LengthSquared() >= minLength)
                    continue;

                outNode = node;
                minLength = deltaPos.LengthSquared();
            }

            // Null overwrites any earlier target when no match is found.
            variables["Common.Target"] = outNode;
        }

        #endregion
    }

    #endregion
}

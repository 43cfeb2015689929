using System.Collections.Generic;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSearchForTarget

    public class ActionSearchForTarget : FSMAction
    {
        #region Variables

        EntityNode m_searcher;
        float m_currentTime;
        float m_searchInterval;
        

        #endregion

        #region Properties

        public EntityNode Searcher
        {
            get { return m_searcher; }
            set { m_searcher = value; }
        }

        #endregion

        #region Constructor

        public ActionSearchForTarget(EntityNode searcher)
        {
            m_searcher = searcher;
            // The timer starts at the interval, so the first Process call searches at once.
            m_currentTime = 0.2f;
            m_searchInterval = 0.2f;
        }

        public ActionSearchForTarget(EntityNode searcher, float searchInterval)
        {
            m_searcher = searcher;
            m_currentTime = searchInterval;
            m_searchInterval = searchInterval;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            m_currentTime += delta;

            // With interval 0.2 and frames of 0.05 s, a search runs on the first call and then
            // roughly every fourth call, once the timer reaches 0.2 again.
            if (m_currentTime < m_searchInterval)
                return;

            m_currentTime = 0.0f;

            EntityNode outNode = null;
            // A null result is stored as well, clearing the target when nobody is in range.
            m_searcher.FindClosestEntity(out outNode, RadiusType.SearchRadius1);

            variables["Common.Target"] = outNode;
        }

        #endregion
    }

    #endregion
}

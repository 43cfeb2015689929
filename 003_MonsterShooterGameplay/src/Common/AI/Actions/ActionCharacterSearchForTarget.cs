/*
 * Picks a target for an FSM-driven entity and stores it in the shared variables under
 * Common.Target. The closest entity within the radius type chosen at construction wins. When none
 * is found, the current level's enemy base is used instead, so the target stays null only when no
 * config or level is loaded.
 */
using System.Collections.Generic;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionCharacterSearchForTarget

    public class ActionCharacterSearchForTarget : FSMAction
    {
        #region Variables

        EntityNode m_searcher;
        RadiusType m_radiusType;

        #endregion

        #region Properties

        public EntityNode Searcher
        {
            get { return m_searcher; }
            set { m_searcher = value; }
        }

        #endregion

        #region Constructor

        public ActionCharacterSearchForTarget(EntityNode searcher, RadiusType radiusType)
        {
            m_searcher = searcher;
            m_radiusType = radiusType;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            EntityNode outNode = null;
            // FindClosestEntity leaves outNode null when nothing qualifies inside the radius
            // chosen at construction.
            m_searcher.FindClosestEntity(out outNode, m_radiusType);

            //if monster doesn't find any enemy, we should set EnemyBase as target
            if (outNode == null)
            {
                if (GameConfig.CurrentConfig != null)
                {
                    GameLevel level = GameConfig.CurrentConfig.CurrentLevel;

                    if (level != null)
                    {
                        outNode = level.EnemyBase;
                    }
                }
            }

            // Written on every call, so a target from an earlier pass is always replaced, possibly
            // with null.
            variables["Common.Target"] = outNode;
        }

        #endregion
    }

    #endregion
}

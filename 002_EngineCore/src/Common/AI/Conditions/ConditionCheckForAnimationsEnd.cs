/*
 * A condition that holds only when every animation named in AnimationNames reports ended through
 * the player's AnimationBlender. It checks the names in list order and returns false at the first
 * one that has not ended. An empty list, or a null player, makes the condition true at once.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Conditions
{
    public class ConditionCheckForAnimationsEnd : FSMCondition
    {
        private AnimationPlayer m_player;
        public AnimationPlayer Player
        {
            get { return m_player; }
            set { m_player = value; }
        }

        private List<String> m_animationsToCheck;
        public IList<String> AnimationNames
        {
            get { return m_animationsToCheck; }
            // The setter ignores its value; add names by changing the list that the getter
            // returns.
            set { ; }//Do nothing read only
        }

        public ConditionCheckForAnimationsEnd(AnimationPlayer player)
        {
            m_player = player;
            m_animationsToCheck = new List<string>();
        }

        public override bool Check(float delta, IDictionary<String, Object> variables)
        {
            // A missing player counts as satisfied, so a transition guarded only by this condition
            // fires at once.
            if (m_player == null)
                return true;

            int n = m_animationsToCheck.Count;
            for (int i = 0; i < n; ++i)
            {
                if (m_player.AnimationBlender.IsAnimEnded(m_animationsToCheck[i]) == false)
                    return false;
            }

           return true;
        }
    }
}

/*
 * Clears every animation from the player's AnimationBlender each time Process runs. If no player
 * is assigned, the action does nothing.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Actions
{
    public class ActionStopAllAnimations : FSMAction
    {
        private AnimationPlayer m_player;

        public AnimationPlayer  Player
        {
	        get { return m_player; }
	        set { m_player = value; }
        }

        public ActionStopAllAnimations(AnimationPlayer player)
        {
            m_player = player;
        }
        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            if (m_player == null)
                return;

            // Goes through AnimationBlender directly instead of through a method on the player.
            m_player.AnimationBlender.ClearAllAnimations();
        }
    }
}

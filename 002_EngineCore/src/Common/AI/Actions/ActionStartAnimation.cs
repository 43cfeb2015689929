/*
 * Starts the named animation on the player through StartAnimation each time Process runs, using
 * the stored speed, loop type and playback type. Unlike the crossfade and blend actions, it passes
 * no crossfade time, weight or blend type. The properties can be changed between calls. A null
 * player makes Process do nothing. Nothing records that the animation has already started, so a
 * state that runs this action on every update calls StartAnimation on every update.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Actions
{
    public class ActionStartAnimation : FSMAction
    {
        private AnimationPlayer m_player;
        private float m_animationSpeed;
        private LoopType m_loopType;
        private PlaybackType m_playType;
        private String m_animationName;

        public AnimationPlayer  Player
        {
	        get { return m_player; }
	        set { m_player = value; }
        }

        public float AnimationSpeed
        {
	        get { return m_animationSpeed; }
	        set { m_animationSpeed = value; }
        }
	
        public string AnimationName
        {
	        get { return m_animationName; }
	        set { m_animationName = value; }
        }
        public LoopType  LoopType
        {
	        get { return m_loopType; }
	        set { m_loopType = value; }
        }
        public PlaybackType  PlaybackType
        {
	        get { return m_playType; }
	        set { m_playType = value; }
        }

        public ActionStartAnimation(AnimationPlayer player, String animationName, float animationSpeed, LoopType loopType, PlaybackType playType)
        {
            m_player = player;
            m_animationName = animationName;
            m_animationSpeed = animationSpeed;
            m_loopType = loopType;
            m_playType = playType;
        }
        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            if (m_player == null)
                return;

            // The player receives only the name, speed, loop and playback settings.
            m_player.StartAnimation(m_animationName, m_animationSpeed,m_loopType,m_playType);
        }
    }
}

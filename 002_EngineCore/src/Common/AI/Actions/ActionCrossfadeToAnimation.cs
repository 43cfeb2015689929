/*
 * Holds the settings for one crossfade and, each time Process runs, asks the AnimationPlayer to
 * crossfade to the named animation with that time, speed, loop type and playback type. The
 * properties can change any setting after construction, and the new value is used on the next
 * Process call. The action does not record whether the crossfade was already issued, so a state
 * that runs it on every update calls CrossfadeTo on every update.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Actions
{
    public class ActionCrossfadeToAnimation : FSMAction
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
        private float m_crossfadeTime;

        public float CrossfadeTime
        {
            get { return m_crossfadeTime; }
            set { m_crossfadeTime = value; }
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

        public ActionCrossfadeToAnimation(AnimationPlayer player, 
            String animationName, 
            float crossfadeTime, 
            float animationSpeed,
            LoopType loopType, 
            PlaybackType playType)
        {
            m_player = player;
            m_animationName = animationName;
            m_animationSpeed = animationSpeed;
            m_loopType = loopType;
            m_playType = playType;
            m_crossfadeTime = crossfadeTime;
        }
        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            // A null player makes the action do nothing instead of throwing, so a state can be
            // built before a player is assigned through Player.
            if (m_player == null)
                return;

            // The argument order is name, crossfade time, speed, loop, playback, which differs
            // from the constructor's order of crossfade time before speed only in the parameters'
            // names.
            m_player.CrossfadeTo(m_animationName, m_crossfadeTime, m_animationSpeed,m_loopType,m_playType);
        }
    }
}

/*
 * Starts the named animation on the player as a weighted blend each time Process runs, using the
 * stored weight, speed, loop type and playback type. This differs from the additive action only in
 * the blend type and in taking its weight from the Weight property instead of a fixed 1.0.
 * Settings changed through the properties apply on the next call. A null player makes the action
 * do nothing. Running the action on every update issues the blend on every update.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Actions
{
    public class ActionStartBlendedAnimation : FSMAction
    {
        private AnimationPlayer m_player;
        private float m_animationSpeed;
        private float m_weight;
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
	
        public float Weight
        {
	        get { return m_weight; }
	        set { m_weight = value; }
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

        /// <summary>
        /// The weight comes before the speed here, in the same order that StartBlendedAnimation
        /// receives them.
        /// </summary>
        public ActionStartBlendedAnimation(AnimationPlayer player, String animationName, float weight, float animationSpeed, LoopType loopType, PlaybackType playType)
        {
            m_player = player;
            m_animationName = animationName;
            m_animationSpeed = animationSpeed;
            m_loopType = loopType;
            m_playType = playType;
            m_weight = weight;
        }
        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            if (m_player == null)
                return;

            // BlendType.Weighted with m_weight, where the additive action uses BlendType.Additive
            // with 1.0.
            m_player.StartBlendedAnimation(m_animationName, m_weight, m_animationSpeed,m_loopType,m_playType,BlendType.Weighted);
        }
    }
}

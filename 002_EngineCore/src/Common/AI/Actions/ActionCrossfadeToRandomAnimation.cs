/*
 * Collects several crossfade choices and, on each Process call, picks one of them at random and
 * crossfades the player to it. Each choice is spread over five parallel lists. Both AddCrossfade
 * overloads append to all five lists and bump the counter, which keeps them the same length.
 * Process needs at least one AddCrossfade call beforehand, because the drawn index is used
 * directly on the lists.
 */
using System;
using System.Collections.Generic;

using EngineCore.Skinning;

namespace EngineCore.Common.AI.Actions
{
    public class ActionCrossfadeToRandomAnimation : FSMAction
    {
        private AnimationPlayer m_player;
        /// <summary>
        /// The lists are parallel: the same index in each list describes one crossfade.
        /// </summary>
        private List<String> m_animationNames;
        private List<float> m_animationSpeeds;
        private List<float> m_crossfadeTimes;
        private List<LoopType> m_loopTypes;
        private List<PlaybackType> m_playTypes;
        /// <summary>
        /// Equals the length of each list and is passed as the bound for the random index.
        /// </summary>
        private int m_animationsCount;

        public AnimationPlayer Player
        {
            get { return m_player; }
            set { m_player = value; }
        }

        public ActionCrossfadeToRandomAnimation(AnimationPlayer player)
        {
            m_player = player;
            m_playTypes = new List<PlaybackType>();
            m_loopTypes = new List<LoopType>();
            m_animationSpeeds = new List<float>();
            m_animationNames = new List<String>();
            m_crossfadeTimes = new List<float>();
            m_animationsCount = 0;
        }

        /// <summary>
        /// Short form that defaults the loop type to LoopType.None and the playback type to
        /// PlaybackType.Forward.
        /// </summary>
        public void AddCrossfade(String animationName,
            float crossfadeTime,
            float animationSpeed)
        {
            m_animationNames.Add(animationName);
            m_crossfadeTimes.Add(crossfadeTime);
            m_animationSpeeds.Add(animationSpeed);
            m_loopTypes.Add(LoopType.None);
            m_playTypes.Add(PlaybackType.Forward);
            ++m_animationsCount;
        }
        public void AddCrossfade(String animationName,
            float crossfadeTime,
            float animationSpeed,
            LoopType loopType,
            PlaybackType playType)
        {
            m_animationNames.Add(animationName);
            m_crossfadeTimes.Add(crossfadeTime);
            m_animationSpeeds.Add(animationSpeed);
            m_loopTypes.Add(loopType);
            m_playTypes.Add(playType);
            ++m_animationsCount;
        }

        public override void Process(float delta, IDictionary<String, Object> variables)
        {
            if (m_player == null)
                return;

            // A new choice is drawn on every call, so a state that runs this action each update
            // can switch animations every update.
            int n = EngineHelper.Random.Next(m_animationsCount);
            
            m_player.CrossfadeTo(m_animationNames[n], m_crossfadeTimes[n], m_animationSpeeds[n], m_loopTypes[n], m_playTypes[n]);
        }
    }
}

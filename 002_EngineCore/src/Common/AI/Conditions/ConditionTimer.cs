/*
 * Becomes true after a waiting time has passed, then draws a new wait and starts again. With one
 * time the wait is always that time. With a range, each wait is min plus a random fraction times
 * (max − min). Elapsed time grows only on calls that return false; the call that returns true
 * resets the elapsed time to zero without adding delta.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI.Conditions
{
    public class ConditionTimer : FSMCondition
    {
        private float m_timeMin;
        public float TimeMin
        {
            get { return m_timeMin; }
            set { m_timeMin = value; }
        }
        private float m_timeMax;
        public float TimeMax
        {
            get { return m_timeMax; }
            set { m_timeMax = value; }
        }
        private float m_currentTime;
        private float m_timeToWait;

        public ConditionTimer(float time)
        {
            m_timeMax = time;
            m_timeMin = time;
            m_timeToWait = time;
            m_currentTime = 0.0f;
        }

        public ConditionTimer(float minTime,float maxTime)
        {
            m_timeMax = maxTime;
            m_timeMin = minTime;
            // With min 2, max 4 and a fraction of 0.25, the wait is 2 + 0.25 × 2 = 2.5.
            m_timeToWait = m_timeMin+ (float)EngineHelper.Random.NextDouble() * (m_timeMax - m_timeMin);
            m_currentTime = 0.0f;
        }


        public override bool Check(float delta, IDictionary<String, Object> variables)
        {
            // Strictly greater: with a wait of 1 and delta 0.5, the first three calls return false
            // and the fourth returns true.
            if (m_currentTime > m_timeToWait)
            {
                // Changes to TimeMin or TimeMax take effect only here, when the next wait is
                // drawn, and not on the wait already running.
                m_timeToWait = m_timeMin + (float)EngineHelper.Random.NextDouble() * (m_timeMax - m_timeMin);
                m_currentTime = 0.0f;
                return true;
            }
            m_currentTime += delta;
            return false;
        }
    }
}

using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    /// <summary>
    /// Drives one entity's state machine. Entity scripts add the states (built from FSMState,
    /// FSMTransition and the actions and conditions) and the first state added is current until
    /// a transition fires; Variables is the blackboard shared by the actions, the conditions and
    /// the C# code (Common.Target, Common.Selected, Common.DeathPush, ...).
    /// </summary>
    public class FSM
    {
        private FSMState m_currentState;
        private Dictionary<String, Object> m_variables;

        public IDictionary<String, Object> Variables
        {
            get { return m_variables; }
        }

        /// <summary>
        /// State updated by the next Update; a script may set it to pick another first state.
        /// </summary>
        public FSMState CurrentState
        {
            get { return m_currentState; }
            set { m_currentState = value; }
        }

        public FSM()
        {
            m_currentState = null;
            m_variables = new Dictionary<String, Object>();
        }

        /// <summary>
        /// Adds a state; the first one added becomes the current state. Later states are reached
        /// through the transitions that point at them.
        /// </summary>
        public void AddState(FSMState state)
        {
            if (m_currentState == null)
            {
                m_currentState = state;
            }
        }

        /// <summary>
        /// Runs the current state's actions and transitions; the state a transition returns is
        /// current from the next frame on. Does nothing before a state is added.
        /// </summary>
        public void Update(float delta)
        {
            if (m_currentState == null)
            {
                return;
            }
            m_currentState = m_currentState.Update(delta, m_variables);
        }
    }
}

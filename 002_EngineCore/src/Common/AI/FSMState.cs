/*
 * A named state that owns a list of actions and a list of outgoing transitions. Update runs every
 * action in order, then asks each transition in list order and returns the first non-null state it
 * gets back. If none fires, Update returns the state itself, so the caller can always store the
 * result as its current state. Transitions after the one that fires are not asked in that update,
 * so conditions such as timers in those later transitions do not advance.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    public class FSMState
    {
        private String m_name;
        public String Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        private List<FSMAction> m_actions;
        /// <summary>
        /// The setter ignores its value; change the state through the returned list.
        /// </summary>
        public IList<FSMAction> Actions
        {
            get { return m_actions; }
            set { ; }//Do nothing read only
        }

        private List<IFSMTransition> m_transitions;
        public IList<IFSMTransition> Transitions
        {
            get { return m_transitions; }
            set { ; }//Do nothing read only
        }

        public FSMState(String name)
        {
            m_name = name;
            m_actions = new List<FSMAction>();
            m_transitions = new List<IFSMTransition>();

        }

        /// <summary>
        /// The elements of the array are copied into a new list, so later changes to the array do
        /// not affect the state.
        /// </summary>
        public FSMState(String name, FSMAction[] actions)
        {
            m_name = name;
            m_actions = new List<FSMAction>();
            m_actions.AddRange(actions);
            m_transitions = new List<IFSMTransition>();
            
        }

        public FSMState(String name, FSMAction[] actions, IFSMTransition[] transitions)
        {
            m_name = name;
            m_actions = new List<FSMAction>();
            m_actions.AddRange(actions);
             m_transitions = new List<IFSMTransition>();
             m_transitions.AddRange(transitions);
            
        }

        public FSMState Update(float delta, IDictionary<String, Object> variables)
        {
            // The counts are read once, so anything added to the lists during this update is only
            // seen on the next update.
            int nActions = m_actions.Count;
            int nTransitions = m_transitions.Count;
            for (int i = 0; i < nActions; ++i)
            {
                m_actions[i].Process(delta, variables);
            }
            for (int i = 0; i < nTransitions; ++i)
            {
                FSMState newState = m_transitions[i].Update(delta, variables);
                // The first non-null result wins, so the order of the transitions sets their
                // priority.
                if (newState != null)
                    return newState;
            }
            // Returning this, not null, means no transition fired.
            return this;
        }
    }
}

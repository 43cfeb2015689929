/*
 * A transition fires only if all of its conditions return true in the same update. It checks them
 * in order and stops at the first false, so later conditions are not called in that update. When
 * it fires, it runs its own actions and returns the target state. Otherwise it returns null, which
 * FSMState reads as this transition not firing. A transition with no conditions fires every time
 * it is asked.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    public class FSMTransition : IFSMTransition
    {
        private List<FSMAction> m_actions;
        public IList<FSMAction> Actions
        {
            get { return m_actions; }
            set { ; }//Do nothing read only
        }

        /// <summary>
        /// If the target is null, firing still runs the actions, but FSMState sees null and moves
        /// on as if nothing fired.
        /// </summary>
        private FSMState m_newState;
        
        private List<FSMCondition> m_conditions;
        public IList<FSMCondition> Conditions
        {
            get { return m_conditions; }
            set { ; }//Do nothing read only
        }

        /// <summary>
        /// The elements of both arrays are copied into new lists.
        /// </summary>
        public FSMTransition(FSMState newState, FSMAction[] actions, FSMCondition[] conditions)
        {
            m_newState = newState;
            m_actions = new List<FSMAction>();
            m_actions.AddRange(actions);
            m_conditions = new List<FSMCondition>();
            m_conditions.AddRange(conditions);
        }

        public FSMTransition(FSMState newState)
        {
            m_newState = newState;
            m_actions = new List<FSMAction>();
            m_conditions = new List<FSMCondition>();
        }
        public FSMTransition(FSMState newState, FSMAction[] actions)
        {
            m_newState = newState;
            m_actions = new List<FSMAction>();
            m_actions.AddRange(actions);
            m_conditions = new List<FSMCondition>();
        }

        public override FSMState Update(float delta, IDictionary<String, Object> variables)
        {
            int nConditions = m_conditions.Count;
            bool stay = false;
            for (int i = 0; i < nConditions; ++i)
            {
                // Stopping at the first false keeps later stateful conditions, such as timers,
                // from advancing in this update.
                if (m_conditions[i].Check(delta, variables) == false)
                {
                    stay = true;
                    break;
                }
            }

            if (stay)
                return null;

            // These actions run after the source state's own actions for the same update, because
            // FSMState runs its actions before it asks its transitions.
            int nActions = m_actions.Count;
            for (int i = 0; i < nActions; ++i)
            {
                m_actions[i].Process(delta, variables);
            }
            return m_newState;
        }
    }
}

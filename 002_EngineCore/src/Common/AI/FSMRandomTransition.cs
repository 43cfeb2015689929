/*
 * Each update picks one child transition at random and returns only that child's result. The other
 * children are not evaluated, so if the chosen child returns null the state stays, even when
 * another child would fire. At least one child is needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EngineCore.Common.AI
{
    public class FSMRandomTransition : IFSMTransition
    {
        private List<IFSMTransition> m_transitions;
        public IList<IFSMTransition> Transitions
        {
            get { return m_transitions; }
            // The setter ignores its value; add children through the list that the getter returns.
            set { ; }//Do nothing read only
        }

        public FSMRandomTransition()
        {
            m_transitions = new List<IFSMTransition>();
        }

        public override FSMState Update(float delta, IDictionary<String, Object> variables)
        {
            int n = EngineHelper.Random.Next(m_transitions.Count);
            return m_transitions[n].Update(delta, variables);
        }
    }
}

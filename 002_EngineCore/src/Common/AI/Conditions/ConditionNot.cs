/*
 * Negates the wrapped condition. The wrapped Check still runs, so a stateful condition such as
 * ConditionTimer still advances and resets inside it.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI.Conditions
{
    public class ConditionNot : FSMCondition
    {
        private FSMCondition m_condition;
        public FSMCondition Condition
        {
            get { return m_condition; }
            set { m_condition = value; }
        }

        public ConditionNot(FSMCondition condition)
        {
            m_condition = condition;
        }

        public override bool Check(float delta, IDictionary<String, Object> variables)
        {
            return !m_condition.Check(delta,variables);
        }
    }
}

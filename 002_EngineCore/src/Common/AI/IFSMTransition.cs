/*
 * The base for anything that can choose the next state: it returns the new state, or null to stay.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    public abstract class IFSMTransition
    {
        public abstract FSMState Update(float delta, IDictionary<String, Object> variables);
    }
}

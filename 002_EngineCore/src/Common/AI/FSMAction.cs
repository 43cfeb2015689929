/*
 * The base for steps that a state or transition runs, given the elapsed time and the shared
 * variables.
 */
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    public abstract class FSMAction
    {
        public abstract void Process(float delta, IDictionary<string, object> variables);
    }
}

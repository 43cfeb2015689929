/*
 * The base for transition tests that get the elapsed time and the shared variables and answer
 * whether to fire.
 */
using System;
using System.Collections.Generic;

namespace EngineCore.Common.AI
{
    public abstract class FSMCondition
    {
        public abstract bool Check(float delta, IDictionary<String, Object> variables);
    }
}

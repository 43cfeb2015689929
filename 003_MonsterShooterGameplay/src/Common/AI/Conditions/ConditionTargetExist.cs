using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Common.AI;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Conditions
{
    #region ConditionTargetExist

    public class ConditionTargetExist : FSMCondition
    {
        #region Public methods

        public override bool Check(float delta, IDictionary<string, object> variables)
        {
            object value = null;

            if (!variables.TryGetValue("Common.Target", out value))
                return false;

            // Targets that are other kinds of INode fail this cast and count as absent.
            EntityNode target = value as EntityNode;

            if (target == null)
                return false;

            if (target.Health <= 0.0f)
                return false;

            if (target.NeedToDelete)
                return false;

            return true;
        }

        #endregion
    }

    #endregion
}

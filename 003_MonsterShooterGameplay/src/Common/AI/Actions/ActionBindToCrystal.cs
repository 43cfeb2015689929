/*
 * Raises or lowers an attachment counter kept in the target entity's own FSM variables, then
 * records the bind state in this FSM's "Common.Bind". The target must be an EntityNode whose FSM
 * defines both "Common.AttachCount" and "Common.MaxAttach" as ints; otherwise nothing changes.
 */
using System;
using System.Collections.Generic;
using EngineCore.Common.AI;
using EngineCore.Common;
using EngineCore.Skinning;
using EngineCore.Scene;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionBindToCrystal : FSMAction
    {
        private EntityNode m_node;
        private bool m_bindAction;

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public ActionBindToCrystal(EntityNode node, bool bindAction)
        {
            m_node = node;
            m_bindAction = bindAction;
        }

        public override void Process(float delta, IDictionary<string, Object> variables)
        {
            if (m_node == null)
            {
                return;
            }

            if (!variables.ContainsKey("Common.Target"))
            {
                return;
            }

            EntityNode target = variables["Common.Target"] as EntityNode;
            if (target == null)
            {
                return;
            }

            if (!target.FSM.Variables.ContainsKey("Common.AttachCount"))
            {
                return;
            }

            if (!target.FSM.Variables.ContainsKey("Common.MaxAttach"))
            {
                return;
            }

            int attachCount = (int)target.FSM.Variables["Common.AttachCount"];
            // bindAction true adds one attacher, and false removes one.
            attachCount = m_bindAction ? attachCount + 1 : attachCount - 1;
            int maxAttach = (int)target.FSM.Variables["Common.MaxAttach"];

            // A change that would leave the range 0 to MaxAttach is dropped. Example: a count of 3
            // with MaxAttach 3 plus a bind gives 4, so the stored count stays at 3.
            if (attachCount >= 0 && attachCount <= maxAttach)
            {
                target.FSM.Variables["Common.AttachCount"] = attachCount;
            }

            // This is written even when the counter change above was rejected, so Common.Bind can
            // say bound while the target's count did not rise.
            variables["Common.Bind"] = m_bindAction;
        }
    }
}

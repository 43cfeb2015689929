using System.Collections.Generic;
using Microsoft.Xna;
using Microsoft.Xna.Framework;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionSearchForCrystals

    public class ActionSearchForCrystals : FSMAction
    {
        #region Variables

        EntityNode m_searcher;
        string m_entityID;
        

        #endregion

        #region Properties

        public EntityNode Searcher
        {
            get { return m_searcher; }
            set { m_searcher = value; }
        }

        public string EntityID
        {
            get { return m_entityID; }
            set { m_entityID = value; }
        }

        #endregion

        #region Constructor

        public ActionSearchForCrystals(EntityNode searcher, string id)
        {
            m_searcher = searcher;
            m_entityID = id;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            //on capture state we must ignore this action
            if(variables.ContainsKey("Common.Bind") && (bool)variables["Common.Bind"]) return;

            float radius = m_searcher.EntitySettings.SearchRadius1;
            List<INode> found = m_searcher.SceneGraph.FindInRadius(m_searcher, radius, m_searcher.GetNodeType());
            int count = found.Count;

            INode outNode = null;
            // Starting at the squared radius means only candidates strictly inside the radius can
            // win, and each winner lowers the bar. With radius 10, crystals met at 6 and then at 4
            // units leave the one at 4.
            float minLength = radius * radius;

            for (int i = 0; i < count; i++)
            {
                // Found nodes are treated as EntityNode; each must be one for the field reads
                // below.
                EntityNode node = found[i] as EntityNode;

                if (node.EntitySettingsID != m_entityID)
                    continue;

                if (node.Health <= 0.0f)
                    continue;

                //filter permanently bound crystals
                if (!node.FSM.Variables.ContainsKey("Common.AttachCount"))
                    continue;

                if (!node.FSM.Variables.ContainsKey("Common.MaxAttach"))
                    continue;


                // Both counters must be stored as ints, because these casts unbox them directly.
                int attachCount = (int)node.FSM.Variables["Common.AttachCount"];
                int maxAttach = (int)node.FSM.Variables["Common.MaxAttach"];

                if (attachCount >= maxAttach)
                    continue;

                Vector3 deltaPos = node.Position - m_searcher.Position;

                if (deltaPos.LengthSquared() >= minLength)
                    continue;

                outNode = node;
                minLength = deltaPos.LengthSquared();
            }

            // Always written, so a failed search clears any earlier target.
            variables["Common.Target"] = outNode;
        }

        #endregion
    }

    #endregion
}

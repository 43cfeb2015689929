using System.Collections.Generic;
using EngineCore.Common.AI;
using MonsterShooter.Gameplay.Entities.Upgrades;
using MonsterShooter.Gameplay.Scene.Nodes;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    #region ActionInitCrystal

    public class ActionInitCrystal : FSMAction
    {
        #region Variables

        EntityNode m_node;
        int m_capacity;

        #endregion

        #region Properties

        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        #endregion

        #region Constructor

        public ActionInitCrystal(EntityNode node, int capacity)
        {
            m_node = node;
            m_capacity = capacity;
        }

        #endregion

        #region Public methods

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (m_node == null)
                return;

            // AttachCount starts at zero and MaxAttach holds the capacity. A searcher treats the
            // crystal as free while AttachCount is below MaxAttach.
            variables["Common.AttachCount"] = 0;
            variables["Common.MaxAttach"] = m_capacity;

            //add bonuses to hp
            int hp = m_node.EntitySettings.Health1;

            if (GameConfig.CurrentConfig != null)
            {
                //crystal bonus
                EnergyCellUpgrade crystalUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<EnergyCellUpgrade>();

                // Affect receives the base Health1 and its result replaces it. Without a config or
                // an upgrade, the base value is used.
                if (crystalUpgrade != null)
                    hp = crystalUpgrade.Affect(m_node.EntitySettings.Health1);
            }

            m_node.Health = hp;
        }

        #endregion
    }

    #endregion
}

/*
 * Shows the turret weapon set that matches the turret upgrade level and publishes it to the FSM.
 * The constructor resolves five links and fetches the first TurretUpgrade from the current game
 * config. Each Process call hides every weapon and shows the current tier's one or two weapons. It
 * writes their links to "Common.CurrentWeaponLink1" and, for the two-weapon tier, to
 * "Common.CurrentWeaponLink2".
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using EngineCore.Scene.Nodes;
using Microsoft.Xna.Framework;
using MonsterShooter.Gameplay.Entities.Weapons;
using MonsterShooter.Gameplay.Entities.Upgrades;

namespace MonsterShooter.Gameplay.Common.AI.Actions
{
    public class ActionHumanTurretCheckWeapons : EngineCore.Common.AI.FSMAction
    {
        public EntityNode Node
        {
            get { return m_node; }
            set { m_node = value; }
        }

        public ActionHumanTurretCheckWeapons(EntityNode node, string link1, string link2_1, string link2_2, string link3, string link4)
        {
            m_node = node;
            m_link1 = node.FindLink(link1);
            m_link2_1 = node.FindLink(link2_1);
            m_link2_2 = node.FindLink(link2_2);
            m_link3 = node.FindLink(link3);
            m_link4 = node.FindLink(link4);

            if (GameConfig.CurrentConfig != null)
            {
                // The upgrade is fetched only once. If no config exists at construction, it stays
                // null and Process does nothing for the life of the action.
                m_turretUpgrade = GameConfig.CurrentConfig.GetFirstUpgradeByType<TurretUpgrade>();
            }
        }

        public override void Process(float delta, IDictionary<string, object> variables)
        {
            if (!m_node.Model.IsSkinned)
            {
                return;
            }

            if ( m_turretUpgrade == null )
            {
                return;
            }

            // Hiding every weapon first means only the chosen tier stays visible after a level
            // change.
            m_node.HideAllWeapons();
            // Only the two-weapon level sets a second link, so a stale one must not outlive it.
            variables.Remove("Common.CurrentWeaponLink2");

            // Tiers are tested in order, and the first threshold above CurrentLevel wins. With
            // WeaponsLevel1 2, WeaponsLevel2 4 and WeaponsLevel3 6, levels 0–1 use link1, 2–3 the
            // pair, 4–5 link3, and 6 or more link4.
            if ( m_turretUpgrade.CurrentLevel < m_turretUpgrade.WeaponsLevel1 )
            {
                m_node.SetWeaponVisibility(m_link1.LinkSettings.Name, true);
                variables["Common.CurrentWeaponLink1"] = m_link1;
            }
            else if ( m_turretUpgrade.CurrentLevel < m_turretUpgrade.WeaponsLevel2 )
            {
                m_node.SetWeaponVisibility(m_link2_1.LinkSettings.Name, true);
                m_node.SetWeaponVisibility(m_link2_2.LinkSettings.Name, true);
                variables["Common.CurrentWeaponLink1"] = m_link2_1;
                variables["Common.CurrentWeaponLink2"] = m_link2_2;
            }
            else if ( m_turretUpgrade.CurrentLevel < m_turretUpgrade.WeaponsLevel3 )
            {
                m_node.SetWeaponVisibility(m_link3.LinkSettings.Name, true);
                variables["Common.CurrentWeaponLink1"] = m_link3;
            }
            else
            {
                m_node.SetWeaponVisibility(m_link4.LinkSettings.Name, true);
                variables["Common.CurrentWeaponLink1"] = m_link4;
            }
        }

        private EntityNode m_node;
        private WeaponLink m_link1;
        private WeaponLink m_link2_1;
        private WeaponLink m_link2_2;
        private WeaponLink m_link3;
        private WeaponLink m_link4;
        private TurretUpgrade m_turretUpgrade;
    }
}

/*
 * Holds one difficulty setting read from XML and applies its health and damage multipliers to an
 * entity and its weapons.
 */
using System.Collections.Generic;
using MonsterShooter.Gameplay.Scene.Nodes;
using MonsterShooter.Gameplay.Entities.Weapons;
using System.Xml.Serialization;

namespace MonsterShooter.Gameplay.Entities
{
    public class DifficultyLevel
    {
        [XmlElement("NameID")]
        public string NameID{ get; set; }

        // Basic bonuses

        [XmlElement("HealthPercent")]
        public float HealthPercent{ get; set; }

        [XmlElement("DamagePercent")]
        public float DamagePercent { get; set; }

        [XmlElement("MoneyPercent")]
        public float MoneyPercent { get; set; }

        [XmlArray("StarsBonusPercent")]
        [XmlArrayItem("StarBonusPercent")]
        public List<float> StarsBonusPercent { get; set; }

        public void Affect(EntityNode entity)
        {
            entity.Health *= HealthPercent;
            // InitialHealth is set to the scaled value, so both fields hold the same number after
            // this call.
            entity.InitialHealth = entity.Health;

            foreach (WeaponLink link in entity.WeaponLinks)
            {
                // Damage is scaled on the result of Clone, and the link is then pointed at that
                // object rather than having its old settings written into.
                IWeaponSettings settings = link.WeaponSettings.Clone();
                
                // The cast truncates: Damage 25 with DamagePercent 1.5 gives 37.5, stored as 37.
                settings.Damage = (int)(settings.Damage * DamagePercent);

                link.WeaponSettings = settings;
            }
        }
    }
}

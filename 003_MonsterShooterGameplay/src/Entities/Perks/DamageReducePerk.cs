/*
 * A perk that writes its configured reduction into its entity's DamageResistance whenever Process
 * runs. Clone copies the reduction and then the shared perk fields from the base class.
 */
using System.Xml.Serialization;

using MonsterShooter.Gameplay.Entities.Weapons;

using Microsoft.Xna.Framework;

namespace MonsterShooter.Gameplay.Entities.Perks
{
    public class DamageReducePerk : IPerk
    {
        private float m_reductionPercent;

        [XmlElement("ReductionPercent")]
        public float ReductionPercent
        {
            get { return m_reductionPercent; }
            set { m_reductionPercent = value; }
        }

        public DamageReducePerk()
        {
            m_reductionPercent = 0.0f;
        }

        public override IPerk Clone(Game game)
        {
            DamageReducePerk clone = new DamageReducePerk();
            // The own field is copied first, and SetIPerkCommon then fills the entity, the effect
            // id and a cloned effect.
            clone.ReductionPercent = ReductionPercent;
            SetIPerkCommon(clone, game);
            return clone;
        }

        public override void Process()
        {
            // Entity must be set before Process runs, because a null Entity makes this line throw.
            Entity.DamageResistance = m_reductionPercent;
        }
    }
}

using System.Xml.Serialization;
using EngineCore.Common.AI;
using EngineCore.Rendering.Materials;
using EngineCore.Scene;
using EngineCore.Scene.Controllers;
using EngineCore.Scene.Nodes;
using System.ComponentModel;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
using Microsoft.Xna.Framework;
using JigLibX.Collision;
using JigLibX.Geometry;
using MonsterShooter.Gameplay.Common.Scripts;
using MonsterShooter.Gameplay.Entities.Perks;
using System;
using MonsterShooter.Gameplay.Entities;
using MonsterShooter.Gameplay.Entities.Weapons;
using System.IO;

namespace MonsterShooter.Gameplay.Scene.Nodes
{
    /// <summary>
    /// Weapon models, bullets and effects it creates are added to the same SceneGraph as separate
    /// nodes; the node keeps references only to some of them and releases those in
    /// ReleaseDamageEffects and Deinitialize.
    /// </summary>
    public class EntityNode : ModelNode
    {
        /// <summary>
        /// Resolved from EntitySettingsID during Initialize and never serialized; it stays null
        /// when the resource manager has no such ID, and Deinitialize sets it back to null.
        /// </summary>
        [XmlIgnore]
        [Category("Entity")]
        public EntitySettings EntitySettings;

        /// <summary>
        /// Facing in model space; GetDirection rotates it by the node orientation, so with the
        /// default +Z the entity faces wherever its orientation turns +Z.
        /// </summary>
        private Vector3 m_localDirection = Vector3.UnitZ;
        /// <summary>
        /// Created in OnNodePlaced only when the settings carry CharacterControllerSettings;
        /// DamageNode marks it dead and Deinitialize deletes its head node.
        /// </summary>
        private CharacterController m_characterController = null;

        private string m_entitySettingsID = null;
        /// <summary>
        /// Collision shape stored by the SetupCollision methods and consumed by InitPhysics; with
        /// no shape the node gets no RigidBodyController and therefore no OnCollision callbacks.
        /// </summary>
        private Primitive m_shape = null;
        /// <summary>
        /// Current hit points, seeded from EntitySettings.Health1; zero or below counts as dead in
        /// DamageNode, OnCollision and the neighbour searches.
        /// </summary>
        private float m_health = 0;
        private List<WeaponLink> m_weaponLinks = new List<WeaponLink>();
        private bool m_isInvulnerable = false;
        private SceneGraph m_sceneGraph = null;
        private Game m_game = null;
        private EntityScriptData m_scriptData = null;
        private FSM m_fsm = null;
        /// <summary>
        /// Active perks keyed by perk ID, so each ID can be present only once; DamageNode, Update
        /// and Render iterate over them.
        /// </summary>
        private Dictionary<string, IPerk> m_perks = new Dictionary<string, IPerk>();
        private Vector3 m_gammaMultiplier = Vector3.Zero;
        private float m_damageResistance = 0;
        /// <summary>
        /// Birth particle effect, kept so Deinitialize can stop its emission.
        /// </summary>
        private ParticleEmitterNode m_effectNode = null;
        /// <summary>
        /// Hit particle effect created on the first non-lethal hit and reused on later hits through
        /// Reset.
        /// </summary>
        private ParticleEmitterNode m_hitEffectNode = null;

        /// <summary>
        /// Damage-state effects created idle in OnNodePlaced; CheckDamage lets at most one of them
        /// emit at a time, chosen by remaining health.
        /// </summary>
        private ParticleEmitterNode m_lowDamageNode = null;
        private ParticleEmitterNode m_mediumDamageNode = null;
        private ParticleEmitterNode m_criticalDamageNode = null;

        /// <summary>
        /// Serialized with the node, but InitFromEntitySettings replaces it with a random value
        /// when the settings enable gamma.
        /// </summary>
        [XmlElement("GammaMultiplier")]
        public Vector3 GammaMultiplier
        {
            get
            {
                return m_gammaMultiplier;
            }
            set
            {
                m_gammaMultiplier = value;
            }
        }

        [XmlElement("LocalDirection")]
        [Category("Entity")]
        public Vector3 LocalDirection
        {
            get
            {
                return m_localDirection;
            }
            set
            {
                m_localDirection = value;
            }
        }

        /// <summary>
        /// Serialized key that Initialize uses to fetch EntitySettings; it is also matched against
        /// bullets' ExcludeDamageEntities and against enemy priority lists.
        /// </summary>
        [XmlElement("EntitySettingsID")]
        [Category("Entity")]
        public string EntitySettingsID
        {
            get
            {
                return m_entitySettingsID;
            }
            set
            {
                m_entitySettingsID = value;
            }
        }

        /// <summary>
        /// Replaced by a new FSM on every Initialize and nulled by Deinitialize.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public FSM FSM
        {
            get
            {
                return m_fsm;
            }
            set
            {
                m_fsm = value;
            }
        }

        /// <summary>
        /// The setter discards its value; the controller is only ever created in OnNodePlaced.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public CharacterController CharacterController
        {
            get
            {
                return m_characterController;
            }
            set
            {
            }
        }

        /// <summary>
        /// Fraction of incoming damage removed in DamageNode: damage 20 with resistance 0.25 lowers
        /// health by 15, and a resistance of 1 blocks all damage.
        /// </summary>
        [XmlIgnore]
        [Category("Entity")]
        public float DamageResistance
        {
            get
            {
                return m_damageResistance;
            }
            set
            {
                m_damageResistance = value;
            }
        }

        /// <summary>
        /// Writing this bypasses DamageNode, so no hit effects, death effects or death handling
        /// run.
        /// </summary>
        [XmlIgnore]
        [Category("Entity")]
        public float Health
        {
            get
            {
                return m_health;
            }
            set
            {
                m_health = value;
            }
        }

        [XmlIgnore]
        public float InitialHealth { get; set; }

        /// <summary>
        /// Returns the scene graph stored by Initialize; the setter discards the assigned value, as
        /// do the setters of Game and WeaponLinks.
        /// </summary>
        [XmlIgnore]
        [Browsable(false)]
        public SceneGraph SceneGraph
        {
            get
            {
                return m_sceneGraph;
            }
            set
            {
            }
        }

        [XmlIgnore]
        [Browsable(false)]
        public Game Game
        {
            get
            {
                return m_game;
            }
            set
            {
            }
        }

        [Browsable(false)]
        [XmlIgnore]
        public List<WeaponLink> WeaponLinks
        {
            get
            {
                return m_weaponLinks;
            }
            set
            {
            }
        }

        /// <summary>
        /// Seeded from the settings; while it is true, DamageNode ignores all damage, including
        /// damage from events.
        /// </summary>
        [XmlIgnore]
        public bool IsInvulnerable
        {
            get
            {
                return m_isInvulnerable;
            }
            set
            {
                m_isInvulnerable = value;
            }
        }

        /// <summary>
        /// The base class sees the event first, and a true result from it ends processing here. A
        /// TakeDamage payload must be a dictionary holding the sender node under "Node" and an int
        /// under "Damage"; a payload missing either key is reported as unhandled. The push
        /// direction is the flattened vector from this entity toward the sender, and the death push
        /// is 0.
        /// </summary>
        public override bool OnEvent(int type, object data)
        {
            if (base.OnEvent(type, data))
            {
                return true;
            }

            if (type == (int)Events.MonsterShooterGameEvents.TakeDamage)
            {
                Dictionary<string, object> package = data as Dictionary<string, object>;
                if (!package.ContainsKey("Node"))
                {
                    return false;
                }
                if (!package.ContainsKey("Damage"))
                {
                    return false;
                }

                Vector3 direction = ((INode)package["Node"]).Position - this.Position;
                direction.Y = 0;
                direction.Normalize();
                DamageNode((int)package["Damage"], 0, direction);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Collision callback registered by InitPhysics; skin2 is the other body, and its Tag
        /// identifies it. Bullets from the same army, bullets whose settings exclude this entity's
        /// settings ID, and bullets hitting a dead entity return false without damage; a hit on a
        /// live entity applies damage and returns true. Any contact with something other than a
        /// bullet returns true.
        /// </summary>
        public bool OnCollision(CollisionSkin skin1, CollisionSkin skin2)
        {
            Object tag = skin2.Tag;
            if (tag is BulletNode)
            {
                BulletNode bullet = tag as BulletNode;
                // don't collide with same entites
                if (bullet.Army == EntitySettings.Army)
                {
                    return false;
                }
                // bullets can exclude damage for entity
                if (bullet.BulletSettings.ExcludeDamageEntities != null)
                {
                    if (bullet.BulletSettings.ExcludeDamageEntities.Contains(EntitySettingsID))
                    {
                        return false;
                    }
                }

                if (m_health > 0)
                {
                    Vector3 direction = Vector3.Zero;
                    // The bullet's own heading, flattened, becomes the death push direction, so a
                    // kill pushes the body along the line of the shot.
                    bullet.GetDirection(out direction);
                    direction.Y = 0;
                    direction.Normalize();

                    DamageNode(bullet.Damage, bullet.DeathPush, direction);
                    return true;
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Shared damage path for events and bullets. Invulnerable or already dead entities are
        /// left untouched, so a second lethal hit does not replay death. Perks get a Process call
        /// before health drops. A surviving entity plays the hit sound and shows the hit effect. A
        /// killed entity loses its damage effects, plays the death sound and effect, and passes
        /// deathPush and direction to the FSM.
        /// </summary>
        private void DamageNode(int damage, float deathPush, Vector3 direction)
        {
            if (m_isInvulnerable)
            {
                return;
            }

            if (m_health <= 0)
            {
                return;
            }

            foreach (var perk in m_perks.Values)
            {
                perk.Process();
            }

            // Example: damage 10 at resistance 0.2 removes 8 points, so health 5 becomes -3 and
            // the death branch below runs.
            m_health -= damage * (1 - DamageResistance);
            if (m_health > 0)
            {
                EngineHelper.Create3DSound(EntitySettings.HitSoundID, Position, Game, SceneGraph);
                if (EntitySettings.HitEffectID != null)
                {
                    // The hit emitter is created once, bound to HitBone of the animation player,
                    // and kept under manual deletion control; later hits restart it with Reset
                    // instead of adding new nodes.
                    if (m_hitEffectNode == null)
                    {
                        m_hitEffectNode = new ParticleEmitterNode();
                        m_hitEffectNode.ManualDeletionControl = true;
                        m_hitEffectNode.ParticleSettingsID = EntitySettings.HitEffectID;
                        
                        m_hitEffectNode.Controller = new LinkToBoneController() { BoneName = EntitySettings.HitBone, Player = this.Model.AnimationPlayer };
                        m_hitEffectNode.Initialize(Game, SceneGraph);
                        
                        SceneGraph.AddNode(m_hitEffectNode);
                    }
                    else
                    {
                        m_hitEffectNode.Reset();
                    }
                }

                return;
            }

            // The damage-state emitters are detached and stopped before the death effects start,
            // so the damage-state visuals end with the death.
            ReleaseDamageEffects();

            if (m_health <= 0)
            {
                EngineHelper.Create3DSound(EntitySettings.DeathSoundID, Position, Game, SceneGraph);
                if (EntitySettings.DeathEffectID != null)
                {
                    // The death effect is a free node placed at the current position and not
                    // linked to the entity, so it stays where the entity died.
                    var node = new ParticleEmitterNode();
                    node.Position = this.Position;
                    node.ParticleSettingsID = EntitySettings.DeathEffectID;
                    node.Initialize(m_game, m_sceneGraph);
                    m_sceneGraph.AddNode(node);
                }

                // The death push values are only written for the state machine to read; this
                // method applies no impulse itself.
                m_fsm.Variables["Common.DeathPush"] = deathPush;
                m_fsm.Variables["Common.DeathPushDirection"] = direction;
                // Perks are deinitialized and dropped on death so Update and Render no longer
                // drive them.
                foreach (var perk in m_perks.Values)
                {
                    perk.Deinitialize();
                }

                m_perks.Clear(); // cleanup us

                if (m_characterController != null)
                {
                    m_characterController.IsCharacterDead = true;
                }
            }
        }

        public Vector3 DoPotentialMethod()
        {
            // Sums a pull toward nearby living entities. Each neighbour contributes
            // falloff * PotentialForce along the offset (node - this), with Y removed.
            var entities = SceneGraph.FindInRadius(this, EntitySettings.PotentialSearchRadius, "EntityNode");
            Vector3 result = Vector3.Zero;

            foreach (var entity in entities)
            {
                var node = entity as EntityNode;
                if (node.Health <= 0 || node.NeedToDelete)
                {
                    continue;
                }

                var offset = node.Position - Position;
                // The cutoff uses the neighbour's PotentialRadius, not this entity's, and compares
                // squared lengths that still include the height difference.
                var sqrRadius = node.EntitySettings.PotentialRadius * node.EntitySettings.PotentialRadius;

                if (offset.LengthSquared() > sqrRadius)
                {
                    continue;
                }

                Vector3 direction = offset;
                direction.Y = 0;

                // Strength falls off with squared distance: radius 4 and distance 2 give 1 - 4/16
                // = 0.75. The offset is not normalized, so with no height difference that
                // neighbour adds a vector of length 0.75 * 2 * PotentialForce.
                float strength = Math.Max(0, 1 - offset.LengthSquared() / sqrRadius);
                strength = Math.Min(strength, 1);

                result += direction * strength * node.EntitySettings.PotentialForce;
            }

            return result;
        }

        /// <summary>
        /// Returns the weapon settings of the first link whose settings name matches, or null; the
        /// search runs in the order InitFromEntitySettings added the links.
        /// </summary>
        public IWeaponSettings FindWeapon(string linkName)
        {
            foreach (WeaponLink link in m_weaponLinks)
            {
                if (link.LinkSettings.Name == linkName)
                {
                    return link.WeaponSettings;
                }
            }

            return null;
        }

        /// <summary>
        /// Same first-match lookup as FindWeapon, but it returns the whole link; most weapon
        /// methods below go through it and return without effect when it yields null.
        /// </summary>
        public WeaponLink FindLink(string linkName)
        {
            foreach (WeaponLink link in m_weaponLinks)
            {
                if (link.LinkSettings.Name == linkName)
                {
                    return link;
                }
            }

            return null;
        }

        /// <summary>
        /// Out-of-range indices, whether negative or past the end, give null instead of throwing.
        /// </summary>
        public WeaponLink GetLink(int index)
        {
            if (index >= m_weaponLinks.Count)
            {
                return null;
            }

            if (index < 0)
            {
                return null;
            }

            return m_weaponLinks[index];
        }

        /// <summary>
        /// Gives Vector3.Zero when the link is missing, the weapon is not ranged or the model is
        /// not skinned. A mounted weapon model reports its own node position; otherwise the socket
        /// bone's world position is used.
        /// </summary>
        public Vector3 GetWeaponPosition(string linkName)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return Vector3.Zero;
            }

            if (!(link.WeaponSettings is RangedWeaponSettings))
            {
                return Vector3.Zero;
            }
            
            if (!this.Model.IsSkinned)
            {
                return Vector3.Zero;
            }

            if (link.Node != null)
            {
                return link.Node.Position;
            }
            
            // Если ноды нет, то берем позицию транзформации кости (анимации)
            Matrix transform = EngineHelper.ZeroMatrix;
            this.Model.AnimationPlayer.GetWorldTransform(link.LinkSettings.SocketName, ref transform);
            return transform.Translation;
        }

        /// <summary>
        /// Unlike GetWeaponPosition, this always reads the entity's socket bone, even when a weapon
        /// model is mounted. The translation is cleared so the transform only rotates
        /// SocketLocalDirection. If what remains equals EngineHelper.ZeroMatrix, the socket lookup
        /// is treated as failed, logged and answered with Vector3.Zero. The result is neither
        /// flattened nor normalized.
        /// </summary>
        public Vector3 GetWeaponDirection(string linkName)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return Vector3.Zero;
            }

            if (!(link.WeaponSettings is RangedWeaponSettings))
            {
                return Vector3.Zero;
            }

            if (!this.Model.IsSkinned)
            {
                return Vector3.Zero;
            }

            Matrix transform = EngineHelper.ZeroMatrix;
            this.Model.AnimationPlayer.GetWorldTransform(link.LinkSettings.SocketName, ref transform);
            transform.Translation = Vector3.Zero;
            if (transform == EngineHelper.ZeroMatrix)
            {
                GameLog.WriteLine(LogLevel.Error, "Invalid socket transform");
                return Vector3.Zero;
            }

            return Vector3.Transform(link.LinkSettings.SocketLocalDirection, transform);
        }

        /// <summary>
        /// Ищет кость для выстрела. После чего создает пули и добавляет их в SceneGraph
        /// </summary>
        public void FireFromRangedWeapon(string linkName, float bulletOffset)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return;
            }

            if (!(link.WeaponSettings is RangedWeaponSettings))
            {
                return;
            }

            if (!this.Model.IsSkinned)
            {
                return;
            }

            var settings = link.WeaponSettings as RangedWeaponSettings;
            Matrix transform = EngineHelper.ZeroMatrix;
            // With a mounted weapon model, the muzzle is the weapon's FireSocket, put into world
            // space through the weapon node's global matrix; without a model, the shot leaves from
            // the entity's own socket bone.
            if (link.Node != null)
            {
                transform = link.Node.Model.GetSocketWorldTransform(link.Node.GlobalMatrix, settings.FireSocket);
            }
            else
            {
                this.Model.AnimationPlayer.GetWorldTransform(link.LinkSettings.SocketName, ref transform);
            }

            if (transform == EngineHelper.ZeroMatrix)
            {
                GameLog.WriteLine(LogLevel.Error, "Invalid socket transform");
                return;
            }

            // keep transform as rotation
            var firePosition = transform.Translation;
            transform.Translation = Vector3.Zero;

            // Each bullet draws its own random spread, so BulletsPerShoot of 5 gives five
            // independent directions from one muzzle, while the sound and effect below run once
            // per call.
            for (int i = 0; i < settings.BulletsPerShoot; ++i)
            {
                Vector3 normalizedDirection = Vector3.Transform(link.LinkSettings.SocketLocalDirection, transform);
                // The socket direction is flattened before the spread is applied, so the cone is
                // centred on a horizontal heading.
                normalizedDirection.Y = 0;
                normalizedDirection.Normalize();

                // aim stuff
                float aimFactor = (float)EngineHelper.Random.NextDouble();
                float radianAngle = (float)EngineHelper.Random.NextDouble() * MathHelper.Pi * 2.0f;
                // aimFactor in [0,1) maps linearly from +AimAngle down toward -AimAngle: AimAngle
                // 10 with aimFactor 0.25 gives -2.5 + 7.5 = 5 degrees, about 0.087 radians after
                // the next line.
                float actualAngle = -settings.AimAngle * aimFactor + settings.AimAngle * (1.0f - aimFactor);
                // get radians
                actualAngle = MathHelper.Pi * actualAngle / 180.0f;

                Matrix spinRotation = Matrix.CreateFromAxisAngle(normalizedDirection, radianAngle);
                // XNA applies the left matrix first, so the heading is tilted by the spread angle
                // around world Y and then spun by a random angle around the original heading. This
                // spreads bullets over a cone whose half-angle is the spread, and the final
                // direction may regain a vertical component.
                Matrix spreadRotation = Matrix.CreateRotationY(actualAngle) * spinRotation;

                normalizedDirection = Vector3.Transform(normalizedDirection, spreadRotation);

                // Fire
                Vector3 bulletPosition = firePosition + normalizedDirection * bulletOffset;
                // The bullet starts bulletOffset units out along its own spread direction, so an
                // offset of 0.5 spawns it half a unit ahead of the muzzle.
                Fire(ref normalizedDirection, ref bulletPosition, settings);
            }
            
            // effects and sound
            CreateEffectsAndSound(settings, link);
        }

        /// <summary>
        /// Sound is placed at the weapon model when one is mounted and at the entity otherwise. A
        /// looped effect is only switched on here. A one-shot effect is a new unserialized node
        /// that follows the weapon's fire socket or, without a weapon model, is placed once at the
        /// entity position and does not follow it.
        /// </summary>
        private void CreateEffectsAndSound(RangedWeaponSettings settings, WeaponLink link)
        {
            // sound and effects
            if (link.Node != null)
            {
                // rifle
                EngineHelper.Create3DSound(settings.FireSoundID, link.Node.Position, Game, SceneGraph);
            }
            else
            {
                // entity shooting
                EngineHelper.Create3DSound(settings.FireSoundID, Position, Game, SceneGraph);
            }

            if (settings.FireEffectID == null)
            {
                return;
            }

            if (settings.IsFireEffectLooped)
            {
                // LoopedFireEffectNode exists only when the link got a weapon model in
                // InitWeapons; a looped effect without a model leaves it null and shows nothing.
                if (link.LoopedFireEffectNode != null)
                {
                    link.LoopedFireEffectNode.NeedToEmit = true;
                }
            }
            else
            {
                ParticleEmitterNode node = new ParticleEmitterNode();
                node.ParticleSettingsID = settings.FireEffectID;
                if (link.Node != null)
                {
                    node.Controller = new LinkToSocketController()
                    {
                        LocalRotation = settings.FireEffectLocalRotation,
                        SocketName = settings.FireSocket,
                        Node = link.Node
                    };
                }
                else
                {
                    node.Position = Position;
                }

                node.NeedToSerialize = false;
                node.Initialize(m_game, m_sceneGraph);
                m_sceneGraph.AddNode(node);
            }
        }

        /// <summary>
        /// Only links with a mounted model are affected; this method never makes a weapon visible
        /// again.
        /// </summary>
        public void HideAllWeapons()
        {
            foreach (WeaponLink link in m_weaponLinks)
            {
                if (link.Node != null)
                {
                    link.Node.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Does nothing for an unknown link name or for a link without a weapon model.
        /// </summary>
        public void SetWeaponVisibility(string linkName, bool visible)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return;
            }

            if (link.Node == null)
            {
                return;
            }

            link.Node.IsVisible = visible;
        }

        /// <summary>
        /// Создание пули
        /// </summary>
        public void Fire(ref Vector3 direction, ref Vector3 position, RangedWeaponSettings weapon)
        {
            // The bullet copies the weapon's damage, damage radius and death push, and takes this
            // entity's army, which OnCollision compares to skip same-army hits. It is named after
            // this node, flagged as not serialized and added straight to the scene graph, so no
            // reference stays here.
            BulletNode node = new BulletNode();
            node.BulletSettings = weapon.BulletSettings;
            node.Name = this.Name + " bullet";
            node.Position = position;
            node.Army = EntitySettings.Army;
            node.Orient(direction);
            node.Damage = weapon.Damage;
            node.DamageRadius = weapon.DamageRadius;
            node.DeathPush = weapon.DeathPush;
            node.NeedToSerialize = false;
            node.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(node);
        }

        /// <summary>
        /// Picks a live, attackable entity of another army among EntityNodes within one of three
        /// configured search radii; an unhandled radius type leaves the radius at 0. A lower index
        /// in EnemyPriorityList means higher preference, and an entity not in the list ranks as
        /// int.MaxValue. The out value is null when nothing qualifies.
        /// </summary>
        public void FindClosestEntity(out EntityNode result, RadiusType radiusType)
        {
            float searchRadius = 0;
            switch (radiusType)
            {
                case RadiusType.SearchRadius1:
                    searchRadius = EntitySettings.SearchRadius1;
                    break;

                case RadiusType.SearchRadius2:
                    searchRadius = EntitySettings.SearchRadius2;
                    break;

                case RadiusType.SearchRadius3:
                    searchRadius = EntitySettings.SearchRadius3;
                    break;
            }

            var entities = m_sceneGraph.FindInRadius(this, searchRadius, this.GetNodeType());
            int count = entities.Count;
            result = null;
            for (int i = 0; i < count; ++i)
            {
                var node = entities[i] as EntityNode;
                if (node.EntitySettings.Army != this.EntitySettings.Army &&
                    !node.EntitySettings.NoAttack && node.Health > 0)
                {
                    // Queue
                    List<string> entityPriorityList = this.EntitySettings.EnemyPriorityList;
                    int candidatePriority = entityPriorityList != null ? entityPriorityList.IndexOf(node.EntitySettingsID) : int.MaxValue;
                    candidatePriority = candidatePriority == -1 ? int.MaxValue : candidatePriority; // not found, set maxvalue as es list
                    // Example with the list [A, B]: a current best A at index 0 is never replaced
                    // by a nearer B at index 1, and between two A entities the nearer one wins.
                    int bestPriority = entityPriorityList != null && result != null ? entityPriorityList.IndexOf(result.EntitySettingsID) : int.MaxValue;
                    bestPriority = bestPriority == -1 ? int.MaxValue : bestPriority;
                    // Priority is compared when the current best or the candidate is in the list,
                    // so a listed candidate replaces an unlisted best however near that one is.
                    // Between two unlisted entities plain distance decides.
                    bool validPriorities = bestPriority != int.MaxValue || candidatePriority != int.MaxValue;

                    // Distance
                    float candidateDistance = (node.Position - this.Position).LengthSquared();
                    // Distances stay squared because only their order matters; with no best yet,
                    // float.MaxValue lets the first candidate in.
                    float bestDistance = result != null ? (result.Position - this.Position).LengthSquared() : float.MaxValue;
                    if (validPriorities)
                    {
                        if (candidatePriority < bestPriority)
                        {
                            result = node;
                        }

                        if (candidatePriority == bestPriority && candidateDistance < bestDistance)
                        {
                            result = node;
                        }
                    }
                    else
                    {
                        if (candidateDistance < bestDistance)
                        {
                            result = node;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the nearest live, attackable member of this army within SearchRadius1, or null.
        /// minDistance starts at the squared radius, so a node returned by the search but lying
        /// farther than that radius is not taken, and ties keep the earlier entry.
        /// </summary>
        public EntityNode FindClosestAlly()
        {
            var radius = EntitySettings.SearchRadius1;

            var entities = m_sceneGraph.FindInRadius(this, radius, this.GetNodeType());
            int count = entities.Count;
            EntityNode result = null;
            float minDistance = radius * radius;
            for (int i = 0; i < count; ++i)
            {
                var node = entities[i] as EntityNode;
                if (node.EntitySettings.Army == this.EntitySettings.Army &&
                    !node.EntitySettings.NoAttack && node.Health > 0)
                {
                    float currDistance = (node.Position - this.Position).LengthSquared();
                    if (currDistance < minDistance)
                    {
                        result = node;
                        minDistance = currDistance;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets horizontal velocity to Speed along the facing from GetDirection, flattened and
        /// normalized. Example: heading (0, 5, 1) becomes (0, 0, 1); with Speed 6 and a vertical
        /// velocity of -2 the new velocity is (0, -2, 6), or (0, 0, 6) when ignoreGravity is true.
        /// It needs the RigidBodyController from InitPhysics; without one it only logs a warning.
        /// </summary>
        public void StartMove(bool ignoreGravity)
        {
            RigidBodyController controller = this.Controller as RigidBodyController;
            if (controller == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "Can't start turn node '" + Name + "', maybe you forget to set collision info?");
                return;
            }

            Vector3 direction = Vector3.Zero;
            this.GetDirection(out direction);
            direction.Y = 0;
            direction.Normalize();

            float y = ignoreGravity ? 0 : controller.RigidBody.Velocity.Y;
            float speed = EntitySettings.Speed;
            controller.RigidBody.Velocity = new Vector3(direction.X * speed, y, direction.Z * speed);
        }

        /// <summary>
        /// Same as the other overload but with an explicit heading; the vector is a by-value copy,
        /// so flattening it does not change the caller's direction.
        /// </summary>
        public void StartMove(Vector3 direction, bool ignoreGravity)
        {
            RigidBodyController controller = this.Controller as RigidBodyController;
            if (controller == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "Can't start turn node '" + Name + "', maybe you forget to set collision info?");
                return;
            }

            direction.Y = 0;
            direction.Normalize();

            float y = ignoreGravity ? 0 : controller.RigidBody.Velocity.Y;
            float speed = EntitySettings.Speed;
            controller.RigidBody.Velocity = new Vector3(direction.X * speed, y, direction.Z * speed);
        }

        /// <summary>
        /// Stops horizontal motion but keeps vertical velocity, so an airborne entity keeps
        /// falling.
        /// </summary>
        public void EndMove()
        {
            RigidBodyController controller = this.Controller as RigidBodyController;
            if (controller == null)
            {
                GameLog.WriteLine(LogLevel.Warning, "Can't start turn node '" + Name + "', maybe you forget to set collision info?");
                return;
            }

            float y = controller.RigidBody.Velocity.Y;
            controller.RigidBody.Velocity = new Vector3(0, y, 0);
        }

        /// <summary>
        /// The SetupCollision methods only store the shape, which takes effect when InitPhysics
        /// runs from OnNodePlaced. The rotation holds pitch in X, yaw in Y and roll in Z.
        /// </summary>
        public void SetupCollisionCapsule(float radius, float length, Vector3 rotation, Vector3 offsetPosition)
        {
            Matrix transform = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);
            m_shape = new Capsule(offsetPosition, transform, radius, length);
        }

        public void SetupCollisionSphere(float radius, Vector3 offsetPosition)
        {
            m_shape = new Sphere(offsetPosition, radius);
        }

        public void SetupCollisionBox(Vector3 extents, Vector3 offsetPosition)
        {
            // A JigLibX box is positioned by a corner, so subtracting half the extents centres it
            // on offsetPosition: extents (2, 4, 2) at offset (0, 2, 0) put the corner at (-1, 0,
            // -1).
            m_shape = new Box(offsetPosition - extents / 2.0f, Matrix.Identity, extents);
        }

        /// <summary>
        /// Without a shape, the entity gets no physics. The controller is kept from rotating, is
        /// offset by the shape's own position, and routes contacts to OnCollision; mass and
        /// immovability fall back to 1 and movable when settings are absent. It replaces any
        /// controller already on the node.
        /// </summary>
        private void InitPhysics()
        {
            if (m_shape == null)
            {
                return;
            }

            RigidBodyController controller = new RigidBodyController();
            controller.CollisionShape = m_shape;
            controller.CollisionCallback = OnCollision;
            controller.CanRotate = false;
            controller.OffsetPosition = m_shape.Transform.Position;
            controller.Mass = EntitySettings != null ? EntitySettings.Mass : 1.0f;
            controller.Immovable = EntitySettings != null ? EntitySettings.Immovable : false;

            // create rigidbody
            controller.Initialize(m_game, this);
            controller.RigidBody.ApplyGravity = !EntitySettings.IgnoreGravity;

            // register controller
            Controller = controller;
        }

        /// <summary>
        /// Adding the same ID a second time is ignored with a warning, so perks do not stack. The
        /// perk is fetched from the resource manager and bound to this entity before Initialize.
        /// From then on it is driven by Update, Render and DamageNode until RemovePerk, death or
        /// Deinitialize.
        /// </summary>
        public void AddPerk(string perkID)
        {
            IPerk perk = null;
            if (m_perks.TryGetValue(perkID, out perk))
            {
                GameLog.WriteLine(LogLevel.Warning, "EntityNode.AddPerk: Entity already has perk with id '" + perkID + "', ignoring.");
                return;
            }

            perk = (IPerk)m_sceneGraph.ResourceManager.GetObject(perkID, "Perk");
            perk.Entity = this;
            perk.Initialize(m_game, m_sceneGraph.ResourceManager);

            m_perks[perkID] = perk;
        }

        /// <summary>
        /// Deinitializes the perk before removing it; an unknown ID only logs a warning.
        /// </summary>
        public void RemovePerk(string perkID)
        {
            IPerk perk = null;
            if (!m_perks.TryGetValue(perkID, out perk))
            {
                GameLog.WriteLine(LogLevel.Warning, "EntityNode.RemovePerk: Can't find perk with id '" + perkID + "'");
                return;
            }

            perk.Deinitialize();
            m_perks.Remove(perkID);
        }

        public bool HasPerk(string perkID)
        {
            return m_perks.ContainsKey(perkID);
        }

        /// <summary>
        /// Runs after Initialize, which must already have built the weapon links and the model that
        /// InitWeapons reads. Weapons and physics are set up before the settings check. The
        /// settings-driven steps then follow in order: character controller, birth sound, birth
        /// particle and game effects, and the three idle damage-state emitters.
        /// </summary>
        public override void OnNodePlaced()
        {
            InitWeapons();
            InitPhysics();

            // Missing settings leave only the error model that Initialize set.
            if (EntitySettings == null)
            {
                return;
            }

            if (EntitySettings.CharacterControllerSettings != null)
            {
                m_characterController = new CharacterController(this);
            }

            EngineHelper.Create3DSound(EntitySettings.BornSoundID, Position, Game, SceneGraph);

            // Effect
            CreateBornParticleEffect();

            // Game effect
            CreateBornGameEffect();

            // damage effects
            var settings = this.EntitySettings;
            m_lowDamageNode = this.CreateDamageEffect(settings.LowDamageParticleEffectID, settings.DamageParticleEffectBoneName);
            m_mediumDamageNode = CreateDamageEffect(settings.MediumDamageParticleEffectID, settings.DamageParticleEffectBoneName);
            m_criticalDamageNode = CreateDamageEffect(settings.CriticalDamageParticleEffectID, settings.DamageParticleEffectBoneName);
        }

        /// <summary>
        /// Returns null for a null ID, and in that case CheckDamage does nothing unless all three
        /// effects exist. The emitter follows the named bone, or the node itself when no bone is
        /// given, without copying orientation. It starts with emission off and stays under manual
        /// deletion control until ReleaseDamageEffects hands it back.
        /// </summary>
        private ParticleEmitterNode CreateDamageEffect(string id, string boneName)
        {
            if (id == null)
            {
                return null;
            }

            var result = new ParticleEmitterNode();
            result.ParticleSettingsID = id;
            if (boneName != null)
            {
                result.Controller = new LinkToBoneController()
                {
                    BoneName = boneName,
                    Player = Model.AnimationPlayer,
                    SaveOrientation = false
                };
            }
            else
            {
                result.Controller = new LinkToNodeController()
                {
                    NodeToLink = this,
                    SaveOrientation = false
                };
            }

            result.Position = this.Position;
            result.ManualDeletionControl = true;
            result.NeedToEmit = false;
            result.NeedToSerialize = false;

            result.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(result);

            return result;
        }

        /// <summary>
        /// Adds a game effect node that follows the entity at its configured scale; no reference is
        /// kept, so Deinitialize does not touch it.
        /// </summary>
        private void CreateBornGameEffect()
        {
            if (EntitySettings.BornGameEffectID == null)
            {
                return;
            }

            var node = new EffectNode();
            node.GameEffectID = EntitySettings.BornGameEffectID;
            node.Controller = new LinkToNodeController() { NodeToLink = this };
            node.Position = this.Position;
            node.NeedToSerialize = false;
            node.ScaleVector = EntitySettings.BornGameEffectScale;
            node.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(node);
        }

        /// <summary>
        /// The birth emitter follows the named bone when one is configured, otherwise the node, and
        /// starts emitting at once; unlike the damage emitters, it is not put under manual deletion
        /// control.
        /// </summary>
        private void CreateBornParticleEffect()
        {
            if (EntitySettings.BornParticleEffectID == null)
            {
                return;
            }

            m_effectNode = new ParticleEmitterNode();
            m_effectNode.ParticleSettingsID = EntitySettings.BornParticleEffectID;
            if (EntitySettings.BornParticleEffectBoneName != null)
            {
                m_effectNode.Controller = new LinkToBoneController()
                {
                    Player = this.Model.AnimationPlayer,
                    BoneName = EntitySettings.BornParticleEffectBoneName
                };
            }
            else
            {
                m_effectNode.Controller = new LinkToNodeController()
                {
                    NodeToLink = this
                };
            }

            m_effectNode.Position = this.Position;
            m_effectNode.NeedToEmit = true;
            m_effectNode.NeedToSerialize = false;
            m_effectNode.Initialize(m_game, m_sceneGraph);
            m_sceneGraph.AddNode(m_effectNode);
        }

#region INode Members
        /// <summary>
        /// Rotates LocalDirection by the node's orientation into world space; the result is not
        /// flattened, so StartMove and the other callers zero Y themselves.
        /// </summary>
        public override void GetDirection(out Vector3 result)
        {
            Vector3.Transform(ref m_localDirection, ref m_orientation, out result);
        }

        /// <summary>
        /// FindClosestEntity and FindClosestAlly search by this type name, which is why their
        /// results are cast to EntityNode.
        /// </summary>
        public override string GetNodeType()
        {
            return "EntityNode";
        }

        /// <summary>
        /// Requires Initialize to have run, because it reads the FSM created there. When the FSM
        /// recorded a support perk given to other entities under ActionSupport.Nodes and
        /// ActionSupport.PerkID, that perk is taken back from each of those entities that is not
        /// marked for deletion and still holds it, and the list is emptied.
        /// </summary>
        public override void Deinitialize(Game game)
        {
            // CleanUp FSM
            if (this.m_fsm.Variables.ContainsKey("ActionSupport.Nodes") && 
                this.m_fsm.Variables.ContainsKey("ActionSupport.PerkID"))
            {
                var nodesToRestore = (List<EntityNode>)m_fsm.Variables["ActionSupport.Nodes"];
                var perkID = (string)m_fsm.Variables["ActionSupport.PerkID"];

                foreach (var node in nodesToRestore)
                {
                    if (node.NeedToDelete || !node.HasPerk(perkID))
                    {
                        continue;
                    }

                    node.RemovePerk(perkID);
                }

                nodesToRestore.Clear();
            }

            // References are cleared before the child nodes are released. The character
            // controller's head node is marked for deletion, the birth emitter only stops
            // emitting, and the hit emitter is both stopped and marked for deletion.
            m_shape = null;
            m_scriptData = null;
            m_sceneGraph = null;
            m_game = null;
            EntitySettings = null;
            m_fsm = null;
            if (m_characterController != null)
            {
                m_characterController.HeadNode.NeedToDelete = true;
                m_characterController = null;
            }

            if (m_effectNode != null)
            {
                m_effectNode.NeedToEmit = false;
                m_effectNode = null;
            }

            if (m_hitEffectNode != null)
            {
                m_hitEffectNode.NeedToEmit = false;
                m_hitEffectNode.NeedToDelete = true;
                m_hitEffectNode = null;
            }

            // Damage effects of an entity removed alive are released as on death.
            ReleaseDamageEffects();

            // Cleanup weapons
            foreach (WeaponLink link in m_weaponLinks)
            {
                link.Deinitialize();
            }

            m_weaponLinks.Clear();

            // cleanup perks
            foreach (var perk in m_perks.Values)
            {
                perk.Deinitialize();
            }

            m_perks.Clear();
            base.Deinitialize(game);
        }

        /// <summary>
        /// Each emitter is detached from the entity, stopped, handed back from manual deletion
        /// control, and has its field cleared. A second call, such as the one in Deinitialize after
        /// a death, finds nothing left to release, and CheckDamage stops touching the emitters.
        /// </summary>
        private void ReleaseDamageEffects()
        {
            if (m_lowDamageNode != null)
            {
                m_lowDamageNode.Controller = null;
                m_lowDamageNode.ManualDeletionControl = false;
                m_lowDamageNode.NeedToEmit = false;

                m_lowDamageNode = null;
            }

            if (m_mediumDamageNode != null)
            {
                m_mediumDamageNode.Controller = null;
                m_mediumDamageNode.ManualDeletionControl = false;
                m_mediumDamageNode.NeedToEmit = false;

                m_mediumDamageNode = null;
            }

            if (m_criticalDamageNode != null)
            {
                m_criticalDamageNode.Controller = null;
                m_criticalDamageNode.ManualDeletionControl = false;
                m_criticalDamageNode.NeedToEmit = false;

                m_criticalDamageNode = null;
            }
        }

        /// <summary>
        /// Only skinned models get weapons. A link whose weapon has a non-empty ModelID gets a
        /// ModelNode bound to the socket bone and added to the scene; other links keep a null Node
        /// and fire from the entity's own socket. Ranged weapons with looped fire effects also get
        /// an idle emitter bound to the weapon's fire socket.
        /// </summary>
        private void InitWeapons()
        {
            if (!Model.IsSkinned)
            {
                return;
            }

            foreach (WeaponLink link in m_weaponLinks)
            {
                if (link.WeaponSettings != null && link.WeaponSettings.ModelID != null && link.WeaponSettings.ModelID.Length > 0)
                {
                    link.Node = new ModelNode();
                    link.Node.Controller = new LinkToBoneController() { BoneName = link.LinkSettings.SocketName, Player = this.Model.AnimationPlayer };
                    link.Node.ModelID = link.WeaponSettings.ModelID;
                    link.Node.MaterialName = link.WeaponSettings.MaterialName;
                    link.Node.Initialize(m_game, m_sceneGraph);
                    link.Node.NeedToSerialize = false;
                    m_sceneGraph.AddNode(link.Node);

                    // looped effect
                    RangedWeaponSettings settings = link.WeaponSettings as RangedWeaponSettings;
                    if (settings != null && settings.IsFireEffectLooped)
                    {
                        link.LoopedFireEffectNode = new ParticleEmitterNode();
                        link.LoopedFireEffectNode.ParticleSettingsID = settings.FireEffectID;
                        link.LoopedFireEffectNode.ManualDeletionControl = true;
                        link.LoopedFireEffectNode.Controller = new LinkToSocketController()
                        {
                            LocalRotation = settings.FireEffectLocalRotation,
                            Node = link.Node,
                            SocketName = settings.FireSocket
                        };
                        
                        link.LoopedFireEffectNode.Initialize(m_game, m_sceneGraph);
                        link.LoopedFireEffectNode.NeedToEmit = false;
                        
                        m_sceneGraph.AddNode(link.LoopedFireEffectNode);
                    }
                }
            }
        }

        /// <summary>
        /// Turns each mounted weapon that has a collision shape into a free rigid body that can
        /// rotate, replacing its bone link so it stops following the skeleton. Weapons that were
        /// already dropped are skipped, and the links stay in the list, so FindLink still finds
        /// dropped weapons.
        /// </summary>
        public void DropWeapons()
        {
            foreach (WeaponLink link in m_weaponLinks)
            {
                if (link.Node != null &&
                    !(link.Node.Controller is RigidBodyController) &&
                    link.Shape != null)
                {
                    link.Node.Controller = new RigidBodyController()
                    {
                        CanRotate = true,
                        CollisionShape = link.Shape,
                        OffsetPosition = link.Shape.Transform.Position
                    };

                    link.Node.Controller.Initialize(m_game, link.Node);
                }
            }
        }

        /// <summary>
        /// Drops one weapon by link name under the same conditions as DropWeapons.
        /// </summary>
        public void DropWeapon(string linkName)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return;
            }

            if (link.Node == null)
            {
                return;
            }
            
            if (link.Node.Controller is RigidBodyController)
            {
                return;
            }
            
            if (link.Shape == null)
            {
                return;
            }

            link.Node.Controller = new RigidBodyController()
            {
                CanRotate = true,
                CollisionShape = link.Shape,
                OffsetPosition = link.Shape.Transform.Position
            };

            link.Node.Controller.Initialize(m_game, link.Node);
        }

        public void RemoveWeapon(string linkName)
        {
            var link = FindLink(linkName);
            if (link == null)
            {
                return;
            }

            if (link.Node == null)
            {
                return;
            }

            // A weapon that was already dropped is not removed; removal needs no shape.
            if (link.Node.Controller is RigidBodyController)
            {
                return;
            }

            link.Deinitialize();
            m_weaponLinks.Remove(link);
        }

        /// <summary>
        /// Unlike RemoveWeapon, this also releases links whose weapons were dropped or never had a
        /// model.
        /// </summary>
        public void RemoveWeapons()
        {
            foreach (WeaponLink link in m_weaponLinks)
            {
                link.Deinitialize();
            }

            m_weaponLinks.Clear();
        }

        /// <summary>
        /// Called from Initialize only when settings were found. Weapon links are appended from the
        /// settings, and a material missing from the material manager falls back to the error
        /// material. Scale is a random lerp between MinScale and MaxScale, health starts at
        /// Health1, the gamma tint is drawn at random when enabled, and a missing model falls back
        /// to the error model.
        /// </summary>
        private void InitFromEntitySettings()
        {
            foreach (WeaponLinkSettings link in EntitySettings.WeaponLinks)
            {
                WeaponLink weaponLink = new WeaponLink();
                weaponLink.LinkSettings = link;
                weaponLink.Initialize(m_sceneGraph.ResourceManager);

                m_weaponLinks.Add(weaponLink);
            }

            MaterialName = EntitySettings.MaterialName;
            m_material = m_sceneGraph.MaterialManager.GetMaterialByName(m_materialName);
            if (m_material == null)
            {
                GameLog.WriteLine(LogLevel.Error, "Node '" + m_nodeName + "' -- missing material with name '" + m_materialName + "'");
                m_material = Config.ErrorModelMaterial;
            }

            SetScale(EngineHelper.GetRandomLerpedVector(EntitySettings.MinScale, EntitySettings.MaxScale));

            
            m_isInvulnerable = EntitySettings.IsInvulnerable;
            m_health = EntitySettings.Health1;

            if (EntitySettings.UseGamma)
            {
                m_gammaMultiplier = EngineHelper.GetRandomVector(EntitySettings.MinGammaMultiplier, EntitySettings.MaxGammaMultiplier);
            }

            Model model = (Model)m_sceneGraph.ResourceManager.GetObject(EntitySettings.ModelID, "Model");
            if (model != null)
            {
                Model = new GameModel(model);
            }
            else
            {
                Model = new GameModel(Config.ErrorModel);
            }
            
            // Init script
            ScriptController controller = EngineHelper.FindGameComponent<ScriptController>(m_game);
            if (controller != null)
            {
                // A script is loaded only when a ScriptController component exists; its path is
                // ScriptPath taken under the content root directory.
                m_scriptData = controller.LoadScript(this, Path.Combine(m_game.Content.RootDirectory, EntitySettings.ScriptPath));
            }
        }

        /// <summary>
        /// Creates a fresh FSM, stores the game and scene graph, and resolves the settings. It then
        /// initializes any controller already assigned to the node and runs the script's init
        /// function, logging any exception instead of letting it escape. The script init therefore
        /// sees health, weapon links and model already set, but not the weapon models or physics
        /// that OnNodePlaced adds later.
        /// </summary>
        public override void Initialize(Game game, SceneGraph sceneGraph)
        {
            m_fsm = new FSM();

            m_sceneGraph = sceneGraph;
            m_game = game;
            EntitySettings = (EntitySettings)sceneGraph.ResourceManager.GetObject(m_entitySettingsID, "EntitySettings");
            // Missing settings fall back to the error model, and EntitySettings stays null;
            // OnNodePlaced and Render then skip what the settings drive.
            if (EntitySettings == null)
            {
                GameLog.WriteLine(LogLevel.Error, "Can't load entity settings with id '" + m_entitySettingsID + "'");
                Model = new GameModel(Config.ErrorModel);
                Material = Config.ErrorModelMaterial;
            }
            else
            {
                InitFromEntitySettings();
            }

            if (m_controller != null)
            {
                m_controller.Initialize(game, this);
            }

            if (m_scriptData != null)
            {
                // call script
                try
                {
                    m_scriptData.InitFunc.Call();
                }
                catch (Exception e)
                {
                    GameLog.WriteLine(LogLevel.Error, e.ToString());
                }
            }
        }
        /// <summary>
        /// Shows one damage-state effect chosen by the ratio of current health to Health1, and only
        /// when all three emitters exist. Example: Health1 200 and health 80 give 0.4, so only the
        /// medium effect emits; at 0.75 or above, none does. All three are switched off first so
        /// that at most one stays on.
        /// </summary>
        private void CheckDamage()
        {
            if (m_lowDamageNode == null)
            {
                return;
            }

            if (m_mediumDamageNode == null)
            {
                return;
            }

            if (m_criticalDamageNode == null)
            {
                return;
            }

            var healthFraction = this.Health / this.EntitySettings.Health1;
            m_lowDamageNode.NeedToEmit = false;
            m_mediumDamageNode.NeedToEmit = false;
            m_criticalDamageNode.NeedToEmit = false;

            if (healthFraction < 0.25f)
            {
                m_criticalDamageNode.NeedToEmit = true;
                return;
            }

            if (healthFraction < 0.5f)
            {
                m_mediumDamageNode.NeedToEmit = true;
                return;
            }

            if (healthFraction < 0.75f)
            {
                m_lowDamageNode.NeedToEmit = true;
                return;
            }
        }


        /// <summary>
        /// Runs first in Update, so a looped fire effect keeps emitting only while
        /// CreateEffectsAndSound switches it back on, that is, only while the entity fires on
        /// consecutive frames.
        /// </summary>
        private void ResetLoopedEffectsEmit()
        {
            int count = m_weaponLinks.Count;
            for (int i = 0; i < count; ++i)
            {
                if (m_weaponLinks[i].LoopedFireEffectNode != null)
                {
                    m_weaponLinks[i].LoopedFireEffectNode.NeedToEmit = false;
                }
            }
        }

        /// <summary>
        /// Looped effects are reset and damage effects refreshed before the FSM and perks run, so
        /// firing during this frame's FSM update turns the looped effect back on. The FSM and perks
        /// run only outside editor mode, and the character controller updates after the base node.
        /// </summary>
        public override void Update(float delta, bool editorMode)
        {
            ResetLoopedEffectsEmit();
            CheckDamage();
            if (!editorMode)
            {
                m_fsm.Update(delta);
                foreach (var perk in m_perks.Values)
                {
                    perk.Update(delta);
                }
            }
            base.Update(delta, editorMode);
            if (m_characterController != null)
            {
                m_characterController.Update(delta);
            }
        }

        /// <summary>
        /// The ambient tint is applied only around base.Render, and the original colour is restored
        /// afterwards, so the material's ambient is unchanged once this node has drawn. Perks draw
        /// after the model.
        /// </summary>
        public override void Render(EngineCore.Common.Cameras.IGameCamera camera)
        {
            Color originalAmbient = Material.GlobalAmbient;
            if (EntitySettings != null && EntitySettings.UseGamma)
            {
                Material.GlobalAmbient = EngineHelper.MultiplyColor(Material.GlobalAmbient, m_gammaMultiplier);                
            }

            base.Render(camera);

            if (EntitySettings != null && EntitySettings.UseGamma)
            {
                Material.GlobalAmbient = originalAmbient;
            }

            foreach (var perk in m_perks.Values)
            {
                perk.Draw(camera);
            }
        }
#endregion
    }
}

/*
 * Runtime pairing of a weapon with its mount on an entity. LinkSettings, read from XML, names the
 * weapon settings id and socket, and Initialize resolves that id through the ResourceManager. The
 * SetupCollision methods each replace Shape with a JigLibX primitive placed at an offset. Node and
 * LoopedFireEffectNode hold scene nodes, and Deinitialize drops every reference and flags those
 * nodes for deletion.
 */
using System.Xml.Serialization;

using JigLibX.Geometry;

using Microsoft.Xna.Framework;

using EngineCore.Common.Resources;

using System.ComponentModel;

using EngineCore.Scene.Nodes;

namespace MonsterShooter.Gameplay.Entities.Weapons
{
    public class WeaponLink
    {
        [XmlIgnore]
        public IWeaponSettings WeaponSettings
        {
            get;
            set;
        }


        [XmlIgnore]
        public Primitive Shape
        {
            get;
            set;
        }


        [XmlIgnore]
        public ModelNode Node 
        {
            get; 
            set; 
        }

        [XmlIgnore]
        public ParticleEmitterNode LoopedFireEffectNode
        {
            get;
            set;
        }
        


        [XmlIgnore]
        public WeaponLinkSettings LinkSettings
        {
            get;
            set;
        }


        public void SetupCollisionCapsule(float radius, float length, Vector3 rotation, Vector3 offsetPosition)
        {
            // Yaw comes from rotation.Y, pitch from rotation.X and roll from rotation.Z, all in
            // radians as XNA expects.
            Matrix mRotation = Matrix.CreateFromYawPitchRoll(rotation.Y, rotation.X, rotation.Z);

            Shape = new Capsule(offsetPosition, mRotation, radius, length);
        }


        public void SetupCollisionSphere(float radius, Vector3 offsetPosition)
        {
            Shape = new Sphere(offsetPosition, radius);
        }


        public void SetupCollisionBox(Vector3 extents, Vector3 offsetPosition)
        {
            // Box is positioned by its corner, so subtracting half the extents centres it on
            // offsetPosition. For example, extents (2,4,2) at the origin put the corner at
            // (-1,-2,-1).
            Shape = new Box(offsetPosition - extents / 2.0f, Matrix.Identity, extents);
        }


        public void Initialize(EngineCore.Common.Resources.ResourceManager resourceManager)
        {
            // LinkSettings must be set first, or this line throws. An object of another type makes
            // the cast throw, while a missing object only logs below and leaves WeaponSettings
            // null for callers to check.
            WeaponSettings = (IWeaponSettings)resourceManager.GetObject(LinkSettings.WeaponSettingsID, "WeaponSettings");

            if (WeaponSettings == null)
            {
                EngineCore.Common.GameLog.WriteLine(EngineCore.Common.LogLevel.WARNING, "Can't load WeaponSettings with id '" + LinkSettings.WeaponSettingsID + "'");
            }
        }


        public void Deinitialize()
        {
            LinkSettings = null;

            WeaponSettings = null;
            Shape = null;

            if (Node != null)
            {
                Node.NeedToDelete = true;
                Node = null;
            }

            if (LoopedFireEffectNode != null)
            {
                // The emitter is switched to manual deletion, flagged for deletion and stopped
                // before the reference is dropped.
                LoopedFireEffectNode.ManualDeletionControl = true;
                LoopedFireEffectNode.NeedToDelete = true;
                LoopedFireEffectNode.NeedToEmit = false;
                LoopedFireEffectNode = null;
            }
        }
    }

    
    /// <summary>
    /// The XML part of a link, one per Link element in EntitySettings.WeaponLinks. Its converter
    /// lets a PropertyGrid expand it.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class WeaponLinkSettings
    {
        [XmlElement("Name")]
        public string Name;
        [XmlElement("WeaponSettingsID")]
        public string WeaponSettingsID;
        [XmlElement("SocketName")]
        public string SocketName;
        [XmlElement("SocketLocalDirection")]
        public Vector3 SocketLocalDirection;
    }
}

/*
 * Holds particle-effect parameters as XML elements for XmlSerializer, and
 * ParticleSettingsCollection groups an array of them with a shared Scale. ParticleEmitter reads
 * the spawn interval, randomness, window and MaxParticles fields. The Shader is not serialized and
 * must be assigned in code after loading.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using EngineCore.Common;
namespace EngineCore.Rendering.Particles
{
    public class ParticleSettings
    {
        [XmlElement("IsOneShot")]
        public bool IsOneShot;

        [XmlElement("SpawnInterval")]
        public float SpawnInterval;

        [XmlElement("SpawnIntervalRandomness")]
        public float SpawnIntervalRandomness;

        /// <summary>
        /// ParticleEmitter applies the start and end times as a window only when they differ; equal
        /// values mean spawning with no time limit.
        /// </summary>
        [XmlElement("SpawnStartTime")]
        public float SpawnStartTime;

        [XmlElement("SpawnEndTime")]
        public float SpawnEndTime;

        [XmlElement("Offset")]
        public Vector3 Offset;

        [XmlElement("NumFrames")]
        public int   NumFrames;

        [XmlElement("FramesInRow")]
        public int   FramesInRow;

        [XmlElement("SpawnRadius")]
        public float SpawnRadius;

        [XmlElement("TexturePath")]
        public string TexturePath;

        /// <summary>
        /// Also the number of particles a single Burst adds.
        /// </summary>
        [XmlElement("MaxParticles")]
        public int MaxParticles;

        [XmlElement("Duration")]
        public float Duration;

        [XmlElement("DurationRandomness")]
        public float DurationRandomness;

        [XmlElement("EmitterVelocitySensitivity")]
        public float EmitterVelocitySensitivity;

        [XmlElement("MinVelocity")]
        public Vector3 MinVelocity;

        [XmlElement("MaxVelocity")]
        public Vector3 MaxVelocity;

        [XmlElement("Gravity")]
        public Vector3 Gravity;

        [XmlElement("MinColor")]
        public Color MinColor;

        [XmlElement("MaxColor")]
        public Color MaxColor;

        [XmlElement("MinRotationSpeed")]
        public float MinRotationSpeed;

        [XmlElement("MaxRotationSpeed")]
        public float MaxRotationSpeed;

        [XmlElement("StartSize")]
        public float StartSize;

        [XmlElement("EndSize")]
        public float EndSize;

        [XmlElement("SourceBlend")]
        public Blend SourceBlend;

        [XmlElement("DestinationBlend")]
        public Blend DestinationBlend;

        [XmlIgnore]
        public Effect Shader;


    }
    public class ParticleSettingsCollection
    {
        /// <summary>
        /// XmlSerializer runs the field initializer, so a file without a Scale element keeps 1.
        /// </summary>
        [XmlElement("Scale")]
        public float Scale = 1f;

        [XmlArray("Array")]
        [XmlArrayItem("ParticleSettings")]
        public ParticleSettings[] Array;
    }
}

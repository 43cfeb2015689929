/*
 * Holds the user's settings and persists them in Settings.xml in the config directory, through
 * IGameSerializable. Load puts the saved or default instance into the static CurrentGameOptions.
 * Initialize then builds the list of usable display modes from the graphics adapter and picks one.
 * Resolution changes stay pending in CurrentDisplaySettingsIndex until Save commits them to
 * DisplaySettingsIndex. NeedToReset reports whether a committed setting differs from what
 * Initialize or the last Save saw. ApplyVolumeSettings pushes the volume fields to named audio
 * categories.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using EngineCore.Common.Resources;
using EngineCore.Common.Serialization;
using EngineCore.Rendering.Postprocess.Bloom;
using EngineCore.Rendering.Postprocess.Glow;
using EngineCore.Common;

using NLua;

using Oops.Common;
using Oops.Xna.Framework.Audio;

using TomShane.Neoforce.Controls;

namespace MonsterShooter.Gameplay.Common
{
    public class GameOptions
    {
        [XmlIgnore]
        public const int MinSupportedWidth = 1024;

        [XmlIgnore]
        public const int MinSupportedHeight = 600;

        private const float AspectTreshold = 1.4f;

        /// <summary>
        /// The fallback used by Load when no file exists. Unlike the field initializer below, it
        /// starts with DynamicLighting off.
        /// </summary>
        [XmlIgnore]
        public static GameOptions DefaultGameOptions = new GameOptions { BloomEnabled = false,
                                                                         GlowEnabled = false,
                                                                         DisplaySettingsIndex = -1,
                                                                         Fullscreen = true,
                                                                         MusicVolume = 100,
                                                                         SoundsVolume = 100,
                                                                         DrawLifebars = true,
                                                                         DynamicLighting = false,
                                                                         Mute = false
        };

        /// <summary>
        /// Each name is looked up with AudioEngine.GetCategory and set to the sounds volume. A name
        /// the engine lacks is logged and skipped, and the loop continues.
        /// </summary>
        private static string[] SoundCategories = new string[]
            {
                "01_RifleShot",
                "02_Reload",
                "03_AlienBorn",
                "04_AlienHit",
                "05_LaserFire",
                "06_AlienDeath",
                "07_GrenadelauncherShot",
                "08_SmallExplosion",
                "09_HumanHit",
                "10_Flamethrower",
                "11_Shotgun",
                "12_BigExplosion",
                "13_RocketShot",
                "14_SniperShot",
                "15_HumanFootsteps",
                "16_MinigunFire",
                "17_HumanDeath",
                "18_HumanBorn",
                "99_Unlimited",
                "Default",
				"X"
            };

        private static string[] MusicCategories = new string[]
            {
                "Music"
            };

        private AudioComponent m_audio = null;
        private BloomComponent m_bloom = null;
        private GlowComponent m_glow = null;

        [XmlElement("BloomEnabled")]
        public bool BloomEnabled = false;

        [XmlElement("GlowEnabled")]
        public bool GlowEnabled = false;

        /// <summary>
        /// Holds each distinct width and height pair, in adapter order, that meets the minimum
        /// size. The resolution indexes point into this list.
        /// </summary>
        private List<DisplayOptions> m_displayModes = new List<DisplayOptions>();

        /// <summary>
        /// Stores the committed resolution index. A value of -1 means none has been chosen yet,
        /// which lets Initialize pick one.
        /// </summary>
        [XmlElement("DisplaySettingsIndex")]
        public int DisplaySettingsIndex = -1;

        /// <summary>
        /// Holds the resolution selected in the menu but not yet committed. Width and Height read
        /// from this index.
        /// </summary>
        [XmlIgnore]
        private int CurrentDisplaySettingsIndex = 0;
        /// <summary>
        /// Holds the fullscreen value at the last Initialize or Save, used to detect a toggle.
        /// </summary>
        [XmlIgnore]
        private bool OldFullscreen = false;
        
        [XmlElement("Mute")]
        public bool Mute = false;

        [XmlElement("Fullscreen")]
        public bool Fullscreen = true;

        [XmlElement("MusicVolume")]
        public int MusicVolume = 100;

        [XmlElement("SoundsVolume")]
        public int SoundsVolume = 100;

        [XmlElement("DrawLifebars")]
        public bool DrawLifebars = true;

        [XmlElement("DynamicLighting")]
        public bool DynamicLighting = true;

        /// <summary>
        /// Static access to game options
        /// </summary>
        [XmlIgnore]
        public static GameOptions CurrentGameOptions { get; set; }

        [XmlIgnore]
        public int Width
        {
            get { return m_displayModes[CurrentDisplaySettingsIndex].Width; }
        }

        [XmlIgnore]
        public int Height
        {
            get { return m_displayModes[CurrentDisplaySettingsIndex].Height; }
        }

        [XmlIgnore]
        public bool NeedToReset
        {
            // Becomes true once the pending resolution differs from the committed one or
            // fullscreen has been toggled. Save resyncs both, so it is false again afterwards.
            get
            {
                return (CurrentDisplaySettingsIndex != DisplaySettingsIndex) ||
                       (Fullscreen != OldFullscreen);
            }
        }

        public static void Load()
        {
            var savedOptionsPath = Path.Combine(PathHelper.ConfigDirectory, "Settings.xml");

            if (File.Exists(savedOptionsPath))
            {
                // Loading replaces the whole static instance.
                CurrentGameOptions = IGameSerializable<GameOptions>.Deserialize(savedOptionsPath);
            }
            else
            {
                // The default instance itself is assigned, not a copy, so later edits also change
                // DefaultGameOptions.
                CurrentGameOptions = DefaultGameOptions;
            }
        }

        public void Initialize(AudioComponent audio,
                               BloomComponent bloom,
                               GlowComponent glow,
                               Microsoft.Xna.Framework.Graphics.GraphicsAdapter adapter)
        {
            m_audio = audio;
            m_glow = glow;
            m_bloom = bloom;

            int displayIndex = 0;
            float initialAspectRatio = adapter.CurrentDisplayMode.AspectRatio;
            // Modes below 1024x600 are dropped, and duplicates of a width and height already
            // listed are skipped. The displayIndex counter advances only for modes that are added,
            // so it always equals the list position.
            foreach (var item in adapter.SupportedDisplayModes)
            {
                if (item.Height >= MinSupportedHeight &&
                    item.Width >= MinSupportedWidth)
                {
                    DisplayOptions displayOptions = new DisplayOptions
                    {
                        Height = item.Height,
                        Width = item.Width
                    };

                    if (m_displayModes.TrueForAll(opt => { return opt.Height != displayOptions.Height || opt.Width != displayOptions.Width; }))
                    {
                        m_displayModes.Add(displayOptions);

                        // With no saved choice, the first listed mode matching the desktop aspect
                        // ratio is chosen. For example, on a 16:9 desktop with 1024x768 first and
                        // 1280x720 second, index 1 is picked.
                        if (DisplaySettingsIndex == -1 && item.AspectRatio == initialAspectRatio)
                        {
                            DisplaySettingsIndex = displayIndex;
                        }

                        displayIndex++;
                    }
                }
            }

            // No mode matched the aspect ratio, so the first listed mode is used.
            if (DisplaySettingsIndex == -1)
            {
                DisplaySettingsIndex = 0;
            }

            // Pending and committed values start equal, so NeedToReset is false right after
            // initialization.
            OldFullscreen = Fullscreen;
            CurrentDisplaySettingsIndex = DisplaySettingsIndex;

            Config.DynamicLighting = DynamicLighting;
        }

        public void NextResolution()
        {
            CurrentDisplaySettingsIndex += 1;
            // The index wraps forward. For example, with 3 modes, index 2 becomes 0.
            CurrentDisplaySettingsIndex %= m_displayModes.Count;
        }

        public void PrevResolution()
        {
            CurrentDisplaySettingsIndex -= 1;
            // The index wraps backward. For example, with 3 modes, index 0 becomes 2.
            CurrentDisplaySettingsIndex = CurrentDisplaySettingsIndex < 0 ? m_displayModes.Count - 1 : CurrentDisplaySettingsIndex;
        }

        public void NextDifficultyLevel()
        {
            var currentConfig = GameConfig.CurrentConfig;
            currentConfig.CurrentDifficultyLevelIndex += 1;
            // Difficulty is cycled on the shared GameConfig rather than on these options, using
            // the same wrap-around as the resolution.
            currentConfig.CurrentDifficultyLevelIndex %= currentConfig.DifficultyLevels.Count;
        }

        public void PrevDifficultyLevel()
        {
            var currentConfig = GameConfig.CurrentConfig;
            currentConfig.CurrentDifficultyLevelIndex -= 1;
            currentConfig.CurrentDifficultyLevelIndex = currentConfig.CurrentDifficultyLevelIndex < 0 ? currentConfig.DifficultyLevels.Count - 1 : currentConfig.CurrentDifficultyLevelIndex;
        }

        public void Save()
        {
            // The pending resolution and fullscreen state are committed before writing, so the
            // file holds the new values and NeedToReset clears.
            DisplaySettingsIndex = CurrentDisplaySettingsIndex;
            OldFullscreen = Fullscreen;

            string savedOptionsPath = Path.Combine(PathHelper.ConfigDirectory, "Settings.xml");
            IGameSerializable<GameOptions>.Serialize(this, savedOptionsPath);
        }

        public void ApplyVolumeSettings()
        {
            // Volumes run from 0 to 100 and are scaled to 0 to 1. For example, 75 becomes 0.75.
            // Mute forces both volumes to 0 without changing the stored values.
            var soundsVolume = Mute ? 0f : (float)SoundsVolume / 100f;

            foreach (var category in SoundCategories)
            {
                try
                {
                    m_audio.AudioEngine.GetCategory(category).SetVolume(soundsVolume);
                }
                catch (Exception ex)
                {
                    GameLog.WriteLine(LogLevel.Warning, "Can't set volume for sound category with name '" + category + "'");
                    GameLog.WriteLine(LogLevel.Trivial, ex.ToString());
                }
            }

            var musicVolume = Mute ? 0f : (float)MusicVolume / 100f;

            foreach (var category in MusicCategories)
            {
                try
                {
                    m_audio.AudioEngine.GetCategory(category).SetVolume(musicVolume);
                }
                catch (Exception ex)
                {
                    GameLog.WriteLine(LogLevel.Warning, "Can't set volume for music category with name '" + category + "'");
                    GameLog.WriteLine(LogLevel.Trivial, ex.ToString());
                }
            }
        }

        public void ApplyGraphicSettings()
        {
            // Only the dynamic lighting flag is pushed to the engine Config here.
            Config.DynamicLighting = DynamicLighting;
        }

        internal class DisplayOptions
        {
            public int Width;
            public int Height;
        }
    }
}

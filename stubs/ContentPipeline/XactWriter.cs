// Stand-in for the XACT authoring tool: global settings (.xgs), sound bank (.xsb) and wave bank
// (.xwb) in the layouts MonoGame's AudioEngine, SoundBank and WaveBank read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentPipeline
{
    /// <summary>
    /// Audio.xgs with the categories the options set and the cue variables Cue.Apply3D needs,
    /// "Sound Bank.xsb" with one simple cue per name, all playing the one short silent wave of
    /// "Wave Bank.xwb" in category Default.
    /// </summary>
    public static class XactWriter
    {
        private static readonly string[] m_categories =
        {
            "Default", "Music", "01_RifleShot", "02_Reload", "03_AlienBorn", "04_AlienHit", "05_LaserFire",
            "06_AlienDeath", "07_GrenadelauncherShot", "08_SmallExplosion", "09_HumanHit", "10_Flamethrower",
            "11_Shotgun", "12_BigExplosion", "13_RocketShot", "14_SniperShot", "15_HumanFootsteps",
            "16_MinigunFire", "17_HumanDeath", "18_HumanBorn", "99_Unlimited", "X",
        };

        private static readonly string[] m_cueVariables = { "Distance", "OrientationAngle" };

        private const string WaveBankName = "Wave Bank";

        public static void WriteAll(string dir, List<string> cues)
        {
            Program.Save(Path.Combine(dir, "Audio.xgs"), GlobalSettings());
            Program.Save(Path.Combine(dir, "Sound Bank.xsb"), SoundBank(cues));
            Program.Save(Path.Combine(dir, "Wave Bank.xwb"), WaveBank());
        }

        /// <summary>
        /// Header (77 bytes), categories (10 bytes each: no instance limit, 0 dB, public; Music
        /// is background music), variables (13 bytes each: public cue-instance variables), then
        /// the category and variable names, each ending in a zero byte.
        /// </summary>
        private static byte[] GlobalSettings()
        {
            int categories = 77;
            int variables = categories + 10 * m_categories.Length;
            int categoryNames = variables + 13 * m_cueVariables.Length;
            int variableNames = categoryNames + m_categories.Sum(c => c.Length + 1);
            BinaryWriter w = Start("XGSF", 42);
            w.Write((ushort)m_categories.Length);
            w.Write((ushort)m_cueVariables.Length);
            w.Write(new byte[10]);
            foreach (int offset in new[] { categories, variables, 0, 0, 0, 0, categoryNames, variableNames, 0, 0, 0 })
            {
                w.Write(offset);
            }
            foreach (string category in m_categories)
            {
                w.Write((byte)0xff);
                w.Write(0);
                w.Write((byte)0);
                w.Write((ushort)0);
                w.Write((byte)0xb4);
                w.Write((byte)(category == "Music" ? 3 : 2));
            }
            foreach (string variable in m_cueVariables)
            {
                w.Write((byte)5);
                w.Write(0f);
                w.Write(0f);
                w.Write(float.MaxValue);
            }
            w.Write(Encoding.ASCII.GetBytes(string.Concat(m_categories.Concat(m_cueVariables).Select(n => n + "\0"))));
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Header (74 bytes), the wave bank name (64 bytes), the cue names (zero-separated), the
        /// simple cues (flags, sound offset) and the one simple sound they share (category
        /// Default, 0 dB, wave 0 of wave bank 0).
        /// </summary>
        private static byte[] SoundBank(List<string> cues)
        {
            byte[] names = Encoding.UTF8.GetBytes(string.Concat(cues.Select(c => c + "\0")));
            int cueNames = 74 + 64;
            int simpleCues = cueNames + names.Length;
            int sound = simpleCues + 5 * cues.Count;
            BinaryWriter w = Start("SDBK", 43);
            w.Write((ushort)cues.Count);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((ushort)cues.Count);
            w.Write((byte)1);
            w.Write((ushort)1);
            w.Write((ushort)names.Length);
            w.Write((ushort)0);
            foreach (int offset in new[] { simpleCues, 0, cueNames, 0, 0, 0, 74, 0, 0, sound })
            {
                w.Write(offset);
            }
            w.Write(Encoding.ASCII.GetBytes(WaveBankName.PadRight(64, '\0')));
            w.Write(names);
            foreach (string cue in cues)
            {
                w.Write((byte)0);
                w.Write(sound);
            }
            w.Write((byte)0);
            w.Write((ushort)Array.IndexOf(m_categories, "Default"));
            w.Write((byte)0xb4);
            w.Write((short)0);
            w.Write((byte)0);
            w.Write((ushort)0);
            w.Write((ushort)0);
            w.Write((byte)0);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Version 44: five segments (bank data at 52, entry metadata at 136, play region at 160),
        /// one entry of 0.1 s of silent 16-bit mono PCM at 22050 Hz.
        /// </summary>
        private static byte[] WaveBank()
        {
            const int length = 4410;
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write("WBND"u8);
            w.Write(44);
            w.Write(44);
            foreach (int value in new[] { 52, 84, 136, 24, 0, 0, 0, 0, 160, length })
            {
                w.Write(value);
            }
            w.Write(0);
            w.Write(1);
            w.Write(Encoding.ASCII.GetBytes(WaveBankName.PadRight(64, '\0')));
            w.Write(24);
            w.Write(0);
            w.Write(4);
            w.Write(0);
            w.Write((1 << 2) | (22050 << 5) | (2 << 23) | (1 << 31));
            w.Write(0);
            w.Write(length);
            w.Write(0);
            w.Write(0);
            w.Write(new byte[length]);
            return ((MemoryStream)w.BaseStream).ToArray();
        }

        /// <summary>
        /// Magic, tool version, format version, crc, last-modified time and platform byte (19 bytes).
        /// </summary>
        private static BinaryWriter Start(string magic, int version)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            w.Write(Encoding.ASCII.GetBytes(magic));
            w.Write((ushort)version);
            w.Write((ushort)version);
            w.Write(new byte[11]);
            return w;
        }
    }
}

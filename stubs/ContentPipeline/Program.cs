// Stand-in for XNA 3.1's content pipeline and the XACT authoring tool, which cannot run here. Run by
// the game's build as "ContentPipeline <data folder> <output folder>", it reads the game's data files
// and writes blank placeholders in MonoGame's own binary formats under <output folder>/Content:
// the effects the code loads (MGFX with plain GLSL), one box model per Model content item and the
// error model (with the Tag dictionary GameModel reads), and the XACT global settings, sound bank
// and wave bank (silent waves).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace ContentPipeline
{
    /// <summary>
    /// Entry point: scans the data, then writes effects, models and audio.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ContentPipeline <data folder> <output folder>");
                return 1;
            }
            DataScan data = new DataScan(args[0]);
            string content = Path.Combine(args[1], "Content");

            EffectWriter.WriteAll(content, data.Bones.Count);
            foreach (KeyValuePair<string, bool> model in data.Models)
            {
                ModelWriter.Write(Path.Combine(content, model.Key + ".xnb"), model.Value, data.Bones, model.Value ? data.Clips : new List<string>());
            }
            XactWriter.WriteAll(Path.Combine(content, "Audio"), data.Cues);
            Console.WriteLine("ContentPipeline: 15 effects, " + data.Models.Count + " models, " + data.Cues.Count + " cues -> " + content);
            return 0;
        }

        /// <summary>
        /// Writes the file only when its bytes change, so rebuilds leave unchanged content alone.
        /// </summary>
        public static void Save(string path, byte[] bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            if (!File.Exists(path) || !File.ReadAllBytes(path).AsSpan().SequenceEqual(bytes))
            {
                File.WriteAllBytes(path, bytes);
            }
        }
    }

    /// <summary>
    /// What the data files ask for. Every *.xml, *.cfg and *.map file under the data folder is read
    /// (bin, obj and src are skipped); a value is taken from an attribute or a child element alike.
    /// </summary>
    public class DataScan
    {
        /// <summary>Model asset name (Content-relative, '/') and whether it is skinned; the error model
        /// is the one EngineCore's Config.Init loads.</summary>
        public readonly SortedDictionary<string, bool> Models = new SortedDictionary<string, bool> { ["Common/Models/ErrorModel"] = false };

        /// <summary>Skeleton of every model: "Root" and every bone or socket name the data uses.</summary>
        public readonly List<string> Bones = new List<string> { "Root" };

        /// <summary>Clips of every skinned model.</summary>
        public readonly List<string> Clips = new List<string>();

        /// <summary>XACT cue names.</summary>
        public readonly List<string> Cues = new List<string>();

        private static readonly string[] m_boneElements = { "SocketName", "FireSocket", "HitBone" };

        public DataScan(string dataDir)
        {
            List<XElement> all = new List<XElement>();
            foreach (string file in Directory.EnumerateFiles(dataDir, "*", SearchOption.AllDirectories))
            {
                string rel = Path.GetRelativePath(dataDir, file).Replace('\\', '/');
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if ((ext == ".xml" || ext == ".cfg" || ext == ".map") && !Regex.IsMatch(rel, "^(bin|obj|src)/"))
                {
                    try
                    {
                        all.AddRange(XDocument.Load(file).Descendants());
                    }
                    catch (Exception)
                    {
                        // Not XML: nothing to scan.
                    }
                }
            }

            Dictionary<string, string> modelPaths = new Dictionary<string, string>();
            HashSet<string> skinnedIds = new HashSet<string>();
            foreach (XElement e in all)
            {
                string type = Value(e, "Type");
                if (type == "Model" && Value(e, "Path") != null)
                {
                    modelPaths[Value(e, "ID") ?? Value(e, "Path")] = Asset(Value(e, "Path"));
                }
                else if (type == "Sound")
                {
                    // The cue name is whichever of the item's values the resource manager hands out.
                    foreach (string v in e.Attributes().Select(a => a.Value).Concat(e.Elements().Select(c => c.Value)))
                    {
                        Add(Cues, v);
                    }
                    Cues.Remove(type);
                }

                string name = e.Name.LocalName;
                if (m_boneElements.Contains(name) || name.EndsWith("BoneName"))
                {
                    Add(Bones, e.Value);
                }
                else if (name == "PlanetNodeName")
                {
                    // A planet is a map node of that name; its model plays the planet's animation.
                    Add(Clips, Value(e.Parent, "AnimationName"));
                    foreach (XElement node in all.Where(n => Value(n, "Name") == e.Value.Trim() && Value(n, "ModelID") != null))
                    {
                        skinnedIds.Add(Value(node, "ModelID"));
                    }
                }
                else if (name == "CharacterControllerSettings")
                {
                    // The clip names, the body model and the head model of a character controller.
                    foreach (XElement c in e.Elements().Where(c => !c.Name.LocalName.StartsWith("Head") && !float.TryParse(c.Value, out _)))
                    {
                        Add(Clips, c.Value);
                    }
                    Add(skinnedIds, Value(e, "HeadID"));
                    Add(skinnedIds, Value(e.Parent, "ModelID"));
                }
                else if (name == "ScriptPath" && Value(e.Parent, "ModelID") != null)
                {
                    // A script that animates or turns bones makes its entity's model skinned; its
                    // string literals may name clips and bones, so each becomes both.
                    string script = Path.Combine(dataDir, "Content", e.Value.Trim().Replace('\\', '/'));
                    string text = File.Exists(script) ? File.ReadAllText(script) : "";
                    if (text.Contains("Anim") || text.Contains("Bone"))
                    {
                        skinnedIds.Add(Value(e.Parent, "ModelID"));
                        foreach (Match m in Regex.Matches(text, "\"([^\"\\\\\\n]*)\"|'([^'\\\\\\n]*)'"))
                        {
                            string literal = m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
                            Add(Clips, literal);
                            Add(Bones, literal);
                        }
                    }
                }
            }
            foreach (KeyValuePair<string, string> model in modelPaths)
            {
                Models[model.Value] = skinnedIds.Contains(model.Key) || (Models.TryGetValue(model.Value, out bool s) && s);
            }
        }

        /// <summary>
        /// The trimmed value of an attribute or child element of that name, or null.
        /// </summary>
        private static string Value(XElement e, string name)
        {
            string v = e == null ? null : (string)e.Attribute(name) ?? (string)e.Element(name);
            return string.IsNullOrWhiteSpace(v) ? null : v.Trim();
        }

        private static void Add(ICollection<string> list, string value)
        {
            if (!string.IsNullOrWhiteSpace(value) && !list.Contains(value.Trim()))
            {
                list.Add(value.Trim());
            }
        }

        /// <summary>
        /// An asset name as ContentManager takes it: '/' separators, no ".xnb".
        /// </summary>
        private static string Asset(string path)
        {
            path = path.Trim().Replace('\\', '/');
            return path.EndsWith(".xnb", StringComparison.OrdinalIgnoreCase) ? path.Substring(0, path.Length - 4) : path;
        }
    }
}

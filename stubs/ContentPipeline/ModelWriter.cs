// Stand-in for XNA's content pipeline: XNB files, as MonoGame's ContentManager and type readers read them.
using System;
using System.Collections.Generic;
using System.IO;

namespace ContentPipeline
{
    /// <summary>
    /// One XNB file for DesktopGL: the type reader table, the primary object, then the shared resources.
    /// </summary>
    public class Xnb
    {
        public const string Ns = "Microsoft.Xna.Framework.Content.";

        public readonly BinaryWriter W = new BinaryWriter(new MemoryStream());

        private readonly List<string> m_readers = new List<string>();

        /// <summary>
        /// Writes the 1-based index of the named type reader, adding it to the table on first use.
        /// </summary>
        public void Obj(string reader)
        {
            int index = m_readers.IndexOf(reader);
            if (index < 0)
            {
                m_readers.Add(reader);
                index = m_readers.Count - 1;
            }
            W.Write7BitEncodedInt(index + 1);
        }

        public void Save(string path, IEnumerable<string> extraReaders, int sharedResources)
        {
            foreach (string reader in extraReaders)
            {
                if (!m_readers.Contains(reader))
                {
                    m_readers.Add(reader);
                }
            }
            MemoryStream file = new MemoryStream();
            BinaryWriter w = new BinaryWriter(file);
            w.Write("XNBd"u8);
            w.Write((byte)5);
            w.Write((byte)0);
            w.Write(0);
            w.Write7BitEncodedInt(m_readers.Count);
            foreach (string reader in m_readers)
            {
                w.Write(reader);
                w.Write(0);
            }
            w.Write7BitEncodedInt(sharedResources);
            w.Write(((MemoryStream)W.BaseStream).ToArray());
            w.Seek(6, SeekOrigin.Begin);
            w.Write((int)file.Length);
            Program.Save(path, file.ToArray());
        }
    }

    /// <summary>
    /// A unit box model: one mesh part, a 16-bit index buffer, no effect (the materials set their
    /// own). Its Tag is the Dictionary&lt;string, object&gt; GameModel reads: IsSkinned, Skin
    /// (EngineCore.Skinning.SkinningData, read by MonoGame's reflective reader), Center and OBB.
    /// </summary>
    public static class ModelWriter
    {
        private const string Core = ", System.Private.CoreLib]";
        private const string Mg = ", MonoGame.Framework]";
        private const string Skinning = ", EngineCore]";
        private const string Str = Xnb.Ns + "StringReader";
        private const string ArrV3 = Xnb.Ns + "ArrayReader`1[[Microsoft.Xna.Framework.Vector3" + Mg + "]";

        /// <summary>
        /// Readers the reflective and generic readers look up by type when they start, so every
        /// model file lists them whether or not its data uses them.
        /// </summary>
        private static readonly string[] m_lookedUp =
        {
            Xnb.Ns + "DictionaryReader`2[[System.String" + Core + ",[EngineCore.Skinning.AnimationClip" + Skinning + "]",
            Xnb.Ns + "ListReader`1[[Microsoft.Xna.Framework.Matrix" + Mg + "]",
            Xnb.Ns + "ListReader`1[[System.Int32" + Core + "]",
            Xnb.Ns + "DictionaryReader`2[[System.String" + Core + ",[System.Int32" + Core + "]",
            Xnb.Ns + "DictionaryReader`2[[System.Int32" + Core + ",[System.String" + Core + "]",
            Xnb.Ns + "ReflectiveReader`1[[EngineCore.Skinning.AnimationClip" + Skinning + "]",
            Xnb.Ns + "DictionaryReader`2[[System.Int32" + Core + ",[EngineCore.Skinning.BoneClip" + Skinning + "]",
            Xnb.Ns + "ReflectiveReader`1[[EngineCore.Skinning.BoneClip" + Skinning + "]",
            Xnb.Ns + "ArrayReader`1[[System.Single" + Core + "]",
            ArrV3,
            Xnb.Ns + "ArrayReader`1[[Microsoft.Xna.Framework.Quaternion" + Mg + "]",
            Xnb.Ns + "MatrixReader", Xnb.Ns + "Int32Reader", Xnb.Ns + "SingleReader", Xnb.Ns + "Vector3Reader",
            Xnb.Ns + "QuaternionReader", Xnb.Ns + "TimeSpanReader", Xnb.Ns + "VertexDeclarationReader", Str,
        };

        public static void Write(string path, bool skinned, List<string> bones, List<string> clips)
        {
            Xnb x = new Xnb();
            BinaryWriter w = x.W;
            x.Obj(Xnb.Ns + "ModelReader");
            // One bone "Root" (no parent, no children), then one mesh "Box" on it.
            w.Write(1u);
            x.Obj(Str);
            w.Write("Root");
            Identity(w);
            w.Write((byte)0);
            w.Write(0u);
            w.Write(1);
            x.Obj(Str);
            w.Write("Box");
            w.Write((byte)1);
            Floats(w, 0, 0, 0, 0.87f);
            w.Write7BitEncodedInt(0);
            // One part: 24 vertices, 12 triangles; Tag (byte)0 picks a CompositeMaterial's first
            // material; shared vertex buffer 1, index buffer 2, no effect.
            w.Write(1);
            w.Write(0);
            w.Write(24);
            w.Write(0);
            w.Write(12);
            x.Obj(Xnb.Ns + "ByteReader");
            w.Write((byte)0);
            w.Write7BitEncodedInt(1);
            w.Write7BitEncodedInt(2);
            w.Write7BitEncodedInt(0);
            w.Write((byte)1);

            x.Obj(Xnb.Ns + "DictionaryReader`2[[System.String" + Core + ",[System.Object" + Core + "]");
            w.Write(4);
            x.Obj(Str);
            w.Write("IsSkinned");
            x.Obj(Xnb.Ns + "BooleanReader");
            w.Write(skinned);
            x.Obj(Str);
            w.Write("Skin");
            WriteSkinningData(x, bones, clips);
            x.Obj(Str);
            w.Write("Center");
            x.Obj(Xnb.Ns + "Vector3Reader");
            Floats(w, 0, 0, 0);
            x.Obj(Str);
            w.Write("OBB");
            x.Obj(ArrV3);
            w.Write(8u);
            for (int i = 0; i < 8; i++)
            {
                Floats(w, (i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            }

            WriteBuffers(x, skinned);
            x.Save(path, m_lookedUp, 2);
        }

        /// <summary>
        /// SkinningData's [ContentSerializer] properties in declaration order. Bind poses are
        /// identities, bone 0 is the parent of all others, and each clip holds two identity keys
        /// (0 s and 1 s) for every bone. BoneNames[i + 1] names bone i (key 0 is the model's root
        /// node), as CharacterController.UpdateHeadSkinning reads it.
        /// </summary>
        private static void WriteSkinningData(Xnb x, List<string> bones, List<string> clips)
        {
            BinaryWriter w = x.W;
            x.Obj(Xnb.Ns + "ReflectiveReader`1[[EngineCore.Skinning.SkinningData" + Skinning + "]");
            x.Obj(m_lookedUp[0]);
            w.Write(clips.Count);
            foreach (string clip in clips)
            {
                x.Obj(Str);
                w.Write(clip);
                x.Obj(m_lookedUp[5]);
                w.Write(TimeSpan.FromSeconds(1).Ticks);
                w.Write(2);
                x.Obj(m_lookedUp[6]);
                w.Write(bones.Count);
                for (int i = 0; i < bones.Count; i++)
                {
                    w.Write(i);
                    x.Obj(m_lookedUp[7]);
                    x.Obj(m_lookedUp[8]);
                    w.Write(2u);
                    Floats(w, 0, 1);
                    x.Obj(ArrV3);
                    w.Write(2u);
                    Floats(w, 0, 0, 0, 0, 0, 0);
                    x.Obj(ArrV3);
                    w.Write(2u);
                    Floats(w, 1, 1, 1, 1, 1, 1);
                    x.Obj(m_lookedUp[10]);
                    w.Write(2u);
                    Floats(w, 0, 0, 0, 1, 0, 0, 0, 1);
                }
            }
            for (int pose = 0; pose < 2; pose++)
            {
                x.Obj(m_lookedUp[1]);
                w.Write(bones.Count);
                bones.ForEach(b => Identity(w));
            }
            x.Obj(m_lookedUp[2]);
            w.Write(bones.Count);
            for (int i = 0; i < bones.Count; i++)
            {
                w.Write(i == 0 ? -1 : 0);
            }
            x.Obj(m_lookedUp[3]);
            w.Write(bones.Count);
            for (int i = 0; i < bones.Count; i++)
            {
                x.Obj(Str);
                w.Write(bones[i]);
                w.Write(i);
            }
            x.Obj(m_lookedUp[4]);
            w.Write(bones.Count + 1);
            for (int i = 0; i <= bones.Count; i++)
            {
                w.Write(i);
                x.Obj(Str);
                w.Write(i == 0 ? "RootNode" : bones[i - 1]);
            }
        }

        /// <summary>
        /// The box's vertex buffer (Position, Normal, TextureCoordinate; skinned ones add
        /// BlendIndices 0 with BlendWeight 1) and index buffer, clockwise faces seen from outside.
        /// </summary>
        private static void WriteBuffers(Xnb x, bool skinned)
        {
            BinaryWriter w = x.W;
            x.Obj(Xnb.Ns + "VertexBufferReader");
            w.Write(skinned ? 52 : 32);
            w.Write(skinned ? 5 : 3);
            int[] elements = { 0, 2, 0, 0, 12, 2, 3, 0, 24, 1, 2, 0, 32, 5, 6, 0, 36, 3, 7, 0 };
            for (int i = 0; i < (skinned ? 20 : 12); i++)
            {
                w.Write(elements[i]);
            }
            w.Write(24u);
            for (int face = 0; face < 6; face++)
            {
                int axis = face % 3;
                float sign = face < 3 ? 1 : -1;
                float[] n = new float[3];
                n[axis] = sign;
                for (int corner = 0; corner < 4; corner++)
                {
                    float a = corner == 1 || corner == 2 ? 0.5f : -0.5f;
                    float b = corner >= 2 ? 0.5f : -0.5f;
                    float[] p = new float[3];
                    p[axis] = sign * 0.5f;
                    p[(axis + 1) % 3] = sign > 0 ? a : b;
                    p[(axis + 2) % 3] = sign > 0 ? b : a;
                    Floats(w, p[0], p[1], p[2], n[0], n[1], n[2], a + 0.5f, b + 0.5f);
                    if (skinned)
                    {
                        w.Write(0);
                        Floats(w, 1, 0, 0, 0);
                    }
                }
            }
            x.Obj(Xnb.Ns + "IndexBufferReader");
            w.Write(true);
            w.Write(72);
            for (int face = 0; face < 6; face++)
            {
                foreach (int i in new[] { 0, 2, 1, 0, 3, 2 })
                {
                    w.Write((ushort)(face * 4 + i));
                }
            }
        }

        private static void Identity(BinaryWriter w)
        {
            Floats(w, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1);
        }

        private static void Floats(BinaryWriter w, params float[] values)
        {
            foreach (float v in values)
            {
                w.Write(v);
            }
        }
    }
}

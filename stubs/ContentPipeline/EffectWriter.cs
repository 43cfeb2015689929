// Stand-in for XNA's effect compiler: MGFX (version 10, OpenGL profile) effects with plain GLSL, in
// the layout MonoGame's Effect and Shader classes read, wrapped in an XNB for EffectReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace ContentPipeline
{
    /// <summary>
    /// Writes the 15 effects the code loads by name. Every parameter and technique the code sets is
    /// declared; only those the GLSL uses sit in a constant buffer ("vs_uniforms_vec4" /
    /// "ps_uniforms_vec4", one vec4 register per row; matrices are stored as MonoGame sets them,
    /// one column per register, so "v * mat4(c0, c1, c2, c3)" is XNA's Vector4.Transform).
    /// </summary>
    public static class EffectWriter
    {
        private const string Fix =
            "    gl_Position.y = gl_Position.y * posFixup.y;\n" +
            "    gl_Position.xy += posFixup.zw * gl_Position.ww;\n" +
            "    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n";

        /// <summary>
        /// One effect parameter. Kind is "f", "f2", "f3", "f4" (floats), "m" (4x4 matrix) or "t"
        /// (2D texture); Stage is 'v' or 'p' for the constant buffer holding it, ' ' for none;
        /// Count above 0 makes an array.
        /// </summary>
        private record Param(string Name, string Kind, char Stage, int Count = 0);

        /// <summary>A shader: GLSL, vertex attributes (name, usage, index) or samplers (name, slot, parameter).</summary>
        private record Shader(bool Vertex, string Glsl, (string, int, int)[] Inputs);

        public static void WriteAll(string content, int bones)
        {
            string dir = Path.Combine(content, "Common", "Shaders");
            foreach (string material in new[] { "Basic", "Glow", "Animated", "Transparent", "Effect" })
            {
                Write(Path.Combine(dir, material + "Material", "StaticMesh_" + material + ".xnb"), Material(0));
                Write(Path.Combine(dir, material + "Material", "SkinnedMesh_" + material + ".xnb"), Material(bones));
            }
            Write(Path.Combine(dir, "Billboards.xnb"), Billboards());

            string post = Path.Combine(dir, "Postprocess");
            Write(Path.Combine(post, "BloomExtract.xnb"), PostProcess(new[] { new Param("BloomThreshold", "f", 'p') },
                "    vec4 c = texture2D(ps_s0, vTexCoord0.xy);\n" +
                "    gl_FragColor = clamp((c - ps_uniforms_vec4[0].x) / (1.0 - ps_uniforms_vec4[0].x), 0.0, 1.0);\n"));
            Write(Path.Combine(post, "GaussianBlur.xnb"), PostProcess(new[] { new Param("SampleWeights", "f", 'p', 15), new Param("SampleOffsets", "f2", 'p', 15) },
                "    vec4 c = vec4(0.0);\n" +
                "    for (int i = 0; i < 15; i++)\n" +
                "        c += texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[15 + i].xy) * ps_uniforms_vec4[i].x;\n" +
                "    gl_FragColor = c;\n"));
            Write(Path.Combine(post, "BloomCombine.xnb"), PostProcess(new[] { new Param("BloomIntensity", "f", 'p'), new Param("BaseIntensity", "f", 'p'), new Param("BloomSaturation", "f", 'p'), new Param("BaseSaturation", "f", 'p') },
                "    vec4 bloom = texture2D(ps_s0, vTexCoord0.xy);\n" +
                "    vec4 base = texture2D(ps_s1, vTexCoord0.xy);\n" +
                "    bloom = mix(vec4(dot(bloom.rgb, vec3(0.3, 0.59, 0.11))), bloom, ps_uniforms_vec4[2].x) * ps_uniforms_vec4[0].x;\n" +
                "    base = mix(vec4(dot(base.rgb, vec3(0.3, 0.59, 0.11))), base, ps_uniforms_vec4[3].x) * ps_uniforms_vec4[1].x;\n" +
                "    gl_FragColor = base * (1.0 - clamp(bloom, 0.0, 1.0)) + bloom;\n"));
            Write(Path.Combine(post, "GlowCombine.xnb"), PostProcess(new[] { new Param("glowIntensity", "f", 'p') },
                "    gl_FragColor = texture2D(ps_s1, vTexCoord0.xy) + texture2D(ps_s0, vTexCoord0.xy) * ps_uniforms_vec4[0].x;\n"));
        }

        /// <summary>
        /// A material effect: boxes transformed by World, View, Projection (skinned ones by the Bones
        /// instead of World, whose skin transforms already hold the node's world matrix), drawn in
        /// the flat materialColor times the diffuse (or glow) texture. The lighting parameters are
        /// declared for EngineHelper.SetupModelLighting and left unused.
        /// </summary>
        private static (List<Param>, List<Shader>, List<(string, int, int)>) Material(int bones)
        {
            List<Param> parameters = new List<Param>
            {
                new Param("World", "m", 'v'), new Param("View", "m", 'v'), new Param("Projection", "m", 'v'),
                new Param("materialColor", "f4", 'p'), new Param("textureTranslation", "f2", 'p'),
                new Param("CameraPosition", "f3", ' '), new Param("ambientColor", "f4", ' '),
                new Param("specularPower", "f", ' '), new Param("specularIntensity", "f", ' '),
                new Param("diffuseTexture", "t", ' '), new Param("specularTexture", "t", ' '), new Param("glowTexture", "t", ' '),
                new Param("lightPositions", "f3", ' ', 4), new Param("lightColors", "f4", ' ', 4),
                new Param("lightRadii", "f", ' ', 4), new Param("lightFalloffs", "f", ' ', 4), new Param("lightCount", "f", ' '),
            };
            string transform = "    p = p * m(0);\n";
            if (bones > 0)
            {
                parameters.Insert(3, new Param("Bones", "m", 'v', bones));
                transform = "    p = p * (" + string.Join(" + ", "xyzw".Select(c => "m(12 + 4 * int(vs_v2." + c + ")) * vs_v3." + c)) + ");\n";
            }
            // A material without that texture leaves the sampler empty (size 0, or on Mesa its 1x1
            // opaque black stand-in texture): then the flat colour alone.
            string textured =
                "    vec4 t = texture2D(ps_s0, vTexCoord0.xy + ps_uniforms_vec4[1].xy);\n" +
                "    if (textureSize(ps_s0, 0) == ivec2(0) || (textureSize(ps_s0, 0) == ivec2(1) && t == vec4(0.0, 0.0, 0.0, 1.0))) t = vec4(1.0);\n" +
                "    gl_FragColor = ps_uniforms_vec4[0] * t;\n";
            List<Shader> shaders = new List<Shader>
            {
                new Shader(true,
                    "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\nattribute vec4 vs_v3;\n" +
                    "varying vec4 vTexCoord0;\n" +
                    "mat4 m(int i) { return mat4(vs_uniforms_vec4[i], vs_uniforms_vec4[i + 1], vs_uniforms_vec4[i + 2], vs_uniforms_vec4[i + 3]); }\n" +
                    "void main()\n{\n    vec4 p = vec4(vs_v0.xyz, 1.0);\n" + transform +
                    "    gl_Position = p * m(4) * m(8);\n    vTexCoord0 = vs_v1;\n" + Fix + "}\n",
                    new[] { ("vs_v0", 0, 0), ("vs_v1", 2, 0), ("vs_v2", 6, 0), ("vs_v3", 7, 0) }),
                new Shader(false, "varying vec4 vTexCoord0;\nvoid main()\n{\n" + textured + "}\n", new[] { ("ps_s0", 0, parameters.FindIndex(p => p.Name == "diffuseTexture")) }),
                new Shader(false, "void main()\n{\n    gl_FragColor = ps_uniforms_vec4[0];\n}\n", new (string, int, int)[0]),
                new Shader(false, "varying vec4 vTexCoord0;\nvoid main()\n{\n" + textured + "}\n", new[] { ("ps_s0", 0, parameters.FindIndex(p => p.Name == "glowTexture")) }),
            };
            return (parameters, shaders, new List<(string, int, int)>
            {
                ("WithoutLighting", 0, 1), ("PhongDiffuseSpecularMap", 0, 1), ("PhongDiffuseSpecular", 0, 1),
                ("FlatShading", 0, 2), ("GlowShading", 0, 2), ("GlowMapShading", 0, 3),
            });
        }

        /// <summary>
        /// Particles: corners already placed in world space, transformed by ViewProjection, the
        /// texture tinted by the vertex colour; AnimatedBillboard picks frame TexCoord1.x of a
        /// FramesInRow-wide sheet.
        /// </summary>
        private static (List<Param>, List<Shader>, List<(string, int, int)>) Billboards()
        {
            string vs =
                "attribute vec4 vs_v0;\nattribute vec4 vs_v1;\nattribute vec4 vs_v2;\nattribute vec4 vs_v3;\n" +
                "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\n" +
                "void main()\n{\n" +
                "    gl_Position = vec4(vs_v0.xyz, 1.0) * mat4(vs_uniforms_vec4[0], vs_uniforms_vec4[1], vs_uniforms_vec4[2], vs_uniforms_vec4[3]);\n" +
                "    vFrontColor = vs_v1;\n    vTexCoord0 = vs_v2;\n";
            string frame =
                "    float f = max(vs_uniforms_vec4[4].x, 1.0);\n" +
                "    vTexCoord0.xy = (vs_v2.xy + vec2(mod(vs_v3.x, f), floor(vs_v3.x / f))) / f;\n";
            (string, int, int)[] attributes = { ("vs_v0", 0, 0), ("vs_v1", 1, 0), ("vs_v2", 2, 0), ("vs_v3", 2, 1) };
            return (new List<Param> { new Param("ViewProjection", "m", 'v'), new Param("FramesInRow", "f", 'v'), new Param("Texture", "t", ' ') },
                new List<Shader>
                {
                    new Shader(true, vs + Fix + "}\n", attributes),
                    new Shader(true, vs + frame + Fix + "}\n", attributes),
                    new Shader(false, "varying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;\n}\n", new[] { ("ps_s0", 0, 2) }),
                },
                new List<(string, int, int)> { ("SimpleBillboard", 0, 2), ("AnimatedBillboard", 1, 2) });
        }

        /// <summary>
        /// A post-process effect drawn through SpriteBatch: a pixel shader only (SpriteBatch's own
        /// vertex shader stays), the image in sampler 0 ("Texture"), and in sampler 1 the scene
        /// ("BaseTexture": MonoGame binds each sampler from its parameter when a pass is applied).
        /// </summary>
        private static (List<Param>, List<Shader>, List<(string, int, int)>) PostProcess(Param[] own, string body)
        {
            List<Param> parameters = own.Concat(new[] { new Param("Texture", "t", ' '), new Param("BaseTexture", "t", ' ') }).ToList();
            (string, int, int)[] samplers = { ("ps_s0", 0, own.Length), ("ps_s1", 1, own.Length + 1) };
            string glsl = "uniform sampler2D ps_s1;\nvarying vec4 vFrontColor;\nvarying vec4 vTexCoord0;\nvoid main()\n{\n" + body + "}\n";
            return (parameters, new List<Shader> { new Shader(false, glsl, body.Contains("ps_s1") ? samplers : samplers.Take(1).ToArray()) },
                new List<(string, int, int)> { ("PostProcess", -1, 0) });
        }

        /// <summary>
        /// MGFX: header, constant buffers, shaders (GLSL text), parameters, techniques (one pass
        /// each, no render states), closing signature; then the XNB around it.
        /// </summary>
        private static void Write(string path, (List<Param> Params, List<Shader> Shaders, List<(string Name, int Vs, int Ps)> Techniques) fx)
        {
            BinaryWriter w = new BinaryWriter(new MemoryStream());
            List<char> buffers = fx.Params.Select(p => p.Stage).Where(s => s != ' ').Distinct().ToList();
            Dictionary<char, int> registers = new Dictionary<char, int>();
            w.Write(buffers.Count);
            foreach (char stage in buffers)
            {
                List<int> members = Enumerable.Range(0, fx.Params.Count).Where(i => fx.Params[i].Stage == stage).ToList();
                int offset = 0;
                w.Write(stage + "s_uniforms_vec4");
                w.Write((short)(16 * members.Sum(i => Registers(fx.Params[i]))));
                w.Write(members.Count);
                foreach (int i in members)
                {
                    w.Write(i);
                    w.Write((ushort)(16 * offset));
                    offset += Registers(fx.Params[i]);
                }
                registers[stage] = offset;
            }

            // GLSL 1.30 (for textureSize) where the effect has its own vertex shaders; a pixel shader
            // alone is linked with SpriteBatch's GLSL 1.10 vertex shader and keeps that version.
            string version = fx.Techniques.All(t => t.Vs >= 0) ? "#version 130\n" : "";
            w.Write(fx.Shaders.Count);
            foreach (Shader shader in fx.Shaders)
            {
                char stage = shader.Vertex ? 'v' : 'p';
                string glsl = version + (registers.ContainsKey(stage) ? "uniform vec4 " + stage + "s_uniforms_vec4[" + registers[stage] + "];\n" : "") +
                    (shader.Vertex ? "uniform vec4 posFixup;\n" : shader.Inputs.Length > 0 ? "uniform sampler2D ps_s0;\n" : "") + shader.Glsl;
                w.Write(shader.Vertex);
                w.Write(glsl.Length);
                w.Write(Encoding.ASCII.GetBytes(glsl));
                w.Write((byte)(shader.Vertex ? 0 : shader.Inputs.Length));
                foreach ((string name, int slot, int parameter) in shader.Vertex ? new (string, int, int)[0] : shader.Inputs)
                {
                    w.Write((byte)0);
                    w.Write((byte)slot);
                    w.Write((byte)slot);
                    w.Write(false);
                    w.Write(name);
                    w.Write((byte)parameter);
                }
                bool hasBuffer = registers.ContainsKey(stage);
                w.Write((byte)(hasBuffer ? 1 : 0));
                if (hasBuffer)
                {
                    w.Write((byte)buffers.IndexOf(stage));
                }
                w.Write((byte)(shader.Vertex ? shader.Inputs.Length : 0));
                foreach ((string name, int usage, int index) in shader.Vertex ? shader.Inputs : new (string, int, int)[0])
                {
                    w.Write(name);
                    w.Write((byte)usage);
                    w.Write((byte)index);
                    w.Write((short)0);
                }
            }

            w.Write(fx.Params.Count);
            fx.Params.ForEach(p => WriteParam(w, p, p.Count));

            w.Write(fx.Techniques.Count);
            foreach ((string name, int vs, int ps) in fx.Techniques)
            {
                w.Write(name);
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(vs);
                w.Write(ps);
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }
            w.Write(0x5846474D);

            byte[] body = ((MemoryStream)w.BaseStream).ToArray();
            Xnb x = new Xnb();
            x.Obj(Xnb.Ns + "EffectReader");
            x.W.Write(body.Length + 10);
            x.W.Write(0x5846474D);
            x.W.Write((byte)10);
            x.W.Write((byte)0);
            // The effect key must differ between effects: MonoGame caches effects by it.
            x.W.Write(body.Aggregate(17, (hash, b) => unchecked(hash * 31 + b)));
            x.W.Write(body);
            x.Save(path, new string[0], 0);
        }

        private static int Registers(Param p)
        {
            return Math.Max(p.Count, 1) * (p.Kind == "m" ? 4 : 1);
        }

        /// <summary>
        /// Class, type, name, semantic, annotations, rows, columns, elements, struct members, and
        /// the zeroed initial value of a float parameter.
        /// </summary>
        private static void WriteParam(BinaryWriter w, Param p, int count)
        {
            int rows = p.Kind == "m" ? 4 : p.Kind == "t" ? 0 : 1;
            int columns = p.Kind == "m" ? 4 : p.Kind == "t" ? 0 : p.Kind == "f" ? 1 : p.Kind[1] - '0';
            w.Write((byte)(p.Kind == "m" ? 2 : p.Kind == "t" ? 3 : p.Kind == "f" ? 0 : 1));
            w.Write((byte)(p.Kind == "t" ? 7 : 3));
            w.Write(count == p.Count ? p.Name : "");
            w.Write("");
            w.Write(0);
            w.Write((byte)rows);
            w.Write((byte)columns);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteParam(w, p, 0);
            }
            w.Write(0);
            if (count == 0 && p.Kind != "t")
            {
                for (int i = 0; i < rows * columns; i++)
                {
                    w.Write(0f);
                }
            }
        }
    }
}

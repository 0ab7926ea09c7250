using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace TentacleUprising.Pipeline
{
    /// <summary>
    /// Builds an effect for DesktopGL from a GLSL effect source (read by the EffectImporter) into
    /// the MGFX bytes (version 11, OpenGL) that MonoGame's Effect reads. The source is blocks of
    /// GLSL 1.10 under lines starting with @; lines before the first block are comments:
    ///   @param TYPE NAME[N] clamp  a parameter; TYPE is float, float2, float3, float4, int,
    ///                              float4x4 or texture; [N] makes an array; textures wrap unless
    ///                              clamp is given.
    ///   @code NAME                 GLSL that shaders include by name.
    ///   @vertex NAME CODE...       a vertex shader: the named code blocks, then this block.
    ///   @pixel NAME CODE...        a pixel shader, the same way.
    ///   @technique NAME VERTEX PIXEL  a technique of one pass, which sets no device state.
    /// Each shader sees the parameters it names as macros of the same name over one uniform vec4
    /// array (an array as NAME(i), an int as int, a float4x4 as a mat4 for row-vector products
    /// v * M) and its textures as sampler2D uniforms of the same name. Vertex shaders end with
    /// SetPosition(clip position, Direct3D style), which applies MonoGame's posFixup, and name
    /// their attributes by usage and index, e.g. attribute vec4 Position0.
    /// </summary>
    [ContentProcessor(DisplayName = "GLSL Effect")]
    public class GlslEffectProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        /// <summary>
        /// Per TYPE: parameter class (Scalar 0, Vector 1, Matrix 2, Object 3), parameter type
        /// (Int32 2, Single 3, Texture2D 7), rows (also the vec4 slots a value takes), columns, and
        /// the GLSL reading it from the vec4 slots {0}..{3}.
        /// </summary>
        private static readonly Dictionary<string, (byte Class, byte Type, byte Rows, byte Columns, string Glsl)> s_types =
            new Dictionary<string, (byte, byte, byte, byte, string)>
            {
                { "float", (0, 3, 1, 1, "{0}.x") },
                { "float2", (1, 3, 1, 2, "{0}.xy") },
                { "float3", (1, 3, 1, 3, "{0}.xyz") },
                { "float4", (1, 3, 1, 4, "{0}") },
                { "int", (0, 2, 1, 1, "int({0}.x)") },
                { "float4x4", (2, 3, 4, 4, "mat4({0}, {1}, {2}, {3})") },
                { "texture", (3, 7, 0, 0, null) },
            };

        /// <summary>
        /// VertexElementUsage values by name, from Position (0) on.
        /// </summary>
        private static readonly string[] s_usages = { "Position", "Color", "TextureCoordinate", "Normal" };

        private const string POS_FIXUP =
            "uniform vec4 posFixup;\n" +
            "void SetPosition(vec4 p)\n" +
            "{\n" +
            "    gl_Position = vec4(p.x, p.y * posFixup.y, p.z * 2.0 - p.w, p.w);\n" +
            "    gl_Position.xy += posFixup.zw * p.w;\n" +
            "}\n";

        private class Param
        {
            public string Type;
            public string Name;
            public int Count;
            public bool Clamp;
        }

        private class Block
        {
            public string Kind;
            public string Name;
            public string[] Includes;
            public StringBuilder Text = new StringBuilder();
        }

        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            List<Param> parameters = new List<Param>();
            List<Block> blocks = new List<Block>();
            List<string[]> techniques = new List<string[]>();
            Block block = null;
            foreach (string line in input.EffectCode.Split('\n'))
            {
                string[] words = line.Split(new[] { ' ', '\t', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0 || !words[0].StartsWith("@"))
                {
                    block?.Text.AppendLine(line.TrimEnd('\r'));
                    continue;
                }
                block = null;
                Match m = Regex.Match(words.Length > 2 ? words[2] : "", @"^(\w+)(?:\[(\d+)\])?$");
                if (words[0] == "@param" && m.Success && s_types.ContainsKey(words[1]))
                {
                    parameters.Add(new Param
                    {
                        Type = words[1],
                        Name = m.Groups[1].Value,
                        Count = m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0,
                        Clamp = words.Contains("clamp")
                    });
                }
                else if (words[0] == "@technique" && words.Length == 4)
                {
                    techniques.Add(words);
                }
                else if ((words[0] == "@code" || words[0] == "@vertex" || words[0] == "@pixel") && words.Length > 1)
                {
                    block = new Block { Kind = words[0], Name = words[1], Includes = words.Skip(2).ToArray() };
                    blocks.Add(block);
                }
                else
                {
                    throw new InvalidContentException("Bad line: " + line, input.Identity);
                }
            }

            // Shaders first (they decide the constant buffers, which MGFX stores before them).
            List<Block> shaders = blocks.Where(b => b.Kind != "@code").ToList();
            MemoryStream buffers = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(buffers);
            MemoryStream shaderData = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(shaderData);
            int bufferCount = 0;
            foreach (Block shader in shaders)
            {
                bool vertex = shader.Kind == "@vertex";
                string code = string.Concat(shader.Includes.Select(n => Find(blocks, n, input).Text)) + shader.Text;
                string uniforms = vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
                StringBuilder head = new StringBuilder(vertex ? POS_FIXUP : "");
                List<int> used = new List<int>();
                List<int> offsets = new List<int>();
                List<int> samplers = new List<int>();
                int slots = 0;
                for (int i = 0; i < parameters.Count; i++)
                {
                    Param p = parameters[i];
                    if (!Regex.IsMatch(code, @"\b" + p.Name + @"\b"))
                    {
                        continue;
                    }
                    if (p.Type == "texture")
                    {
                        samplers.Add(i);
                        head.AppendLine("uniform sampler2D " + p.Name + ";");
                        continue;
                    }
                    string index = p.Count > 0 ? " + (i)" : "";
                    object[] vec4s = Enumerable.Range(slots, 4).Select(s => uniforms + "[" + s + index + "]").ToArray();
                    head.AppendLine("#define " + p.Name + (p.Count > 0 ? "(i) (" : " (") +
                        string.Format(s_types[p.Type].Glsl, vec4s) + ")");
                    used.Add(i);
                    offsets.Add(slots * 16);
                    slots += s_types[p.Type].Rows * Math.Max(p.Count, 1);
                }
                if (slots > 0)
                {
                    head.Insert(0, "uniform vec4 " + uniforms + "[" + slots + "];\n");
                    bw.Write(uniforms);
                    bw.Write((short)(slots * 16));
                    bw.Write(used.Count);
                    for (int i = 0; i < used.Count; i++)
                    {
                        bw.Write(used[i]);
                        bw.Write((ushort)offsets[i]);
                    }
                    bufferCount++;
                }

                sw.Write(vertex);
                sw.Write(Path.GetFileName(input.Identity.SourceFilename));
                sw.Write(shader.Name);
                byte[] glsl = Encoding.ASCII.GetBytes(head + code);
                sw.Write(glsl.Length);
                sw.Write(glsl);
                sw.Write((byte)samplers.Count);
                for (int slot = 0; slot < samplers.Count; slot++)
                {
                    // A Sampler2D in texture and sampler slot, then a sampler state: address mode
                    // Clamp (1) or Wrap (0) in U, V and W, border colour 0, filter Linear (0), max
                    // anisotropy 4, max mip level 0, mip bias 0.
                    Param p = parameters[samplers[slot]];
                    byte address = (byte)(p.Clamp ? 1 : 0);
                    sw.Write((byte)0);
                    sw.Write((byte)slot);
                    sw.Write((byte)slot);
                    sw.Write(true);
                    sw.Write(new byte[] { address, address, address, 0, 0, 0, 0, 0 });
                    sw.Write(4);
                    sw.Write(0);
                    sw.Write(0f);
                    sw.Write(p.Name);
                    sw.Write((byte)samplers[slot]);
                }
                sw.Write((byte)(slots > 0 ? 1 : 0));
                if (slots > 0)
                {
                    sw.Write((byte)(bufferCount - 1));
                }
                MatchCollection attributes = Regex.Matches(code, @"attribute\s+\w+\s+([A-Za-z]+)(\d+)\s*;");
                sw.Write((byte)attributes.Count);
                foreach (Match a in attributes)
                {
                    sw.Write(a.Groups[1].Value + a.Groups[2].Value);
                    sw.Write((byte)Array.IndexOf(s_usages, a.Groups[1].Value));
                    sw.Write(byte.Parse(a.Groups[2].Value));
                    sw.Write((short)0);
                }
            }

            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            w.Write(bufferCount);
            w.Write(buffers.ToArray());
            w.Write(shaders.Count);
            w.Write(shaderData.ToArray());
            w.Write(parameters.Count);
            foreach (Param p in parameters)
            {
                WriteParameter(w, p, p.Name, p.Count);
            }
            w.Write(techniques.Count);
            foreach (string[] t in techniques)
            {
                // Name, no annotations, one pass "P0" with no annotations, its two shaders.
                w.Write(t[1]);
                w.Write(0);
                w.Write(1);
                w.Write("P0");
                w.Write(0);
                w.Write(shaders.IndexOf(Find(blocks, t[2], input)));
                w.Write(shaders.IndexOf(Find(blocks, t[3], input)));
                // No blend, depth-stencil or rasterizer state.
                w.Write(false);
                w.Write(false);
                w.Write(false);
            }

            MemoryStream mgfx = new MemoryStream();
            BinaryWriter mw = new BinaryWriter(mgfx);
            byte[] bodyBytes = body.ToArray();
            mw.Write(Encoding.ASCII.GetBytes("MGFX"));
            mw.Write((byte)11);
            mw.Write((byte)0);
            mw.Write(BitConverter.ToInt32(MD5.HashData(bodyBytes), 0));
            mw.Write(bodyBytes);
            mw.Write(Encoding.ASCII.GetBytes("MGFX"));
            return new CompiledEffectContent(mgfx.ToArray());
        }

        private static Block Find(List<Block> blocks, string name, EffectContent input)
        {
            Block block = blocks.Find(b => b.Name == name);
            if (block == null)
            {
                throw new InvalidContentException("No block named " + name, input.Identity);
            }
            return block;
        }

        /// <summary>
        /// Writes a parameter as Effect.ReadParameters reads it: an array holds count elements,
        /// each with no name; other values start at zero, and textures hold no data.
        /// </summary>
        private static void WriteParameter(BinaryWriter w, Param p, string name, int count)
        {
            var type = s_types[p.Type];
            w.Write(type.Class);
            w.Write(type.Type);
            w.Write(name);
            w.Write("");
            w.Write(0);
            w.Write(type.Rows);
            w.Write(type.Columns);
            w.Write(count);
            for (int i = 0; i < count; i++)
            {
                WriteParameter(w, p, "", 0);
            }
            w.Write(0);
            if (count == 0 && p.Type != "texture")
            {
                w.Write(new byte[4 * type.Rows * type.Columns]);
            }
        }
    }
}

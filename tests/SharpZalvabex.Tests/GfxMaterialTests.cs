/*
 * Checks the managed material layer against the native library: parameter and texture slots on a
 * Material, the shader a Material resource takes from its definition text, how ICBMaterial packs
 * uniforms into its byte buffer, and the static shader compile-progress callback. Each test
 * creates its own native objects and disposes them at the end. The progress test also resets the
 * static callback and flag it changes, since every shader load in the process shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpZalvabexGfx;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class GfxMaterialTests
    {
        [Fact]
        public void ParameterSetOnAMaterialReadsBackBySlotAndChannel()
        {
            var m = new Material(false, "minimal", Guid.NewGuid());
            // Four floats fill one vec4 slot named tint, so channel index 2 reads back the third
            // value, 3.
            m.setParameterF("tint", 1, 2, 3, 4);
            Assert.Equal(3f, m.getParameterF("tint", 2));
            // The material carries the prefixed name; its shader slot gets the bare one.
            Assert.Equal("sharpmtl_minimal", m.getName());
            Assert.Equal("minimal", m.getShaderName());
            Assert.Equal(Shader.findByName("minimal").getShaderNativePtr(), m.getShader().getShaderNativePtr());

            UNIFORMPARAMTYPE type = UNIFORMPARAMTYPE.kFLOAT;
            bool hide = true;
            // type and hide start at values the call must overwrite, so the asserts prove slot 0
            // was really read.
            Assert.True(m.getSlotName(0, ref type, ref hide, out string name));
            Assert.Equal("tint", name);
            Assert.Equal(UNIFORMPARAMTYPE.kVEC4, type);
            Assert.False(hide);
            // Past the last slot every output is reset.
            Assert.False(m.getSlotName(1, ref type, ref hide, out name));
            Assert.Equal(UNIFORMPARAMTYPE.kINVALID, type);

            // The instance points back at the same native material, compared here by the _native
            // handle.
            var inst = new MaterialInstance(m);
            Assert.Equal(m._native, inst.getBaseMaterial()._native);
            inst.Dispose();
            m.Dispose();
        }

        [Fact]
        public void MaterialResourceTakesTheShaderItsDefTextNamesAndIsAnErrorWithout()
        {
            // A fresh catalog is set up before the resource is built. The definition text is kept
            // exactly as given, and its shader line picks the shader named map.
            GameData.Roms.NewCatalog();
            var named = new Mellero.Common.Resource.Material();
            named.setText("shader map\n");
            Assert.Equal("map", named.getMaterial().getShaderName());
            Assert.Equal("shader map\n", named.getMaterial().getDefText());
            Assert.False(named.IsError());
            Assert.True(new Mellero.Common.Resource.Material().IsError());
        }

        [Fact]
        public void TextureSlotHoldsTheTextureAndANullTextureClearsIt()
        {
            var m = new Material("", Guid.NewGuid(), "slots");
            var tex = new Texture();
            tex.create(2, 2, false, 1);
            m.setTexture("albedo", tex);
            // getTexture returns a separate wrapper that isEqual to the one set, and that wrapper
            // is disposed on its own at the end.
            Texture got = m.getTexture("albedo");
            Assert.True(got.isEqual(tex));
            Assert.True(m.getTexture(0).isEqual(tex));
            Assert.Equal(UNIFORMPARAMTYPE.kTEXTURE, m.getSlotType("albedo"));
            // Setting null empties the slot: the lookup then returns null and the file name
            // becomes empty.
            m.setTexture("albedo", null);
            Assert.Null(m.getTexture("albedo"));
            Assert.Equal("", m.getTextureFileName("albedo"));
            got.Dispose();
            tex.Dispose();
            m.Dispose();
        }

        [Fact]
        public void IcbUniformsAreWrittenIntoTheMaterialBufferOnlyWithAShader()
        {
            var icb = new ICBMaterial();
            // A bare Shader declares no uniforms, so writeUniform finds no slot for a and the
            // buffer stays all zero.
            icb._shader = new Shader();
            icb.writeUniform("a", 1f, 2f);
            Assert.All(icb._materialUniform, b => Assert.Equal(0, b));

            icb._shader = Shader.loadFromSource("icbtest", "uniform vec2 a; uniform float b;");
            icb.writeUniform("a", 1f, 2f);
            icb.writeUniform("b", 5f);
            icb.writeUniform("a", 3f, 4f);
            // With a vec2 at byte 0 and a float at byte 16, the second write of a replaces 1, 2
            // with 3, 4 in place. Bytes 8 to 15 stay zero, b reads 5, and the whole local buffer
            // is 32 bytes.
            Assert.Equal(new[] { 3f, 4f, 0f, 0f, 5f }, new[] { 0, 4, 8, 12, 16 }.Select(o => BitConverter.ToSingle(icb._materialUniform, o)));
            Assert.Equal(32u, icb._shader.GetLocalUniformBufferSize());
            icb._shader.Delete();
            icb.Dispose();
        }

        [Fact]
        public void CompileProgressReachesTheCallbackUnlessSuppressed()
        {
            var seen = new List<string>();
            // The list is touched only under its lock, both in the callback and in the checks.
            Shader.SetCompileProgressCallback((cur, total, n) => { lock (seen) seen.Add(n); });
            Shader.loadFromSource("progress_shown", "");
            // Suppression is switched off again before the callback is cleared, so later loads are
            // not affected. Once the callback is null, progress_after reaches nobody.
            Shader.SuppressCompileProgress = true;
            Shader.loadFromSource("progress_hidden", "");
            Shader.SuppressCompileProgress = false;
            Shader.SetCompileProgressCallback(null);
            Shader.loadFromSource("progress_after", "");
            lock (seen)
            {
                Assert.Contains("progress_shown", seen);
                Assert.DoesNotContain("progress_hidden", seen);
                Assert.DoesNotContain("progress_after", seen);
            }
        }
    }
}

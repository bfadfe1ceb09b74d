/*
 * Checks two things about the asset registry. It must report a texture bound to a material's
 * normal-map slot. It must also include a texture registered without a catalog entry among those
 * made into the engine's internal format.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharpZalvabexBase;
using SharpZalvabexGfx;
using SharpZalvabexPlatform;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class AssetTests
    {
        [Fact]
        public void TexturesBoundToNormalMapSlotsAreFoundAndUncatalogedOnesReportedWhenMade()
        {
            var m = new Material("", Guid.NewGuid(), "bumpy");
            Texture albedo = new Texture(), normal = new Texture();
            albedo.create(2, 2, false, 1);
            normal.create(2, 2, false, 1);
            // Only the slot name separates the two textures: the one set under NMap is expected to
            // be found and the one under AMap is not.
            m.setTexture("AMap", albedo);
            m.setTexture("NMap", normal);
            Texture[] found = Asset.findTexturesBoundAsNormal();
            Assert.Contains(found, t => t.isEqual(normal));
            Assert.DoesNotContain(found, t => t.isEqual(albedo));

            var made = new List<string>();
            Asset.registerUncatalogedTexture("uncataloged.png", Guid.NewGuid());
            // made.Add collects each name the creation callback reports for the PC target.
            Asset.createAllAssetsInternalFormat(made.Add, Target.PC);
            Assert.Contains("uncataloged.png", made);
            m.Dispose();
            albedo.Dispose();
            normal.Dispose();
        }
    }
}

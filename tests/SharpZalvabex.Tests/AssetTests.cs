using System;
using System.Collections.Generic;
using SharpZalvabexBase;
using SharpZalvabexPlatform;
using Xunit;

namespace SharpZalvabex.Tests
{
    public class AssetTests
    {
        [Fact]
        public void ResourceServerKeepsItsPathListsAndBringsAPathToTheFront()
        {
            var server = new StdResourceServer();
            server.addTexturePath("tex/a");
            server.addTexturePath("tex/b");
            server.addShaderPath("shader/a");
            server.bringToFront("tex/b");
            Assert.Equal(new[] { "tex/b", "tex/a" }, server.getTextureList());
            Assert.Equal(new[] { "shader/a" }, server.getShaderList());
            server.Release();
        }

        [Fact]
        public void UncatalogedTexturesAreMadeOnceOutsideUncreatableSections()
        {
            Guid a = Guid.NewGuid(), b = Guid.NewGuid();
            int before = Asset.getCountRequiredInternalFormatCreate(Target.PC);
            Asset.registerUncatalogedTexture("a.png", a);
            Asset.registerUncatalogedTexture("b.png", b);
            Assert.Equal(before + 2, Asset.getCountRequiredInternalFormatCreate(Target.PC));

            var made = new List<string>();
            Asset.beginInternalFormatUncreatableSection();
            Assert.False(Asset.isInternalFormatCreatable());
            Assert.False(Asset.isInternalFormatFileCreateRequired((SharpZalvabexGfx.Texture)null, Target.PC));
            Asset.createAllAssetsInternalFormat(made.Add, Target.PC);
            Assert.Empty(made);
            Asset.endInternalFormatUncreatableSection(true);

            Asset.createAllAssetsInternalFormat(made.Add, Target.PC);
            Assert.Contains("a.png", made);
            Assert.Contains("b.png", made);
            Asset.reloadUncatalogedTexture("c.png", a);
            made.Clear();
            Asset.createAllAssetsInternalFormat(made.Add, Target.PC);
            Assert.Equal(new[] { "c.png" }, made);
        }
    }
}

using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;
using Rectangle = SharpZalvabexMath.Rectangle;

namespace SharpZalvabex.Tests
{
    public class GfxTextureTests
    {
        // A queued SpriteBatch record as the native stand-in keeps it (stubs/zalvabexCore/sprite.c).
        [StructLayout(LayoutKind.Sequential)]
        struct SpriteRecord
        {
            public int kind, zorder, clip, masked;
            public IntPtr tex;
            public Matrix4 mtx;
            public Vector2 ofs, size, uv0, uv1;
            public SharpZalvabexGfx.Color color;
            public Rectangle clipRect;
            public IntPtr shader;
        }

        // Test-only export of the stand-in: reads queued record i back and returns the queue length.
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexGfxSpriteBatchTestGetRecord(IntPtr spritebatch, int index, out SpriteRecord record);

        static string WritePng(int w, int h)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".png");
            using (var bmp = new System.Drawing.Bitmap(w, h)) bmp.Save(path, ImageFormat.Png);
            return path;
        }

        [Fact]
        public void PngLoadsWithItsSizeAndIsReleasedAtZeroReferences()
        {
            string path = WritePng(5, 3);
            Texture a = Texture.load(path, false, TEXTURESHAPE.k2D, TEXTUREUSAGE.k2D);
            Assert.Equal(5, a.getWidth());
            Assert.Equal(3, a.getHeight());
            Assert.Equal(Path.GetFileName(path), a.getFileName());

            // A second load shares the texture; a wrapper of its handle adds only an external reference.
            Texture b = Texture.load(path, false, TEXTURESHAPE.k2D, TEXTUREUSAGE.k2D);
            Assert.True(a.isEqual(b));
            Assert.Equal(4, a.getRef());
            Texture c = a.makeNewReference();
            c.Dispose();
            c.Dispose();
            Assert.Equal(4, a.getRef());
            a.Dispose();
            Assert.Equal(2, b.getRef());
            b.Dispose();

            // Released at zero: the next load makes a new texture with only its own references.
            Texture d = Texture.load(path, false, TEXTURESHAPE.k2D, TEXTUREUSAGE.k2D);
            Assert.Equal(2, d.getRef());
            d.Dispose();
            Assert.Null(Texture.load(path + ".missing", false, TEXTURESHAPE.k2D, TEXTUREUSAGE.k2D));

            // A created texture holds the same two references as a loaded one.
            var e = new Texture();
            e.create(2, 2, false, 1);
            Assert.Equal(2, e.getRef());
            e.Dispose();
        }

        [Fact]
        public void StoredPixelsReadBackFromTheSourceWindow()
        {
            var t = new Texture();
            t.create(4, 2, TEXTUREFFORMAT.kRGBA, 1);
            var src = new uint[16 * 3];
            for (uint i = 0; i < src.Length; i++) src[i] = i;
            t.enableWrite();
            // No staging memory from the delayed store, so the same window goes through the immediate store.
            t.storeSubPixel2DDelay(0, 0, 4, 2, src, TEXTUREFFORMAT.kRGBA, 2, 1, 16, 0);
            t.apply();
            t.getColor(out uint[] level0, 0);
            Assert.Equal(new uint[] { 18, 19, 20, 21, 34, 35, 36, 37 }, level0);
            t.Dispose();
        }

        [Fact]
        public void SpriteReachesTheBatchWithFlippedVAndTheClipRectangle()
        {
            var tex = new Texture();
            tex.create(16, 8, false, 1);
            var sb = new SpriteBatch();
            Matrix4 m = SpriteBatch.makeMatrix(7, 9, 0, 0, 0, 1, 1, 0, 0);

            sb.pushClip(Matrix4.identity(), 10, 20, 50, 30, false);
            sb.drawSprite(m, tex, 1, 2, 16, 8, 0.25f, 0.1f, 0.75f, 0.9f, 0.5f, 0.6f, 0.7f, 0.8f, 3, null, true);
            sb.drawLineRect(m, 0, 0, 4, 4, 1, 1, 1, 1, 0);
            sb.popClip();

            Assert.Equal(2, zalvabexGfxSpriteBatchTestGetRecord(sb.getNativePointer(), 0, out SpriteRecord r));
            Assert.Equal(tex._native, r.tex);
            Assert.Equal(7, r.mtx.m30);
            Assert.Equal(0.25f, r.uv0.x);
            Assert.Equal(0.9, r.uv0.y, 5);
            Assert.Equal(0.1, r.uv1.y, 5);
            Assert.Equal(new[] { 10f, 20f, 60f, 50f }, new[] { r.clipRect.x1, r.clipRect.y1, r.clipRect.x2, r.clipRect.y2 });
            Assert.Equal(0.8f, r.color.a);
            Assert.Equal(3, r.zorder);
            // Line rectangles never clip.
            zalvabexGfxSpriteBatchTestGetRecord(sb.getNativePointer(), 1, out r);
            Assert.Equal(0, r.clip);

            sb.Release();
            tex.Dispose();
        }
    }
}

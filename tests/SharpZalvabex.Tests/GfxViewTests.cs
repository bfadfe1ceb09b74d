/*
 * Drives GameView through the native core and reads back what it passed on. Settings are checked
 * through Kept, which asks the native side for the raw 4-byte values last stored under a key.
 * Frames, screenshots, picks, draw hooks and the manipulator are checked through their own
 * outputs. Most tests follow the same order: create a view, set state, draw or capture, assert,
 * then dispose. Hook and Pixels let the draw-hook test see which hook points fire and what ends up
 * in a small temporary framebuffer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using SharpZalvabexGfx;
using SharpZalvabexMath;
using Xunit;
using Color = SharpZalvabexGfx.Color;

namespace SharpZalvabex.Tests
{
    public class GfxViewTests
    {
        // Test-only export of the stand-in: reads back the value a setter kept on a view.
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexStandInGetValue(GameView view, string key, byte[] value, int size);

        // What the stand-in keeps under key: count values of 4 bytes each (float or int).
        static T[] Kept<T>(GameView v, string key, int count)
        {
            var bytes = new byte[count * 4];
            // Any result but 1 fails the test here, before the untouched buffer could be read back
            // as zeros.
            Assert.Equal(1, zalvabexStandInGetValue(v, key, bytes, bytes.Length));
            var value = new T[count];
            // BlockCopy reinterprets the raw bytes as T, so T must be a 4-byte primitive such as
            // float or int; count * 4 bytes then make exactly count values.
            Buffer.BlockCopy(bytes, 0, value, 0, bytes.Length);
            return value;
        }

        /// <summary>
        /// Flattens a Color in the same r, g, b, a order the native side keeps.
        /// </summary>
        static float[] Rgba(Color c) => new[] { c.r, c.g, c.b, c.a };

        [Fact]
        public void CameraAndLightsComeBackThroughSaveAndRestore()
        {
            var v = new GameView();
            // The view matrix is a pure translation by (1, 2, 3), so elements 12 to 14 of the 16
            // kept floats must read 1, 2, 3.
            Matrix4 proj = Matrix4.perspectiveFOV(60, 1.5f, 0.1f, 100), view = Matrix4.translate(1, 2, 3);
            var sun = new Color(1, 0.9f, 0.8f, 1);
            var black = new Color(0, 0, 0, 1);
            v.setCamera(proj, view);
            v.setDirectionalLightColor(sun);
            v.setAmbientLight(new Color(0.1f, 0.2f, 0.3f, 1));
            v.setViewport(0, 0, 640, 360);
            // Threshold level 3 and fade 25 are what the later Skip(12) check expects to see sent
            // as 70 and 25.
            v.setSSAOParam(1, 0, 1, 1, 8, 1, black, SSAOALGORITHM.VIEWADJUST, SSAOBLURTYPE.BILATERAL, 3, 25);
            v.save();
            v.setCamera(Matrix4.identity(), Matrix4.identity());
            v.setDirectionalLightColor(black);
            v.setViewport(0, 0, 320, 180);
            // Default enums and a zero level overwrite every value that save captured, so the
            // asserts can only pass through restore.
            v.setSSAOParam(1, 0, 1, 1, 8, 1, black, default, default, 0, 0);
            // Clearing drops only the engine's settings; the snapshot still restores them.
            v.clearSettings();
            v.restore();
            Assert.Equal(proj, v.getCameraProj());
            Assert.Equal(view, v.getCameraView());
            Assert.Equal(new[] { 1f, 2, 3 }, Kept<float>(v, "view", 16).Skip(12).Take(3));
            Assert.Equal(Rgba(sun), Kept<float>(v, "SetDirectionalLightColor", 4));
            Assert.Equal(new[] { 0.1f, 0.2f, 0.3f, 1 }, Kept<float>(v, "SetAmbientLight", 4));
            Assert.Equal(new[] { 0, 0, 640, 360 }, Kept<int>(v, "viewport", 4));
            // Algorithm and blur type, then the threshold sent for level 3 and the fade distance.
            Assert.Equal(new[] { 1, 1 }, Kept<int>(v, "SetSSAOParam", 14).Skip(10).Take(2));
            Assert.Equal(new[] { 70f, 25 }, Kept<float>(v, "SetSSAOParam", 14).Skip(12));
            // A save allows one restore.
            v.setDirectionalLightColor(black);
            // This restore follows one already used, so it changes nothing and the black just set
            // is still kept.
            v.restore();
            Assert.Equal(Rgba(black), Kept<float>(v, "SetDirectionalLightColor", 4));
            // Wrappers of the main and the task view do not own it: disposing them keeps it alive.
            GameView.setMainGameView(v);
            GameView.getMainGameView().Dispose();
            var sb = new SpriteBatch();
            // Handing a sprite batch to the task view must not replace or free the main view
            // either.
            GameView.setSpriteBatchToTaskGameView(sb);
            Assert.Equal(v.DangerousGetHandle(), GameView.getMainGameView().DangerousGetHandle());
            sb.Release();
            v.Dispose();
        }

        [Fact]
        public void SsaoLinearThresholdLevelIsClampedIntoItsTable()
        {
            var v = new GameView();
            // Each pair is (level, threshold sent). Level 2 gives 60, while -3 clamps to the
            // lowest entry, 40, and 9 clamps to the highest, 80.
            foreach (var (level, sent) in new[] { (2, 60f), (-3, 40f), (9, 80f) })
            {
                v.setSSAOParam(1, 0, 1, 1, 8, 1, new Color(0, 0, 0, 1), default, default, level, 10);
                Assert.Equal(sent, Kept<float>(v, "SetSSAOParam", 14)[12]);
            }
            v.Dispose();
        }

        [Fact]
        public void ScreenshotWritesTheViewsPixelsAtTheWholePathAndOnlyReportsABadPath()
        {
            var v = new GameView();
            v.setViewportSize(3, 2);
            v.setBackGroundColor(new Color(1, 0.5f, 0, 1));
            // The file name contains spaces, so finding the file at path shows the whole string
            // was used.
            string path = Path.Combine(Path.GetTempPath(), "screenshot of a game view " + Guid.NewGuid().ToString("N") + ".png");
            v.createScreenShot(path);
            using (var bmp = new System.Drawing.Bitmap(path))
            {
                Assert.Equal(3, bmp.Width);
                Assert.Equal(2, bmp.Height);
                // Green 0.5 is stored as 128. Checking the far corner (2, 1) shows the whole 3 by
                // 2 view was written, not just its first pixel.
                Assert.Equal(System.Drawing.Color.FromArgb(255, 128, 0).ToArgb(), bmp.GetPixel(2, 1).ToArgb());
            }
            File.Delete(path);
            // A path that cannot be written is only reported.
            v.createScreenShot("");
            v.Dispose();
        }

        [Fact]
        public void CaptureFramePicksAndHilightIdsReadBackOnlyOnceTheViewHasThem()
        {
            var v = new GameView();
            var color = new uint[] { 5, 5, 5, 5, 5 };
            var depth = new uint[5];
            // Without a capture frame the call leaves both arrays as they were, so color[0] keeps
            // its 5.
            v.getCaptureFrame(color, depth);
            Assert.Equal(5u, color[0]);
            Assert.Null(v.getHilightPicupIDs());
            LocalLight under = new LocalLight(), over = new LocalLight();
            under.setPickupID(3);
            over.setPickupID(4);
            var ids = new ushort[2];
            var depths = new float[2];
            // No pickup frame has been added yet, so no hit is reported.
            Assert.Equal(0, v.pickupDetail(0.5f, 0.5f, ids, new Vector3[2], depths));

            // Lists of exactly the number of hits are filled, the top one first.
            v.addPickupFrame(2);
            // over got its ID after under and comes back first as the top hit; both depths read 1.
            Assert.Equal(2, v.pickupDetail(0.5f, 0.5f, ids, new Vector3[2], depths));
            Assert.Equal(new ushort[] { 4, 3 }, ids);
            Assert.Equal(new[] { 1f, 1 }, depths);
            under.Dispose();
            over.Dispose();

            v.setBackGroundColor(new Color(0, 1, 0, 1));
            // A 2 by 2 capture fills only the first four entries with the green background, packed
            // with the red byte lowest as 0xff00ff00. The fifth entry keeps its 5.
            v.addCaptureFrame(2, 2);
            v.getCaptureFrame(color, depth);
            Assert.Equal(new uint[] { 0xff00ff00, 0xff00ff00, 0xff00ff00, 0xff00ff00, 5 }, color);
            v.addHilightPickupID(7);
            v.addHilightPickupID(9);
            // IDs come back in the order they were added; once cleared, the list is null again
            // rather than empty.
            Assert.Equal(new ushort[] { 7, 9 }, v.getHilightPicupIDs());
            v.clearHilightPickupID();
            Assert.Null(v.getHilightPicupIDs());
            v.Dispose();
        }

        /// <summary>
        /// Records every hook point it is called at. Only at kAfterOpaque does it clear its own 2
        /// by 2 temporary framebuffer to red through the command buffer it is handed.
        /// </summary>
        class Hook : GameViewDrawHook
        {
            public List<GameViewDrawHookPoint> points = new List<GameViewDrawHookPoint>();
            public Framebuffer fb = Framebuffer.getTemporaryFramebuffer(TEXTUREFFORMAT.kRGBA, TEXTUREFFORMAT.kDEPTH24_STENCIL8, 2, 2);

            public override void gameviewHookDraw(InternalCommandBuffer icb, GameViewDrawHookPoint point)
            {
                points.Add(point);
                if (point == GameViewDrawHookPoint.kAfterOpaque)
                {
                    icb.bindFramebuffer(fb);
                    icb.clearFramebuffer(1, 0, 0, 1, true, true, false);
                    icb.bindFramebuffer(null);
                }
            }
        }

        static uint[] Pixels(Framebuffer fb)
        {
            var px = new uint[4];
            // Reads the whole 2 by 2 area as four packed RGBA8 values.
            fb.readPixelsRGBAU8(0, 0, 0, 2, 2, px);
            return px;
        }

        [Fact]
        public void DrawHookIsCalledAtEachPointWhenTheViewDrawsAndItsCommandsRun()
        {
            var v = new GameView();
            var h = new Hook();
            v.addDrawHook(h);
            v.draw(false, 1);
            // One draw calls the hook at six points, in enum order 0 to 5, and the red clear packs
            // to 0xff0000ff.
            Assert.Equal(Enumerable.Range(0, 6).Select(i => (GameViewDrawHookPoint)i), h.points);
            Assert.All(Pixels(h.fb), p => Assert.Equal(0xff0000ffu, p));

            // A command buffer given to the view runs at its event of the next draw, once.
            v.removeDrawHook(h);
            var icb = new InternalCommandBuffer();
            icb.begin();
            icb.bindFramebuffer(h.fb);
            icb.clearFramebuffer(0, 0, 1, 1, true, false, false);
            InternalCommandBufferHandle handle = icb.close();
            v.addDrawCommand(DrawEvent.AfterTranslucent, handle);
            // The view takes the buffer over and zeroes the handle's pointer, so the caller has
            // nothing left to release.
            Assert.Equal(IntPtr.Zero, handle._obj);
            v.draw(false, 1);
            // The removed hook is not called again, so the count stays at six, while the buffer's
            // blue clear (0xffff0000) now fills fb.
            Assert.Equal(6, h.points.Count);
            Assert.All(Pixels(h.fb), p => Assert.Equal(0xffff0000u, p));

            // fb came from the temporary pool, so it goes back there before the hook itself is
            // disposed.
            Framebuffer.releaseTemporaryFramebuffer(h.fb);
            h.Dispose();
            v.Dispose();
        }

        [Fact]
        public void GizmoComesWithAddManipulatorAndHandsTheSelectionOverAndBack()
        {
            var v = new GameView();
            // A view has no manipulator until addManipulator is called.
            Assert.Null(v.getManipulator());
            v.addManipulator();
            Manipulator m = v.getManipulator();
            var selection = new[] { new Transform(new Vector3(0, 2, 4), new Vector3(1, 0, 0), new Vector3(2, 2, 2)), new Transform(new Vector3(2, 4, 0), new Vector3(0, 1, 0), new Vector3(3, 3, 3)) };
            m.setOrigin(0, true, false, selection);
            // With these arguments the origin is the first transform's position.
            Assert.Equal(new Vector3(0, 2, 4), m.getOrigin());

            // The stand-in drags nothing, so each transform comes back into the caller's array as it went over.
            m.begin(0.5f, 0.5f, 0xffff);
            m.proc(0.6f, 0.5f, selection);
            m.end();
            // Only the second transform is compared, each of its translate, rotate and scale in
            // turn.
            Assert.Equal(new[] { new Vector3(2, 4, 0), new Vector3(0, 1, 0), new Vector3(3, 3, 3) }, new[] { selection[1].translate, selection[1].rotate, selection[1].scale });
            v.Dispose();
        }
    }
}

/*
 * Wraps a native sprite batch created in the constructor and records sprite, text, rectangle, mask
 * and clip commands into it through zalvabexCore.dll. The methods that add visible items
 * (drawSprite, setMask, drawSpriteVr, drawText, drawRect, drawLineRect) return early when the
 * pointer is zero or GameView.isDrawSuspending() is true. Mask reset, clip push and pop, camera,
 * matrix and screen-size setters and command building check only the pointer. Every v texture
 * coordinate is flipped as 1 - v before reaching native code. createCommandList passes the
 * recorded items with clearItems set, so items are recorded again for each build. After Release
 * the pointer is zero and every guarded method does nothing.
 */
using SharpZalvabex;
using SharpZalvabexBase;
using SharpZalvabexMath;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexGfx
{
    public class SpriteBatch
    {
        #region DLLImport ----------------------------------------
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchMakeMatrix")]
        static extern Matrix4 zalvabexGfxSpriteBatchMakeMatrix(Vector2 pos, Vector3 rotate, Vector2 scale, Vector2 pivot);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchCreate")]
        static extern IntPtr zalvabexGfxSpriteBatchCreate();
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchRemoveRef")]
        static extern void zalvabexGfxSpriteBatchRemoveRef(IntPtr spritebatch);
        //----------------------------------------------------------
        /// <summary>
        /// マテリアルデータ付きスプライト描画。
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDrawSprite")]
        static extern unsafe void zalvabexGfxSpriteBatchDrawSprite(
            IntPtr spritebatch, Matrix4 mtx, IntPtr texture,
            Vector2 offset, Vector2 size, Vector2 uv0, Vector2 uv1,
            Color color, int zorder, bool clip, IntPtr shader,
            void* uniform, int uniformSize);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchSetMask")]
        static extern void zalvabexGfxSpriteBatchSetMask(IntPtr spritebatch, Matrix4 mtx, IntPtr texture, Vector2 offset, Vector2 size, Vector2 uv0, Vector2 uv1, Color color);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchResetMask")]
        static extern void zalvabexGfxSpriteBatchResetMask(IntPtr spritebatch);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchPushClipRect")]
        static extern void zalvabexGfxSpriteBatchPushClipRect(IntPtr spritebatch, Rectangle rect, Matrix4 mtx, bool recursive);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchPopClipRect")]
        static extern void zalvabexGfxSpriteBatchPopClipRect(IntPtr spritebatch);
        //----------------------------------------------------------
        /// <summary>
        /// フォントテキスト描画。
        /// </summary>
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDrawText")]
        static extern void zalvabexGfxSpriteBatchDrawText(IntPtr spritebatch, Matrix4 mtx, IntPtr font, byte[] text, Vector2 origin, Color color, int zorder, int halign, int valign, bool italic, bool clip);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchSetCameraMatrix")]
        static extern void zalvabexGfxSpriteBatchSetCameraMatrix(IntPtr spritebatch, float fovy, float xangle, float yangle);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchSetProjectionMatrix")]
        static extern void zalvabexGfxSpriteBatchSetProjectionMatrix(IntPtr spritebatch, Matrix4 mtx);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchSetViewMatrix")]
        static extern void zalvabexGfxSpriteBatchSetViewMatrix(IntPtr spritebatch, Matrix4 mtx);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchSetScreenSize")]
        static extern void zalvabexGfxSpriteBatchSetScreenSize(IntPtr spritebatch, float width, float height);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDraw")]
        static extern void zalvabexGfxSpriteBatchDraw(IntPtr _native, IntPtr commandbuffer, bool pickup, out int pickupid, IntPtr framebuffer, int viewportX, int viewportY, int viewportWidth, int viewportHeight, bool clearItems);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDrawLineRect")]
        static extern void zalvabexGfxSpriteBatchDrawLineRect(IntPtr spritebach, Matrix4 mtx, Vector2 offset, Vector2 size, Color color, int zorder, bool clip);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDrawFillRect")]
        static extern void zalvabexGfxSpriteBatchDrawFillRect(IntPtr spritebach, Matrix4 mtx, Vector2 offset, Vector2 size, Color color, int zorder, bool clip);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchDrawSpriteVr")]
        static extern void zalvabexGfxSpriteBatchDrawSpriteVr(IntPtr spritebatch, Matrix4 mtx, IntPtr texture, Vector2 ofs, Vector2 size, Vector2 uv0, Vector2 uv1, Color color, int zorder);
        //----------------------------------------------------------
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexGfxSpriteBatchAddCommandBufferMaker")]
        static extern void zalvabexGfxSpriteBatchAddCommandBufferMaker(IntPtr spritebatch, IntPtr maker);
        #endregion ------------------------------------------

        #region コンストラクタ
        /// <summary>
        /// Creates the native batch immediately. A zero result isn't checked, and it leaves every
        /// guarded method a no-op.
        /// </summary>
        public SpriteBatch()
        {
            _native = Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxSpriteBatchCreate();
            });
        }
        #endregion

        #region メンバ変数
        /// <summary>
        /// Set by the constructor and zeroed by Release.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        #endregion

        #region public メソッド

        public IntPtr getNativePointer()
        {
            return _native;
        }

        /// <summary>
        /// Hands the pointer to the native remove-ref call, then zeroes the field so later guarded
        /// calls do nothing.
        /// </summary>
        public void Release()
        {
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchRemoveRef(_native);
            });
            _native = IntPtr.Zero;
        }

        public void setLayer(int layer)
        {

        }

        /// <summary>
        /// Rotation is given per axis, and pivot is passed through as given.
        /// </summary>
        public static Matrix4 makeMatrix(float posX, float posY, float rotX, float rotY, float rotZ, float scaleX, float scaleY, float pivotX, float pivotY)
        {
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxSpriteBatchMakeMatrix(new Vector2(posX, posY), new Vector3(rotX, rotY, rotZ), new Vector2(scaleX, scaleY), new Vector2(pivotX, pivotY));
            });
        }

        /// <summary>
        /// v coordinates are flipped: u0=0, v0=0, u1=1, v1=1 reach native code as uv0 (0,1) and uv1
        /// (1,0). A null shd sends IntPtr.Zero. tex is dereferenced, so it must not be null.
        /// uniformSize is cast to int for the native parameter, so it must fit in int range.
        /// </summary>
        public unsafe void drawSprite(Matrix4 mtx, Texture tex, float ofsx, float ofsy, float w, float h, float u0, float v0, float u1, float v1, float r, float g, float b, float a, int zOrder, Shader shd, bool clip, void* uniform, ulong uniformSize)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawSprite(_native, mtx, tex._native,
                    new Vector2(ofsx, ofsy), new Vector2(w, h),
                    new Vector2(u0, 1 - v0), new Vector2(u1, 1 - v1),
                    new Color(r, g, b, a), zOrder, clip, (shd != null) ? shd.getShaderNativePtr() : IntPtr.Zero,
                    uniform, (int)uniformSize);
            });
        }

        /// <summary>
        /// Draws without uniform data by passing a null pointer and size 0.
        /// </summary>
        public unsafe void drawSprite(Matrix4 mtx, Texture tex, float ofsx, float ofsy, float w, float h, float u0, float v0, float u1, float v1, float r, float g, float b, float a, int zOrder, Shader shd, bool clip)
        {
            drawSprite(mtx, tex, ofsx, ofsy, w, h, u0, v0, u1, v1, r, g, b, a, zOrder, shd, clip, null, 0);
        }

        /// <summary>
        /// Uses the same offset, size, v-flip and color packing as drawSprite, but takes no
        /// z-order, shader or clip flag.
        /// </summary>
        public void setMask(Matrix4 mtx, Texture tex, float ofsx, float ofsy, float w, float h, float u0, float v0, float u1, float v1, float r, float g, float b, float a)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchSetMask(_native, mtx, tex._native,
                    new Vector2(ofsx, ofsy), new Vector2(w, h),
                    new Vector2(u0, 1 - v0), new Vector2(u1, 1 - v1),
                    new Color(r, g, b, a));
            });
        }

        /// <summary>
        /// Unlike setMask, it is not skipped while drawing is suspended, so a reset still reaches
        /// native code then.
        /// </summary>
        public void resetMask()
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchResetMask(_native);
            });
        }

        /// <summary>
        /// Builds the rectangle from start and end points: x=10, y=20, width 100, height 50 become
        /// Rectangle(10, 20, 110, 70). Each push should be matched by a popClip.
        /// </summary>
        public void pushClip(Matrix4 mtx, float clipX, float clipY, float clipWidth, float clipHeight, bool recurisve)
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchPushClipRect(_native,
                    new Rectangle(clipX, clipY, clipX + clipWidth, clipY + clipHeight),
                    mtx, recurisve);
            });
        }

        public void popClip()
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchPopClipRect(_native);
            });
        }

        /// <summary>
        /// Builds the matrix through another native makeMatrix call inside the lambda: position (x,
        /// y), rotation rot on Z only, scale 1 and pivot 0.
        /// </summary>
        public void drawSpriteVr(Texture tex, float x, float y, float ofsx, float ofsy, float w, float h, float rot, float u0, float v0, float u1, float v1, float r, float g, float b, float a, int zOrder)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawSpriteVr(_native, SpriteBatch.makeMatrix(x, y, 0, 0, rot, 1, 1, 0, 0), tex._native,
                    new Vector2(ofsx, ofsy), new Vector2(w, h),
                    new Vector2(u0, 1 - v0), new Vector2(u1, 1 - v1),
                    new Color(r, g, b, a), zOrder);
            });
        }

        /// <summary>
        /// Same as the other overload, but the caller supplies the full matrix.
        /// </summary>
        public void drawSpriteVr(Matrix4 mtx, Texture tex, float ofsx, float ofsy, float w, float h, float u0, float v0, float u1, float v1, float r, float g, float b, float a, int zOrder)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawSpriteVr(_native, mtx, tex._native,
                    new Vector2(ofsx, ofsy), new Vector2(w, h),
                    new Vector2(u0, 1 - v0), new Vector2(u1, 1 - v1),
                    new Color(r, g, b, a), zOrder);
            });
        }

        /// <summary>
        /// Text is drawn from the origin (0,0), left-aligned and vertically centred. A null font would
        /// throw before reaching native code.
        /// </summary>
        public void drawText(Matrix4 mtx, Font font, string text, float r, float g, float b, float a, int zOrder, bool italic, bool clip)
        {
            // Unlike the sprite methods, it takes no shader or UV input; color and z-order apply
            // to the whole string.
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawText(_native, mtx, font.getNativeFontPtr(), StringConv.convert(text), new Vector2(0, 0), new Color(r, g, b, a), zOrder, (int)HTEXTALIGN.kALIGN_HLEFT, (int)VTEXTALIGN.kALIGN_VCENTER, italic, clip);
            });
        }

        /// <summary>
        /// The offset is fixed at (0,0), so position comes only from mtx, and the caller chooses
        /// whether clipping applies.
        /// </summary>
        public void drawRect(Matrix4 mtx, float w, float h, float r, float g, float b, float a, int zOrder, bool useClip)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawFillRect(_native, mtx, new Vector2(0, 0), new Vector2(w, h), new Color(r, g, b, a), zOrder, useClip);
            });
        }

        /// <summary>
        /// Takes an explicit offset, but the native clip flag is always false here, unlike
        /// drawRect.
        /// </summary>
        public void drawLineRect(Matrix4 mtx, float ofsx, float ofsy, float w, float h, float r, float g, float b, float a, int zOrder)
        {
            if (_native == IntPtr.Zero) { return; }
            if (GameView.isDrawSuspending()) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDrawLineRect(_native, mtx, new Vector2(ofsx, ofsy), new Vector2(w, h), new Color(r, g, b, a), zOrder, false);
            });
        }

        /// <summary>
        /// Forwards the field of view and two angles unchanged; not gated by draw suspension.
        /// </summary>
        public void setCameraMatrix(float fovy, float xAngle, float yAngle)
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchSetCameraMatrix(_native, fovy, xAngle, yAngle);
            });
        }

        public void setProjectionMatrix(Matrix4 proj)
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchSetProjectionMatrix(_native, proj);
            });
        }

        public void setViewMatrix(Matrix4 view)
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchSetViewMatrix(_native, view);
            });
        }

        /// <summary>
        /// Forwards width and height to the native screen-size setter.
        /// </summary>
        public void setScreenSizeX(float width, float height)
        {
            if (_native == IntPtr.Zero) { return; }
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchSetScreenSize(_native, width, height);
            });
        }

        /// <summary>
        /// Builds commands into icb for the whole screen, from viewport origin (0,0) to screenWidth
        /// by screenHeight, with picking off and clearItems true. icb and fb are dereferenced for
        /// their native handles, so both must not be null.
        /// </summary>
        public void createCommandList(InternalCommandBuffer icb, Framebuffer fb, int screenWidth, int screenHeight)
        {
            if (_native == IntPtr.Zero) { return; }

            // The out parameter needs a variable; with picking off, its value is discarded.
            int pickupTmp = 0;
            Common.callPInvoke(() =>
            {
                zalvabexGfxSpriteBatchDraw(_native, icb._obj, false, out pickupTmp, fb.mobj, 0, 0, screenWidth, screenHeight, true);
            });
        }

        /// <summary>
        /// A zero batch or a zero maker is ignored.
        /// </summary>
        public void addCommandBufferMaker(IntPtr maker)
        {
            if (_native == IntPtr.Zero) { return; }
            if (maker == IntPtr.Zero) { return; }
            zalvabexGfxSpriteBatchAddCommandBufferMaker(_native, maker);
        }

        #endregion
    }
}

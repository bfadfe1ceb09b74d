/*
 * Wraps a native framebuffer handle from zalvabexCore.dll and holds its own native reference to
 * it: the constructor adds a reference, and Dispose removes it and zeroes the handle. A temporary
 * framebuffer comes from the static factory by format and size, and must be returned through
 * releaseTemporaryFramebuffer, which also disposes the wrapper. Pixel reads and texture lookups
 * pass the handle through the Common.callPInvoke helpers. Once the wrapper is disposed, these
 * calls do nothing or return null.
 */
using System;
using System.Runtime.InteropServices;
using SharpZalvabex;

namespace SharpZalvabexGfx {
	public class Framebuffer : IDisposable {
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferAddRef(System.IntPtr obj);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferRemoveRef(System.IntPtr obj);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferReadPixelsRGBAU8(System.IntPtr obj, int target, int x, int y, int w, int h, uint[] buffer);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferReadPixelsRGBAF32(System.IntPtr obj, int target, int x, int y, int w, int h, float[] buffer);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferReadPixelsDepthF32(System.IntPtr obj, int x, int y, int w, int h, float[] buffer);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferReadPixelsRU16(System.IntPtr obj, int target, int x, int y, int w, int h, ushort[] buffer);


		[DllImport("zalvabexCore.dll")]
		static extern System.IntPtr zalvabexGfxFramebufferGetTemporaryFramebuffer(int colorfmt, int depthfmt, int width, int height);

		[DllImport("zalvabexCore.dll")]
		static extern System.IntPtr zalvabexGfxFramebufferGetTexture(System.IntPtr obj, int index);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxFramebufferReleaseTemporaryFramebuffer(System.IntPtr obj);

		/// <summary>
		/// A native handle, where zero means disposed or never set; every instance method checks it
		/// before it calls native code.
		/// </summary>
		public System.IntPtr mobj = System.IntPtr.Zero;
		/// <summary>
		/// The wrapper adds its own native reference here, so obj stays valid until Dispose
		/// releases that reference.
		/// </summary>
		public Framebuffer(System.IntPtr obj){
			mobj = obj;
			Common.callPInvoke(( ) => {
				zalvabexGfxFramebufferAddRef(obj);
			});
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		private void Dispose(bool disposing) {
			// Zeroing the handle after RemoveRef makes a second Dispose call do nothing instead of
			// releasing the reference twice.
			if (mobj != System.IntPtr.Zero) {
				Common.callPInvoke(() => {
					zalvabexGfxFramebufferRemoveRef(mobj);
				});
				mobj = System.IntPtr.Zero;
			}
		}

		/// <summary>
		/// Returns null after disposal. Otherwise it wraps whatever handle the native side returns
		/// for index, without checking it for zero.
		/// </summary>
		public Texture getTexture(int index) {
			if (mobj == System.IntPtr.Zero) { return null; }
			return new Texture(
				Common.callPInvokeFunc(() => {
					return zalvabexGfxFramebufferGetTexture(mobj, index);
				})
			);
		}




		public static Framebuffer getTemporaryFramebuffer(
			TEXTUREFFORMAT colorFmt, TEXTUREFFORMAT depthFmt, int width, int height)
		{
			// A width or height below 1 returns null without calling native code, and a zero
			// native result also gives null.
			if (width < 1 || height < 1) { return null; }
			System.IntPtr res = Common.callPInvokeFunc(() => {
				return zalvabexGfxFramebufferGetTemporaryFramebuffer((int)colorFmt, (int)depthFmt, width, height);
			});
			if (res == System.IntPtr.Zero) { return null; }
			return new Framebuffer(res);
		}

		/// <summary>
		/// Releases the temporary framebuffer on the native side, then drops this wrapper's own
		/// reference. A disposed fb is ignored, and a null fb throws.
		/// </summary>
		public static void releaseTemporaryFramebuffer(Framebuffer fb) {
			if (fb.mobj != System.IntPtr.Zero) {
				Common.callPInvoke(() => {
					zalvabexGfxFramebufferReleaseTemporaryFramebuffer(fb.mobj);
				});
				fb.Dispose();
			}
		}










		/// <summary>
		/// Copies the w by h region at x, y of target into buffer, which the caller must size for
		/// that region; nothing happens after disposal.
		/// </summary>
		public void readPixelsRGBAU8(int target, int x, int y, int w, int h, uint[] buffer) {
			if (mobj == System.IntPtr.Zero) { return; }
			Common.callPInvoke( ( ) => {
				zalvabexGfxFramebufferReadPixelsRGBAU8(mobj, target, x, y, w, h, buffer);
			});
		}

		public void readPixelsRGBAF32(int target, int x, int y, int w, int h, float[] buffer) {
			if (mobj == System.IntPtr.Zero) { return; }
			Common.callPInvoke(( ) => {
				zalvabexGfxFramebufferReadPixelsRGBAF32(mobj, target, x, y, w, h, buffer);
			});
		}

		public void readPixelsDepthF32(int x, int y, int w, int h, float[] buffer) {
			if (mobj == System.IntPtr.Zero) { return; }
			Common.callPInvoke(( ) => {
				zalvabexGfxFramebufferReadPixelsDepthF32(mobj, x, y, w, h, buffer);
			});
		}

		public void readPixelsRU16(int target, int x, int y, int w, int h, ushort[] buffer) {
			if (mobj == System.IntPtr.Zero) { return; }
			Common.callPInvoke(( ) => {
				zalvabexGfxFramebufferReadPixelsRU16(mobj, target, x, y, w, h, buffer);
			});
		}
	}
}

/*
 * A line cube primitive created natively from a material, and released through Dispose by dropping
 * a native reference.
 */
using System.Runtime.InteropServices;
using SharpZalvabex;

namespace SharpZalvabexGfx {
	public class LineCube : Primitive,System.IDisposable {
		[DllImport("zalvabexCore.dll")]
		static extern System.IntPtr zalvabexGfxLineCubeCreate(System.IntPtr mtl);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexPhysicsPhysicsObjectRemoveRef(System.IntPtr ptr);

		public LineCube(Material m) {
			_native = Common.callPInvokeFunc(()=>{
				return zalvabexGfxLineCubeCreate(m._native);
			});
		}
		public void Dispose() {
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing) {
			if(_native!=System.IntPtr.Zero) {
				Common.callPInvoke(()=>{
					zalvabexPhysicsPhysicsObjectRemoveRef(_native);
				});
				// Zeroing the pointer makes a second Dispose do nothing.
				_native = System.IntPtr.Zero;
			}
		}
	}
}

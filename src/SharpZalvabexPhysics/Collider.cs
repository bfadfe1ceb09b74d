/*
 * Exposes a physics node as a collider and lets callers switch its trigger mode through a native
 * call.
 */
using System;
using System.Runtime.InteropServices;

using SharpZalvabexMath;

namespace SharpZalvabexPhysics {
	public class Collider : PhysicsNode {
		
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexPhysicsColliderSetAsTrigger(IntPtr ptr, bool flg);
		
		public Collider(IntPtr physicsnode) : base(physicsnode) {
		}
		
		public void setAsTrigger(bool flg) {
			// Skips the native call when the base handle obj is zero.
			if(obj == IntPtr.Zero) return;
			SharpZalvabex.Common.callPInvoke(() => {
				zalvabexPhysicsColliderSetAsTrigger(obj, flg);
			});
		}
	}
}

/*
 * Entry point to a native particle tree: save asks native code to save the root, and getFirstDef
 * returns the first definition, from which the tree is walked.
 */
using System.Runtime.InteropServices;
using SharpZalvabex;
using System;

namespace SharpZalvabexGfx {
	public class LegacyParticleRoot {
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxLegacyParticleRootGetFirstChild(IntPtr root);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxLegacyParticleRootSave(IntPtr root);

		private IntPtr _native = IntPtr.Zero;

		public LegacyParticleRoot(IntPtr ptr) {
			_native = ptr;
		}
		public void save() {
			if(_native==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				zalvabexGfxLegacyParticleRootSave(_native);
			});
		}
		public LegacyParticleDef getFirstDef() {
			if(_native==IntPtr.Zero) return null;

			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxLegacyParticleRootGetFirstChild(_native);
			});
			// A root with no children gives null.
			if(p == IntPtr.Zero) return null;

			return new LegacyParticleDef(p);
		}
	}
}

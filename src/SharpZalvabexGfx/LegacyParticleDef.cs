/*
 * Walks a native tree of particle definitions through first-child and next-sibling links, wrapping
 * each non-zero node in a new LegacyParticleDef. Every getter returns null when this object wraps
 * a zero pointer.
 */
using System.Runtime.InteropServices;
using SharpZalvabex;
using System;

namespace SharpZalvabexGfx {
	public class LegacyParticleDef {
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxLegacyParticleDefGetMaterial(IntPtr def);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxLegacyParticleDefGetFirstChild(IntPtr def);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxLegacyParticleDefGetNextSibling(IntPtr def);


		private IntPtr _native = IntPtr.Zero;

		public LegacyParticleDef(IntPtr ptr) {
			_native = ptr;
		}

		public Material getMaterial() {
			if(_native==IntPtr.Zero) return null;
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxLegacyParticleDefGetMaterial(_native);
			});
			// The result is wrapped with false as the second argument, and it is not checked for
			// zero as the child and sibling results are.
			return new Material(p,false);
		}
		public LegacyParticleDef getFirstChild() {
			if(_native==IntPtr.Zero) return null;
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxLegacyParticleDefGetFirstChild(_native);
			});
			// A zero result means there is no child, so null is returned.
			if(p==IntPtr.Zero) return null;
			return new LegacyParticleDef(p);
		}
		public LegacyParticleDef getNextSibling() {
			if(_native==IntPtr.Zero) return null;
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxLegacyParticleDefGetNextSibling(_native);
			});
			// Same as getFirstChild: the end of the sibling list gives null.
			if(p==IntPtr.Zero) return null;
			return new LegacyParticleDef(p);
		}
	}
}

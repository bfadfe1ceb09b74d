/*
 * Wraps a native draw command buffer and records drawing commands into it. Each call goes through
 * the Common.callPInvoke helpers, and each does nothing once the handle is zero. begin creates a
 * buffer if none is held. close passes the handle to an InternalCommandBufferHandle, and
 * execImmediate runs the buffer; both clear the handle, so begin must run again before more
 * recording. The array overloads of drawVertices get space from the driver, copy the vertices into
 * it and record a draw that points at that space. setMatrix only caches matrices, which
 * storeSystemParameter records later, so it must be called first.
 */
using System.Runtime.InteropServices;
using SharpZalvabex;
using SharpZalvabexMath;
using System;

namespace SharpZalvabexGfx {
	public class InternalCommandBuffer {
		/// <summary>
		/// Set to true when begin creates the native buffer and to false when an existing pointer
		/// is wrapped.
		/// </summary>
		private bool _owned;

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxGfxDriverCreateGameViewDrawCommandBuffer();
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGfxDriverExecImmediate(IntPtr obj,IntPtr gameview);
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxDriverGetVertexBuffer(int size,out IntPtr vbo,out int offset);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferSetViewport(IntPtr obj,ushort x,ushort y,ushort w,ushort h);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferClearFramebuffer(IntPtr obj,float r,float g,float b,float a,bool clearColor,bool clearDepth,bool clearStencil);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferStoreSystemParameter(IntPtr obj,Matrix4 proj,Matrix4 view);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferBindFramebuffer(IntPtr obj,IntPtr fb);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferRevertFramebuffer(IntPtr obj);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferDrawVertices(IntPtr commandbuffer,PrimitiveType prim,IntPtr _shader,ShaderPass pass,int flags,int vdHandle,int vtxCount,IntPtr texture,int stateInfoHandle,int polygonModeHandle,Matrix4 matrix,IntPtr vbo,int vboffset,byte[] uniform,uint uniformSize,float lineWidth);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferDrawScreen(IntPtr obj,IntPtr material,int pass);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferCopyFramebuffer(IntPtr obj,IntPtr texture,int x,int y,int w,int h);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferPushFramebuffer(IntPtr obj);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferPopFramebuffer(IntPtr obj);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferDrawModelInstance(IntPtr obj,IntPtr modelinstance,IntPtr material,int pass,bool ditherTranslucent);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferDrawGeometry(IntPtr obj,IntPtr geometryInstance,IntPtr material,int pass,bool ditherTranslucent);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGameViewDrawCommandBufferDrawGeometries(IntPtr obj,FilterCallback callback,IntPtr fileterID,IntPtr mtl,int pass,bool ditherTranslucent);

		/// <summary>
		/// Native buffer handle. Zero means no buffer, and every recording method then returns
		/// without doing anything.
		/// </summary>
		public IntPtr _obj = IntPtr.Zero;
		public InternalCommandBuffer() {
		}
		/// <summary>
		/// Wraps a buffer created elsewhere, so _owned stays false.
		/// </summary>
		public InternalCommandBuffer(IntPtr ptr) {
			_obj = ptr;
			_owned = false;
		}
		/// <summary>
		/// Returns at once if a handle is already held, so a second begin keeps the first buffer.
		/// </summary>
		public void begin() {
			if(_obj!=IntPtr.Zero) return;

			_obj = Common.callPInvokeFunc(()=>{
				return zalvabexGfxGfxDriverCreateGameViewDrawCommandBuffer();
			});
			_owned = true;
		}
		/// <summary>
		/// Gives the handle to a new InternalCommandBufferHandle and zeroes _obj. Later calls on
		/// this object do nothing until begin runs again. Returns null if there is no buffer.
		/// </summary>
		public InternalCommandBufferHandle close() {
			if(_obj == IntPtr.Zero) return null;

			var h = new InternalCommandBufferHandle();
			h._obj = _obj;
			_obj = IntPtr.Zero;
			return h;
		}
		public void bindFramebuffer(Framebuffer fb) {
			if(_obj==IntPtr.Zero) return;

			// A null framebuffer records a revert instead of a bind.
			if(fb != null) {
				Common.callPInvoke(()=>{
					zalvabexGfxGameViewDrawCommandBufferBindFramebuffer(_obj,fb.mobj);
				});
			}else{
				Common.callPInvoke(()=>{
					zalvabexGfxGameViewDrawCommandBufferRevertFramebuffer(_obj);
				});
			}
		}
		
		public void viewport(ushort x,ushort y,ushort w,ushort h) {
			if(_obj==IntPtr.Zero) return;

			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferSetViewport(_obj,x,y,w,h);
			});
		}
		public void clearFramebuffer(float r,float g,float b,float a,bool color,bool depth,bool stencil) {
			if(_obj==IntPtr.Zero) return;

			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferClearFramebuffer(_obj,r,g,b,a,color,depth,stencil);
			});
		}
		
		/// <summary>
		/// Cached by setMatrix and read only by storeSystemParameter.
		/// </summary>
		Matrix4 proj;
		Matrix4 view;
		public void setMatrix(Matrix4 proj,Matrix4 view) {
			this.proj = proj;
			this.view = view;
		}
		/// <summary>
		/// Records whatever matrices were last passed to setMatrix.
		/// </summary>
		public void storeSystemParameter() {
			if(_obj==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferStoreSystemParameter(_obj,proj,view);
			});
		}

		/// <summary>
		/// Uses the buffer's own descriptor, vertex count and native pointer at offset 0. The
		/// flags, texture and pass are fixed at 0, zero and Main. The polygon state is built from
		/// the material's _cull and _pm values.
		/// </summary>
		public void drawVertices(PrimitiveType prim,ICBMaterial mtl,Matrix4 transform,VertexBuffer vb) {
			if(_obj==IntPtr.Zero) return;
			var ps = new PolygonState(mtl._cull,mtl._pm);

			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawVertices(
					_obj,prim,
					mtl._shader.getShaderNativePtr(),
					ShaderPass.Main,
					0,
					vb.getVertexDescriptorHandle(),
					vb.getVertexCount(),
					IntPtr.Zero,
					mtl._si.getHandle(),
					ps.getHandle(),
					transform,
					vb.getVertexBufferNativePtr(),
					0,
					mtl._materialUniform,
					mtl._shader.GetLocalUniformBufferSize(),
					mtl._lineWidth
				);
			});

		}

		/// <summary>
		/// The descriptor has only a POSITION attribute in F32_3 format, matching one Vector3 for
		/// each vertex.
		/// </summary>
		public unsafe void drawVertices(PrimitiveType prim,ICBMaterial mtl,Matrix4 transform,Vector3[] data) {
			if(_obj==IntPtr.Zero) return;

			var ps = new PolygonState(mtl._cull,mtl._pm);

			//VertexDescriptor
			int vdh = VertexDescriptor.create(new VertexDescriptor.VDItem[]{
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.POSITION,
					VertexDescriptor.Format.F32_3
				),
			});
			// sz is the byte size of one vertex, so the request is sz*data.Length. For example, a
			// 12-byte descriptor and 100 vertices ask for 1200 bytes.
			int sz = VertexDescriptor.getByteSize(vdh);

			int vbofs = 0;
			IntPtr vbo = IntPtr.Zero;
			// The driver returns a writable pointer, plus the buffer handle and byte offset that
			// the draw call must use to find the copied data.
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxDriverGetVertexBuffer(sz*data.Length,out vbo,out vbofs);
			});
			// A zero pointer means no space was given, so the draw is skipped.
			if(p == IntPtr.Zero) return;
			// Elements are written at the C# struct size, so the struct layout must match the
			// descriptor layout.
			var ptr = (Vector3*)p;
			for(int i = 0 ; i < data.Length ; i++) {
				ptr[i] = data[i];
			}
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawVertices(
					_obj,prim,
					mtl._shader.getShaderNativePtr(),
					ShaderPass.Main,
					0,
					vdh,
					data.Length,
					IntPtr.Zero,
					mtl._si.getHandle(),
					ps.getHandle(),
					transform,
					vbo,
					vbofs,
					mtl._materialUniform,
					mtl._shader.GetLocalUniformBufferSize(),
					mtl._lineWidth
				);
			});
		}
		/// <summary>
		/// Same flow as the Vector3 overload, but each vertex holds a POSITION (F32_3) and then a
		/// COLOR (F32_4).
		/// </summary>
		public unsafe void drawVertices(PrimitiveType prim,ICBMaterial mtl,Matrix4 transform,VertexPositionColor[] data) {
			if(_obj==IntPtr.Zero) return;
			var ps = new PolygonState(mtl._cull,mtl._pm);
			//VertexDescriptor
			int vdh = VertexDescriptor.create(new VertexDescriptor.VDItem[]{
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.POSITION,
					VertexDescriptor.Format.F32_3
				),
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.COLOR,
					VertexDescriptor.Format.F32_4
				),
			});
			int sz = VertexDescriptor.getByteSize(vdh);

			int vbofs = 0;
			IntPtr vbo = IntPtr.Zero;
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxDriverGetVertexBuffer(sz*data.Length,out vbo,out vbofs);
			});
			if(p == IntPtr.Zero) return;
			var ptr = (VertexPositionColor*)p;
			for(int i = 0 ; i < data.Length ; i++) {
				ptr[i] = data[i];
			}
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawVertices(
					_obj,prim,
					mtl._shader.getShaderNativePtr(),
					ShaderPass.Main,
					0,
					vdh,
					data.Length,
					IntPtr.Zero,
					mtl._si.getHandle(),
					ps.getHandle(),
					transform,
					vbo,
					vbofs,
					mtl._materialUniform,
					mtl._shader.GetLocalUniformBufferSize(),
					mtl._lineWidth
				);
			});
		}
		/// <summary>
		/// The descriptor lists POSITION, UV0 and COLOR in this order, and
		/// VertexPositionTextureColor's fields must use the same order.
		/// </summary>
		public unsafe void drawVertices(PrimitiveType prim,ICBMaterial mtl,Matrix4 transform,VertexPositionTextureColor[] data) {
			if(_obj==IntPtr.Zero) return;
			var ps = new PolygonState(mtl._cull,mtl._pm);

			//VertexDescriptor
			int vdh = VertexDescriptor.create(new VertexDescriptor.VDItem[]{
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.POSITION,
					VertexDescriptor.Format.F32_3
				),
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.UV0,
					VertexDescriptor.Format.F32_2
				),
				new VertexDescriptor.VDItem(
					VertexDescriptor.Attribute.COLOR,
					VertexDescriptor.Format.F32_4
				),
			});
			int sz = VertexDescriptor.getByteSize(vdh);

			int vbofs = 0;
			IntPtr vbo = IntPtr.Zero;
			var p = Common.callPInvokeFunc(()=>{
				return zalvabexGfxDriverGetVertexBuffer(sz*data.Length,out vbo,out vbofs);
			});
			if(p == IntPtr.Zero) return;
			var ptr = (VertexPositionTextureColor*)p;
			for(int i = 0 ; i < data.Length ; i++) {
				ptr[i] = data[i];
			}
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawVertices(
					_obj,prim,
					mtl._shader.getShaderNativePtr(),
					ShaderPass.Main,
					0,
					vdh,
					data.Length,
					IntPtr.Zero,
					mtl._si.getHandle(),
					ps.getHandle(),
					transform,
					vbo,
					vbofs,
					mtl._materialUniform,
					mtl._shader.GetLocalUniformBufferSize(),
					mtl._lineWidth
				);
			});
		}

		/// <summary>
		/// The pass is sent to native code as its int value.
		/// </summary>
		public void drawModelInstance(ModelInstance mdl,Material mtl,ShaderPass pass,bool ditherTranslucent) {
			if(_obj==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawModelInstance(_obj,mdl.getNativeModelInstance(),mtl._native,(int)pass,ditherTranslucent);
			});
		}
		public void drawGeometry(GeometryInstance gi,Material mtl,ShaderPass pass,bool ditherTranslucent) {
			if(_obj==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawGeometry(_obj,gi.getNativePtr(),mtl._native,(int)pass,ditherTranslucent);
			});
		}
		/// <summary>
		/// Native code calls this for each geometry instance, passing the filter id that
		/// drawGeometries gave it.
		/// </summary>
		private delegate bool FilterCallback(IntPtr id,IntPtr gi);
		/// <summary>
		/// The static field keeps the delegate reachable, so it is not collected while native code
		/// holds it.
		/// </summary>
		private static FilterCallback s_callback = drawGeometriesFilterCallback;
		/// <summary>
		/// Turns the id back into the GCHandle and calls the stored filter on a new
		/// GeometryInstance wrapper.
		/// </summary>
		static bool drawGeometriesFilterCallback(IntPtr filterId,IntPtr gi) {
			var handle = (System.Runtime.InteropServices.GCHandle)filterId;

			Func<GeometryInstance,bool> filter = handle.Target as Func<GeometryInstance,bool>;
			return filter(new GeometryInstance(gi));
		}
		public void drawGeometries(Func<GeometryInstance,bool> filter,Material mtl,ShaderPass pass,bool ditherTranslucent) {
			if(_obj==IntPtr.Zero) return;
			// The GCHandle keeps the filter alive and turns it into an IntPtr that can cross to
			// native code. It is freed right after the call, so the pointer is only valid during
			// that call.
			var gch = System.Runtime.InteropServices.GCHandle.Alloc(filter);
			IntPtr filterPtr = (IntPtr)gch;


			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferDrawGeometries(_obj,s_callback,filterPtr,mtl._native,(int)pass,ditherTranslucent);
			});
			gch.Free();
		}
		public void drawScreen(Material mtl) {
			if(_obj==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				// Always records the main pass for the screen material.
				zalvabexGfxGameViewDrawCommandBufferDrawScreen(_obj,mtl._native,(int)ShaderPass.Main);
			});
		}
		/// <summary>
		/// Copies the w by h region at x, y of the current framebuffer into tex.
		/// </summary>
		public void copyFramebuffer(Texture tex,int x,int y,int w,int h) {
			if(_obj==IntPtr.Zero) return;
			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferCopyFramebuffer(_obj,tex._native,x,y,w,h);
			});
		}
		/// <summary>
		/// Meant to be paired with popFramebuffer.
		/// </summary>
		public void pushFramebuffer() {
			if(_obj==IntPtr.Zero) return;

			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferPushFramebuffer(_obj);
			});
		}
		public void popFramebuffer() {
			if(_obj==IntPtr.Zero) return;

			Common.callPInvoke(()=>{
				zalvabexGfxGameViewDrawCommandBufferPopFramebuffer(_obj);
			});
		}
		/// <summary>
		/// Runs the buffer with a zero game view, then drops the handle without passing it to a
		/// handle object.
		/// </summary>
		public void execImmediate() {
			if(_obj==IntPtr.Zero) return;

			Common.callPInvoke(()=>{
				zalvabexGfxGfxDriverExecImmediate(_obj,IntPtr.Zero);
			});
			_obj = IntPtr.Zero;
		}
	}
}

/*
 * Defines managed vertex layouts and thin wrappers over native graphics objects: a vertex buffer,
 * a vertex-format descriptor and a view volume that clips segments. Each VertexBuffer setData
 * overload follows one sequence. It declares descriptor items for its vertex type, lets initialize
 * register them and grow the native buffer if needed, fills temporary native memory, uploads it
 * from offset 0, then frees that memory. The grid and List overloads pack vertices to half
 * precision through convertF32ToF16, while the others write 32-bit values directly. Every native
 * call goes through the SharpZalvabex.Common wrappers, so a native failure arrives as a logged,
 * generic Exception.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpZalvabexMath;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Sequential layout keeps translate, rotate and scale in declaration order when the type is
    /// marshalled.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 16)]
    public class Transform
    {
        public SharpZalvabexMath.Vector3 translate;
        public SharpZalvabexMath.Vector3 rotate;
        public SharpZalvabexMath.Vector3 scale;

        public Transform(SharpZalvabexMath.Vector3 translate, SharpZalvabexMath.Vector3 rotate, SharpZalvabexMath.Vector3 scale)
        {
            this.translate = translate;
            this.rotate = rotate;
            this.scale = scale;
        }

        /// <summary>
        /// Overwrites all three components from t; t must not be null, since its fields are read
        /// without a check.
        /// </summary>
        private void copyFrom(Transform t)
        {
            translate = t.translate;
            rotate = t.rotate;
            scale = t.scale;
        }
    }
    
    /// <summary>
    /// The constructor assigns pos one component at a time, which relies on Vector3 exposing
    /// writable x, y and z fields.
    /// </summary>
    public struct VertexPositionColor
    {
        public SharpZalvabexMath.Vector3 pos;
        public Color color;

        public VertexPositionColor(float x, float y, float z, SharpZalvabexGfx.Color c)
        {
            pos.x = x;
            pos.y = y;
            pos.z = z;
            color = c;
        }
    }

    /// <summary>
    /// The field order pos, tc, color mirrors the descriptor items POSITION, UV0, COLOR of the
    /// matching setData overload, because that overload writes the struct into native memory as a
    /// whole.
    /// </summary>
    public struct VertexPositionTextureColor
    {
        public SharpZalvabexMath.Vector3 pos;
        public SharpZalvabexMath.Vector2 tc;
        public Color color;

        public VertexPositionTextureColor(SharpZalvabexMath.Vector3 p, SharpZalvabexMath.Vector2 t, Color c)
        {
            pos = p;
            tc = t;
            color = c;
        }
    }

    /// <summary>
    /// The field order pos, tc, color, normal mirrors the four descriptor items of the matching
    /// setData overload, which copies the struct as a whole.
    /// </summary>
    public struct VertexPositionNormalTextureColor
    {
        public SharpZalvabexMath.Vector3 pos;
        public SharpZalvabexMath.Vector2 tc;
        public Color color;
        public SharpZalvabexMath.Vector3 normal;

        public VertexPositionNormalTextureColor(SharpZalvabexMath.Vector3 p, SharpZalvabexMath.Vector2 t, Color c, SharpZalvabexMath.Vector3 n)
        {
            pos = p;
            tc = t;
            color = c;
            normal = n;
        }
    }

    /// <summary>
    /// Source vertex for the grid and List uploads; none of VertexBuffer's upload methods read flg,
    /// and the constructor sets it to false.
    /// </summary>
    public struct VertexPositionNormalMapTexture2Color
    {
        public SharpZalvabexMath.Vector3 pos;
        public SharpZalvabexMath.Vector2 tc;
        public SharpZalvabexMath.Vector2 tc2;
        public Color color;
        public SharpZalvabexMath.Vector3 normal;
        public SharpZalvabexMath.Vector3 tangent;
        public bool flg;
        public VertexPositionNormalMapTexture2Color(SharpZalvabexMath.Vector3 p, SharpZalvabexMath.Vector2 t, SharpZalvabexMath.Vector2 t2, Color c, SharpZalvabexMath.Vector3 n, SharpZalvabexMath.Vector3 tang)
        {
            pos = p;
            tc = t;
            tc2 = t2;
            color = c;
            normal = n;
            tangent = tang;
            flg = false;
        }
    }

    public class VertexBuffer
    {
        /// <summary>
        /// Vertex descriptor handle from the latest initialize call; it stays -1 until a non-empty
        /// setData has run.
        /// </summary>
        private int vdh = -1;
        /// <summary>
        /// Native buffer pointer; once Release sets it to IntPtr.Zero, every setData returns at its
        /// first line.
        /// </summary>
        public IntPtr vbo = IntPtr.Zero;
        /// <summary>
        /// The six corner values are written only by the two grid overloads, after a successful
        /// upload; otherwise they keep their prior values.
        /// </summary>
        public float minCornerX;
        public float minCornerY;
        public float minCornerZ;
        public float maxCornerX;
        public float maxCornerY;
        public float maxCornerZ;

        /// <summary>
        /// Count from the last setData call; it is set before the empty check, so an empty input
        /// leaves it 0 while the old native contents stay.
        /// </summary>
        public int vtxcount;
        /// <summary>
        /// Byte capacity of the current native buffer; it only grows, which lets later, smaller
        /// uploads reuse the same buffer.
        /// </summary>
        private int buffersize;

        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxBufferCreate();

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxBufferRemoveRef(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxBufferInitialize(IntPtr ptr, BufferType type, long size);

        /// <summary>
        /// Returns native scratch memory for count vertices of descriptor vdhandle; each setData
        /// frees it right after uploading.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxBufferAllocUploadTemporaryBuffer(int vdhandle, int count);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxBufferFreeUploadTemporaryBuffer(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxBufferUpload(IntPtr ptr, int offset, int size, IntPtr buffer);

        /// <summary>
        /// Creates the native buffer object but gives it no storage; initialize sizes it on the
        /// first non-empty setData.
        /// </summary>
        public VertexBuffer()
        {
            vdh = -1;
            vbo = SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxBufferCreate());
            vtxcount = 0;
            buffersize = 0;
        }

        /// <summary>
        /// Drops this object's reference to the native buffer; a repeated call makes no native call
        /// because vbo has been cleared.
        /// </summary>
        public void Release()
        {
            if (vbo != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() => zalvabexGfxBufferRemoveRef(vbo));
            }
            vbo = IntPtr.Zero;
        }

        public int getVertexCount()
        {
            return vtxcount;
        }

        public int getVertexDescriptorHandle()
        {
            return vdh;
        }

        public IntPtr getVertexBufferNativePtr()
        {
            return vbo;
        }

        /// <summary>
        /// Registers the vertex format and ensures capacity. If the descriptor reports a 36-byte
        /// stride and count is 100, 3600 bytes are needed: a buffer already at 3600 or more is
        /// kept, while a smaller one is replaced by a new buffer of exactly 3600 bytes.
        /// </summary>
        private void initialize(VertexDescriptor.VDItem[] vd, int count)
        {
            // A new descriptor handle is created on every call, even when the format repeats.
            vdh = VertexDescriptor.create(vd);
            int vstride = VertexDescriptor.getByteSize(vdh);
            if (vstride * count > buffersize)
            {
                // 頂点バッファ確保
                buffersize = vstride * count;
                // The old buffer's reference is dropped before vbo is overwritten by the
                // replacement.
                if (vbo != IntPtr.Zero)
                {
                    SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferRemoveRef(vbo));
                }
                vbo = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferCreate());
                // Initialization is skipped if creation returned a null pointer, although
                // buffersize has already been raised by then.
                if (vbo != IntPtr.Zero)
                {
                    // Requests storage as a Vertex-type buffer of buffersize bytes.
                    SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferInitialize(vbo, BufferType.Vertex, buffersize));
                }
            }
        }

        /// <summary>
        /// Uploads positions only, one F32_3 attribute per vertex; list must not be null because
        /// its Length is read first.
        /// </summary>
        public unsafe void setData(SharpZalvabexMath.Vector3[] list)
        {
            if (vbo == IntPtr.Zero) return;

            vtxcount = list.Length;
            // An empty list returns before any native work, leaving the previous descriptor,
            // buffer and contents in place.
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F32_3)

                };

            initialize(vd, list.Length);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, list.Length));
            // Writing whole Vector3 values through this pointer requires Vector3 to occupy exactly
            // the descriptor's stride.
            SharpZalvabexMath.Vector3* p_pos = (SharpZalvabexMath.Vector3*)(void*)__addr;
            for (int i = 0; i < list.Length; i++)
            {
                p_pos[i] = list[i];
            }
            // The byte size is vertex count times stride, so 100 vertices at a stride of 12 upload
            // 1200 bytes; the scratch memory is freed only after the upload call returns.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, list.Length * SharpZalvabexGfx.VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));
        }

        /// <summary>
        /// Same sequence as the position-only overload, with POSITION, UV0 and COLOR described as
        /// 32-bit float items.
        /// </summary>
        public unsafe void setData(VertexPositionTextureColor[] list)
        {
            if (vbo == IntPtr.Zero) return;

            vtxcount = list.Length;
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F32_3),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV0, VertexDescriptor.Format.F32_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.COLOR, VertexDescriptor.Format.F32_4)

                };

            initialize(vd, list.Length);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, list.Length));
            // The struct is copied as a whole, so its managed layout must match the stride and
            // item order of vd.
            VertexPositionTextureColor* p_pos = (VertexPositionTextureColor*)(void*)__addr;
            for (int i = 0; i < list.Length; i++)
            {
                p_pos[i] = list[i];
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, list.Length * SharpZalvabexGfx.VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));
        }

        /// <summary>
        /// Adds NORMAL as a fourth item, matching the struct's trailing normal field.
        /// </summary>
        public unsafe void setData(VertexPositionNormalTextureColor[] list)
        {
            if (vbo == IntPtr.Zero) return;

            vtxcount = list.Length;
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F32_3),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV0, VertexDescriptor.Format.F32_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.COLOR, VertexDescriptor.Format.F32_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.NORMAL, VertexDescriptor.Format.F32_3)
                };

            initialize(vd, list.Length);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, list.Length));
            VertexPositionNormalTextureColor* p_pos = (VertexPositionNormalTextureColor*)(void*)__addr;
            for (int i = 0; i < list.Length; i++)
            {
                p_pos[i] = list[i];
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, list.Length * SharpZalvabexGfx.VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));
        }

        /// <summary>
        /// Packs each vertex into a half-precision record. Position, normal and tangent become four
        /// 16-bit floats with w set to 0, and each texture coordinate becomes two 16-bit floats.
        /// Colour keeps only its r component, matching the single-component COLOR item.
        /// </summary>
        public unsafe void setData(List<VertexPositionNormalMapTexture2Color> list)
        {
            if (vbo == IntPtr.Zero) return;

            vtxcount = list.Count;
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F16_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.COLOR,VertexDescriptor.Format.F32_1),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV0, VertexDescriptor.Format.F16_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV1, VertexDescriptor.Format.F16_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.NORMAL, VertexDescriptor.Format.F16_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.TANGENT, VertexDescriptor.Format.F16_4),
                };

            initialize(vd, list.Count);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, vtxcount));
            VertexPositionNormalMapTexture2ColorCompressed* p_pos = (VertexPositionNormalMapTexture2ColorCompressed*)(void*)__addr;
            // i advances in step with c, so record i holds list element c.
            int i = 0;
            for (int c = 0; c < list.Count; c++)
            {
                p_pos[i].color = list[c].color.r;

                p_pos[i].posx = convertF32ToF16(list[c].pos.x);
                p_pos[i].posy = convertF32ToF16(list[c].pos.y);
                p_pos[i].posz = convertF32ToF16(list[c].pos.z);
                // The w lanes are zeroed because the F16_4 items have four components while the
                // source vectors have three.
                p_pos[i].posw = 0;

                p_pos[i].tc0x = convertF32ToF16(list[c].tc.x);
                p_pos[i].tc0y = convertF32ToF16(list[c].tc.y);
                p_pos[i].tc1x = convertF32ToF16(list[c].tc2.x);
                p_pos[i].tc1y = convertF32ToF16(list[c].tc2.y);

                p_pos[i].nrmx = convertF32ToF16(list[c].normal.x);
                p_pos[i].nrmy = convertF32ToF16(list[c].normal.y);
                p_pos[i].nrmz = convertF32ToF16(list[c].normal.z);
                p_pos[i].nrmw = 0;

                p_pos[i].tanx = convertF32ToF16(list[c].tangent.x);
                p_pos[i].tany = convertF32ToF16(list[c].tangent.y);
                p_pos[i].tanz = convertF32ToF16(list[c].tangent.z);
                p_pos[i].tanw = 0;

                ++i;
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, vtxcount * SharpZalvabexGfx.VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));
        }

        /// <summary>
        /// 地面描画用グリッド頂点バッファセット
        /// </summary>
        /// <param name="list"></param>
        public unsafe void setData(List<VertexPositionNormalMapTexture2Color>[,] list, SharpZalvabexMath.Vector3 minedge, SharpZalvabexMath.Vector3 maxedge)
        {
            // Flattens a two-dimensional grid of per-cell vertex lists into one buffer, row by
            // row: cells [0,0], [0,1] … then [1,0], and within a cell in list order. In a 2×2 grid
            // with 3 vertices per cell, the first vertex of cell [0,1] lands at record 3.
            if (vbo == IntPtr.Zero) return;

            // The total is summed first because initialize and the scratch allocation need the
            // full size before any vertex is written; every cell list must be non-null.
            vtxcount = 0;
            for (int j = 0; j < list.GetLength(0); j++)
            {
                for (int i = 0; i < list.GetLength(1); i++)
                {
                    vtxcount += list[j, i].Count;
                }
            }
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F16_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.COLOR,VertexDescriptor.Format.F32_1),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV0, VertexDescriptor.Format.F16_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV1, VertexDescriptor.Format.F16_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.NORMAL, VertexDescriptor.Format.F16_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.TANGENT, VertexDescriptor.Format.F16_4),
                };

            initialize(vd, vtxcount);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, vtxcount));
            VertexPositionNormalMapTexture2ColorCompressed* p_pos = (VertexPositionNormalMapTexture2ColorCompressed*)(void*)__addr;
            // k is the running output index across all cells, ending at vtxcount.
            int k = 0;
            for (int j = 0; j < list.GetLength(0); j++)
            {
                for (int i = 0; i < list.GetLength(1); i++)
                {
                    for (int n = 0; n < list[j, i].Count; n++)
                    {
                        p_pos[k].color = list[j, i][n].color.r;

                        p_pos[k].posx = convertF32ToF16(list[j, i][n].pos.x);
                        p_pos[k].posy = convertF32ToF16(list[j, i][n].pos.y);
                        p_pos[k].posz = convertF32ToF16(list[j, i][n].pos.z);
                        p_pos[k].posw = 0;

                        p_pos[k].tc0x = convertF32ToF16(list[j, i][n].tc.x);
                        p_pos[k].tc0y = convertF32ToF16(list[j, i][n].tc.y);
                        p_pos[k].tc1x = convertF32ToF16(list[j, i][n].tc2.x);
                        p_pos[k].tc1y = convertF32ToF16(list[j, i][n].tc2.y);

                        p_pos[k].nrmx = convertF32ToF16(list[j, i][n].normal.x);
                        p_pos[k].nrmy = convertF32ToF16(list[j, i][n].normal.y);
                        p_pos[k].nrmz = convertF32ToF16(list[j, i][n].normal.z);
                        p_pos[k].nrmw = 0;

                        p_pos[k].tanx = convertF32ToF16(list[j, i][n].tangent.x);
                        p_pos[k].tany = convertF32ToF16(list[j, i][n].tangent.y);
                        p_pos[k].tanz = convertF32ToF16(list[j, i][n].tangent.z);
                        p_pos[k].tanw = 0;

                        ++k;
                    }
                }
            }
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, vtxcount * SharpZalvabexGfx.VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));

            // Bounds are recorded only after the upload, and not at all when the grid is empty or
            // vbo is zero.
            this.minCornerX = minedge.x;
            this.minCornerY = minedge.y;
            this.minCornerZ = minedge.z;

            this.maxCornerX = maxedge.x;
            this.maxCornerY = maxedge.y;
            this.maxCornerZ = maxedge.z;
        }

        /// <summary>
        /// 地面描画用グリッド頂点バッファセット(非圧縮)
        /// </summary>
        /// <param name="list"></param>
        public unsafe void setDataWithoutCompress(List<VertexPositionNormalMapTexture2Color>[,] list, SharpZalvabexMath.Vector3 minedge, SharpZalvabexMath.Vector3 maxedge)
        {
            // Same grid traversal as setData, but stores 32-bit values and the whole colour. The
            // item order POSITION, UV0, UV1, COLOR, NORMAL, TANGENT differs from the source
            // struct's field order, so fields are assigned one by one by name rather than copied
            // as a whole struct.
            if (vbo == IntPtr.Zero) return;

            vtxcount = 0;
            for (int j = 0; j < list.GetLength(0); j++)
            {
                for (int i = 0; i < list.GetLength(1); i++)
                {
                    vtxcount += list[j, i].Count;
                }
            }
            if (vtxcount == 0)
            {
                return;
            }

            // 頂点フォーマット宣言
            VertexDescriptor.VDItem[] vd = new VertexDescriptor.VDItem[]
                {
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.POSITION, VertexDescriptor.Format.F32_3),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV0, VertexDescriptor.Format.F32_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.UV1, VertexDescriptor.Format.F32_2),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.COLOR,VertexDescriptor.Format.F32_4),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.NORMAL, VertexDescriptor.Format.F32_3),
                    new VertexDescriptor.VDItem(VertexDescriptor.Attribute.TANGENT, VertexDescriptor.Format.F32_3),
                };

            initialize(vd, vtxcount);

            // 頂点バッファにデータ格納
            IntPtr __addr = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxBufferAllocUploadTemporaryBuffer(vdh, vtxcount));
            VertexPositionNormalMapTexture2ColorWithoutFlag* p_pos = (VertexPositionNormalMapTexture2ColorWithoutFlag*)(void*)__addr;
            int k = 0;
            for (int j = 0; j < list.GetLength(0); j++)
            {
                for (int i = 0; i < list.GetLength(1); i++)
                {
                    for (int n = 0; n < list[j, i].Count; n++)
                    {
                        p_pos[k].pos = list[j, i][n].pos;
                        p_pos[k].normal = list[j, i][n].normal;
                        p_pos[k].tangent = list[j, i][n].tangent;
                        p_pos[k].color = list[j, i][n].color;
                        p_pos[k].tc = list[j, i][n].tc;
                        p_pos[k].tc2 = list[j, i][n].tc2;
                        ++k;
                    }
                }
            }
            // The byte count is again the total vertex count times the descriptor stride.
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferUpload(vbo, 0, vtxcount * VertexDescriptor.getByteSize(vdh), __addr));
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxBufferFreeUploadTemporaryBuffer(__addr));

            this.minCornerX = minedge.x;
            this.minCornerY = minedge.y;
            this.minCornerZ = minedge.z;

            this.maxCornerX = maxedge.x;
            this.maxCornerY = maxedge.y;
            this.maxCornerZ = maxedge.z;
        }

        /// <summary>
        /// f32 → f16変換
        /// </summary>
        private static ushort convertF32ToF16(float val)
        {
            // 下限
            if (Math.Abs(val) <= 1 * Math.Pow(2, -14))
            {
                // Magnitudes at or below 2^-14, including 0 and -0, all encode as +0, so no
                // subnormal or negative-zero halves are produced.
                return 0;
            }
            // ±2 return their encodings directly: exponent 1 biased to 16, giving 16 << 10 =
            // 0x4000, plus the sign bit for -2.
            if (val == 2f)
            {
                return (ushort)0x4000;
            }
            if (val == -2f)
            {
                return (ushort)0xc000;
            }

            // The sign is taken before Abs, so the remaining steps work on the magnitude only.
            bool isPositive = (0 < val);
            val = Math.Abs(val);

            // Normalizes val into [1, 2) by halving or doubling and counts the binary exponent: 6
            // halves twice to 1.5 with exp 2, and 0.75 doubles once to 1.5 with exp -1.
            int exp = 0;
            if (2f <= val)
            {
                while (2f <= val)
                {
                    val /= 2f;
                    ++exp;
                }
            }
            else
            {
                while (val < 1f)
                {
                    val *= 2f;
                    --exp;
                }
            }

            // The 10 fraction bits are what follows the leading 1, truncated rather than rounded:
            // for 1.5, 1.5 × 1024 = 1536, which the mask reduces to 512.
            int frac = (int)(val * 1024f) & ((1 << 10) - 1);
            int iexp = exp + 15;// 指数部は15がオフセット

            // For 6, this gives (17 << 10) | 512 = 0x4600; for -0.75, it gives 0x8000 | (14 << 10)
            // | 512 = 0xBA00.
            return (ushort)((isPositive ? 0 : (1 << 15)) | (iexp << 10) | frac);
        }
    }

    /// <summary>
    /// Registers vertex formats with native code and returns integer handles, which are then used
    /// to look up the byte size of one vertex.
    /// </summary>
    public class VertexDescriptor
    {
        // ref http://msdn.microsoft.com/ja-jp/library/bb204881(v=vs.94).aspx
        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxVertexDescriptorCreate(VDItem[] list, int count);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxVertexDescriptorGetByteSize(int handle);


        /// <summary>
        /// Values are set explicitly because they reach native code inside VDItem.
        /// </summary>
        public enum Attribute
        {
            POSITION = 0,   // x, y, z, [w]
            NORMAL = 1,     // x, y, z, [w]
            TANGENT = 2,    // x, y, z, [w]
            UV0 = 3,        // x, y
            UV1 = 4,        // x, y
            COLOR = 5,      // r, g, b, a
            SKINIDX = 6,    // [w], [u], idx[2], idx[1], idx[0]
            SKINWGT = 7,	// [w], wgt[3], wgt[2], wgt[1], wgt[0]
        }
        /// <summary>
        /// Values follow declaration order starting at 0, so inserting or reordering members
        /// changes what native code receives for every later format.
        /// </summary>
        public enum Format
        {
            SN8_4,       // SIGNED._NORM, 8bit, 4dimention
            UN8_4,       // UNSIGNED_NORM, 8bit, 4
            SN16_4,      // SIGNED_NORM, 16bit, 4
            UN16_4,      // UNSIGNED_NORM, 16bit, 4
            SN32_4,      // SIGNED_NORM, 32bit, 4
            UN32_4,      // UNSIGNED_NORM, 32bit, 4
            F16_4,       // FLOAT, 16bit, 4
            F32_4,       // FLOAT, 32bit, 4
            SN32_3,      // SIGNED_NORM, 32bit, 3
            UN32_3,      // UNSIGNED_NORM, 32bit, 3
            F32_3,       // FLOAT, 32bit, 3
            SN8_2,       // SIGNED._NORM, 8bit, 2
            UN8_2,       // UNSIGNED_NORM, 8bit, 2
            SN16_2,      // SIGNED_NORM, 16bit, 2
            UN16_2,      // UNSIGNED_NORM, 16bit, 2
            SN32_2,      // SIGNED_NORM, 32bit, 2
            UN32_2,      // UNSIGNED_NORM, 32bit, 2
            F16_2,       // FLOAT, 16bit, 2
            F32_2,       // FLOAT, 32bit, 2
            SN8_1,       // SIGNED._NORM, 8bit, 1
            UN8_1,       // UNSIGNED_NORM, 8bit, 1
            SN16_1,      // SIGNED_NORM, 16bit, 1
            UN16_1,      // UNSIGNED_NORM, 16bit, 1
            SN32_1,      // SIGNED_NORM, 32bit, 1
            UN32_1,      // UNSIGNED_NORM, 32bit, 1
            F16_1,       // FLOAT, 16bit, 1
            F32_1,       // FLOAT, 32bit, 1
            UN10_3,      // UNSIGNED_NORM, 10bit, 3
            SN10_3,      // SIGNED_NORM, 10bit, 3
            INT_4,
        }

        /// <summary>
        /// One attribute with its storage format; arrays of these are passed to native code, so
        /// attr must stay ahead of fmt.
        /// </summary>
        public struct VDItem
        {
            public Attribute attr;
            public Format fmt;

            public VDItem(Attribute a, Format f)
            {
                attr = a;
                fmt = f;
            }
        }

        /// <summary>
        /// Passes the whole array and its length, so items must not be null; VertexBuffer keeps the
        /// returned handle in vdh.
        /// </summary>
        public static int create(VDItem[] items)
        {
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxVertexDescriptorCreate(items, items.Length));
        }

        /// <summary>
        /// Stride in bytes of one vertex for the handle; VertexBuffer multiplies it by the vertex
        /// count for capacity and upload sizes.
        /// </summary>
        public static int getByteSize(int handle)
        {
            return SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxVertexDescriptorGetByteSize(handle));
        }
    }

    /// <summary>
    /// クリッピング用
    /// </summary>
    public class ViewVolume : IDisposable
    {
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxViewVolumeCreate();

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxViewVolumeInitialize(IntPtr ptr, SharpZalvabexMath.Matrix4 proj, SharpZalvabexMath.Matrix4 view);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxViewVolumeDelete(IntPtr ptr);
        
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxViewVolumeSegmentClip(IntPtr ptr, SharpZalvabexMath.Segment3 segment, out SharpZalvabexMath.Segment3 result);

        /// <summary>
        /// Owns the native view volume; Dispose deletes it and resets this to zero, after which
        /// clipSegment3 no longer calls native code.
        /// </summary>
        IntPtr _native = IntPtr.Zero;

        /// <summary>
        /// Creates the native object first, then initializes it from the projection and view
        /// matrices.
        /// </summary>
        public ViewVolume(SharpZalvabexMath.Matrix4 proj, SharpZalvabexMath.Matrix4 view)
        {
            _native = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxViewVolumeCreate());
            SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxViewVolumeInitialize(_native, proj, view));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing because the handle is cleared after deletion; the disposing
        /// flag is not consulted.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(()=>zalvabexGfxViewVolumeDelete(_native));
                _native = IntPtr.Zero;
            }
        }

        public bool clipSegment3(SharpZalvabexMath.Segment3 segment, out SharpZalvabexMath.Segment3 result)
        {
            // After Dispose, returns false with a default segment.
            if (_native == IntPtr.Zero)
            {
                result = new SharpZalvabexMath.Segment3();
                return false;
            }

            // A local is needed because a lambda cannot capture an out parameter; the native
            // result is copied into result after the call returns.
            SharpZalvabexMath.Segment3 tmp = new SharpZalvabexMath.Segment3();
            bool ret = SharpZalvabex.Common.callPInvokeFunc(()=>zalvabexGfxViewVolumeSegmentClip(_native, segment, out tmp));
            result = tmp;
            return ret;
        }
    }
}

/*
 * Wraps one native model object from zalvabexCore.dll in a disposable managed class and forwards
 * queries and edits to it through P/Invoke. The constructor used decides ownership: the
 * path-and-GUID constructor creates the object with an external reference and sets own, the
 * path-only constructor creates it without one and immediately does an import-test load, and the
 * pointer constructor adopts an existing handle. Dispose and ReleaseForToolWithSync read own to
 * choose how to let go of the handle, and then zero it. Nearly every method first checks _native
 * against zero and returns a neutral default, so a released instance stays callable. Strings go
 * out as byte arrays from StringConv.convert and come back as pointer-and-length or
 * buffer-and-length pairs turned into strings by StringConv.New.
 */
using SharpZalvabexMath;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SharpZalvabex;
using SharpZalvabexBase;

namespace SharpZalvabexGfx {
    /// <summary>
    /// Holds at most one native handle at a time; once it is zeroed, every accessor returns its
    /// default instead of calling native code.
    /// </summary>
    public class ModelData : IDisposable {
        /// <summary>
        /// Zero means there is no native object or it has already been released. Every public
        /// method tests this before calling into the DLL.
        /// </summary>
        IntPtr _native = IntPtr.Zero;
        /// <summary>
        /// Set only by the path-and-GUID constructor. It picks the release call in Dispose and is
        /// the only way load and unload reach native code.
        /// </summary>
        bool own = false;

        /// <summary>
        /// Global sync with no model argument, called only from ReleaseForToolWithSync after a
        /// reference is removed; the returned bool is not used.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxGfxObjectSync();

        /// <summary>
        /// addexref is true only from the owning constructor, and that is the reference later
        /// dropped by zalvabexGfxModelDataRemoveExRef.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr zalvabexGfxModelDataConstruct(
            byte[] path,
            byte[] guid,
            bool compress,
            bool addexref);

        /// <summary>
        /// Paired with zalvabexGfxModelDataUnloadForImportTest, which Dispose calls for instances
        /// where own is false.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataLoadforImportTest(IntPtr modeldata);

        /// <summary>
        /// Drops the external reference taken when the object was constructed with addexref true.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataRemoveExRef(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataUnloadForImportTest(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataLoad(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataUnload(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr zalvabexGfxModelDataGetMaterialInfo(IntPtr modeldata, int index);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataInitializeByDef(IntPtr modeldata, byte[] path);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataRenamePath(IntPtr modeldata, byte[] path);

        /// <summary>
        /// The Vector3 comes back by value, so the managed SharpZalvabexMath.Vector3 layout must
        /// match what the native side returns; zalvabexGfxModelDataGetCenter relies on the same
        /// match.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Vector3 zalvabexGfxModelDataGetSize(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Vector3 zalvabexGfxModelDataGetCenter(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetMaterialInfoIndex(IntPtr modeldata, byte[] materialname);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetMeshClusterMaterialIndex(IntPtr modeldata, int clusterindex);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetGeomInfoIndexCount(IntPtr modeldata, int geominfoindex);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetMaterialInfoBlendType(IntPtr modeldata, byte[] mtlname, int blendType);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr zalvabexGfxModelDataGetMaterial(IntPtr modeldata, uint materialInfoIndex);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetMotionNameCount(IntPtr modeldata);

        /// <summary>
        /// Native writes the name into the caller's byte buffer and reports its byte count through
        /// length.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataGetMotionName(IntPtr modeldata, int index, byte[] str, out int length);

        /// <summary>
        /// Returns a separate native motion object that must be read with the two calls below and
        /// then released with zalvabexGfxModelDataDeleteMotionEntity.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr zalvabexGfxModelDataLoadMotionEntity(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataMotionEntityGetCount(IntPtr motionentity);

        /// <summary>
        /// Each item yields a Vector2 value plus a name given as pointer and length.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Vector2 zalvabexGfxModelDataMotionEntityGetItem(IntPtr motionentity, int index, out IntPtr str, out int length);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataDeleteMotionEntity(IntPtr motionentity);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataIsOverInfluenceCount(IntPtr modeldata, int geominfoIndex);

        /// <summary>
        /// The caller supplies parallel arrays of string pointers and lengths; [In][Out] makes the
        /// marshaller copy the filled entries back, and count reports how many are valid.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataGetTextureNameList(IntPtr modeldata, [In][Out] IntPtr[] str, [In][Out] int[] length, out int count);

        /// <summary>
        /// Returns a pointer into native memory plus a length rather than filling a managed buffer.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataGetPath(IntPtr modeldata, out IntPtr str, out int length);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSaveDefFile(IntPtr modeldata, byte[] path);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataIsModified(IntPtr modeldata);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataReconstruct(IntPtr modeldat);
        
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataEvalMaterialCount(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataValidateVertexDescriptor(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataClearMaterialGUID(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetMaterialGUID(IntPtr _native, int index, byte[] guid);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetVertexCompressMode(IntPtr _native, bool compress);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return:MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataGetVertexCompressMode(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetInheritScale(IntPtr _native, bool inherit);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataGetInheritScale(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetVrmSpringBoneLimit(IntPtr _native, float limit);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern float zalvabexGfxModelDataGetStartTime(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern float zalvabexGfxModelDataGetEndTime(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Vector3 zalvabexGfxModelDataGetPreviewOffset(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern Vector3 zalvabexGfxModelDataGetPreviewAngle(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetMeshCollisionVerticesCount(IntPtr ptr);

        /// <summary>
        /// Writes all collision vertices through a raw pointer into a buffer sized from
        /// zalvabexGfxModelDataGetMeshCollisionVerticesCount.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private unsafe static extern void zalvabexGfxModelDataGetMeshCollisionVertices(IntPtr ptr, Vector3 *result);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetNodeCount(IntPtr ptr);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataGetNodeName(IntPtr ptr, int index, out IntPtr str, out int length);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataHasUnTriangulateMesh(IntPtr _native);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataSetSkinnedBoundSphereRadiusScale(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern float zalvabexGfxModelDataGetSkinnedBoundSphereRadiusScale(IntPtr ptr);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxModelDataIsVrm(IntPtr ptr);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataVrmGetTextureNum(IntPtr ptr);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataVrmGetTextureName(IntPtr ptr, int index, byte[] str, out int length);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataVrmStoreTextureToFile(IntPtr ptr, int index, byte[] path);

        /// <summary>
        /// Size query used to allocate the buffer that zalvabexGfxModelDataVrmGetImageArray fills.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataVrmGetImageArraySize(IntPtr ptr, int index);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataVrmGetImageArray(IntPtr ptr, int index, byte[] buffer);

        /// <summary>
        /// Fills a caller buffer and reports the used length, like the VRM texture-name call.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern void zalvabexGfxModelDataVrmGetMaterialDef(IntPtr ptr, int index, byte[] buffer, out int length);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataVrmGetLookAtType(IntPtr ptr);

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int zalvabexGfxModelDataGetLODLevelCount(IntPtr ptr);

        /// <summary>
        /// Values mirror the integers returned by zalvabexGfxModelDataVrmGetLookAtType; None is
        /// also the managed answer when there is no native object or the model is not VRM.
        /// </summary>
        public enum VrmLookAtType
        {
            None = -1,
            Bone = 0,
            BlendShape = 1,
            Texture = 2
        }

        /// <summary>
        /// Owning constructor: the native object is created with an external reference, so Dispose
        /// later removes that reference, and load and unload are enabled.
        /// </summary>
        public ModelData(string path, Guid guid, bool vtxCompress)
        {
            
            _native = Common.callPInvokeFunc(()=> zalvabexGfxModelDataConstruct(
                StringConv.convert(path),
                GUID.ManagedGuidToNativeGuid(guid),
                vtxCompress,
                true
            ));
            own = true;
        }

        /// <summary>
        /// Non-owning constructor for import checks: empty GUID, compression off, no external
        /// reference, followed straight away by an import-test load.
        /// </summary>
        public ModelData(string path)
        {
            _native = Common.callPInvokeFunc(()=> zalvabexGfxModelDataConstruct(
                StringConv.convert(path),
                GUID.ManagedGuidToNativeGuid(Guid.Empty),
                false,
                false
            ));

            // own stays false here, so Dispose undoes this load with
            // zalvabexGfxModelDataUnloadForImportTest.
            Common.callPInvoke(() => 
                zalvabexGfxModelDataLoadforImportTest(_native)
            );
        }

        /// <summary>
        /// Adopts an existing handle with own false. Load and unload therefore do nothing, and
        /// Dispose calls zalvabexGfxModelDataUnloadForImportTest on this handle.
        /// </summary>
        public ModelData(IntPtr ptr)
        {
            _native = ptr;
        }

        /// <summary>
        /// Returns the current raw handle. This is zero after Dispose or ReleaseForToolWithSync,
        /// but a copy taken earlier keeps the old value.
        /// </summary>
        public IntPtr getNativeModelDataPtr()
        {
            return _native;
        }


        /// <summary>
        /// No finalizer is declared, so release happens only through an explicit Dispose or
        /// ReleaseForToolWithSync.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// The disposing flag is not consulted, so the release path is the same either way. Zeroing
        /// _native makes any second call a no-op.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                if (own)
                    Common.callPInvoke(() => zalvabexGfxModelDataRemoveExRef(_native));
                else
                    Common.callPInvoke(() => zalvabexGfxModelDataUnloadForImportTest(_native));
                _native = IntPtr.Zero;
            }
        }
        
        /// <summary>
        /// Forwards only for owned instances. An import-test or adopted instance returns silently.
        /// </summary>
        public void load()
        {
            if (_native == IntPtr.Zero)
                return;
            if (!own)
                return;

            Common.callPInvoke(
                () => zalvabexGfxModelDataLoad(_native)
            );
        }
        /// <summary>
        /// Same gating as load: it needs a live handle and own set.
        /// </summary>
        public void unload()
        {
            if (_native == IntPtr.Zero)
                return;
            if (!own)
                return;

            Common.callPInvoke(
                () => zalvabexGfxModelDataUnload(_native)
            );
        }
        /// <summary>
        /// Returns a new MaterialInfo wrapper on every call, or null when there is no native object
        /// or the native lookup gives a zero pointer.
        /// </summary>
        public MaterialInfo getMaterialInfo(int index)
        {
            if (_native == IntPtr.Zero)
                return null;
            IntPtr ptr = Common.callPInvokeFunc(
                () => zalvabexGfxModelDataGetMaterialInfo(_native, index)
            );

            if (ptr == IntPtr.Zero)
                return null;

            return new MaterialInfo(ptr); 
        }

        /// <summary>
        /// For owned instances it removes the external reference like Dispose and then runs the
        /// global sync. Non-owned instances are left untouched.
        /// </summary>
        public void ReleaseForToolWithSync()
        {
            if (own && _native != IntPtr.Zero)
            {
                Common.callPInvoke(() => zalvabexGfxModelDataRemoveExRef(_native));
                // Zeroed before the sync, so a later Dispose finds nothing to release and does not
                // remove the reference twice.
                _native = IntPtr.Zero;

                Common.callPInvoke(() => zalvabexGfxGfxObjectSync());
            }
        }
        /// <summary>
        /// A null path is ignored silently instead of being passed to StringConv.convert.
        /// </summary>
        public void initializeByDef(string path)
        {
            if (_native != IntPtr.Zero && path != null)
                Common.callPInvoke(()=> zalvabexGfxModelDataInitializeByDef(_native, StringConv.convert(path)));
        }

        /// <summary>
        /// Same null-path guard as initializeByDef.
        /// </summary>
        public void renamePath(string path)
        {
            if (_native != IntPtr.Zero && path != null)
                Common.callPInvoke(()=> zalvabexGfxModelDataRenamePath(_native, StringConv.convert(path)));
        }

        /// <summary>
        /// With no native object the result is Vector3.zero, which is also what a zero-size model
        /// would report.
        /// </summary>
        public Vector3 getSize()
        {
            if (_native == IntPtr.Zero)
                return Vector3.zero;

            return Common.callPInvokeFunc(() => zalvabexGfxModelDataGetSize(_native));
        }

        public Vector3 getCenter()
        {
            if (_native == IntPtr.Zero)
                return Vector3.zero;

            return getCenterImpl(_native);
        }
        /// <summary>
        /// Static helper that repeats the zero check, so it can be handed any raw handle.
        /// </summary>
        private static Vector3 getCenterImpl(IntPtr modeldata)
        {
            if (modeldata == IntPtr.Zero)
                return Vector3.zero;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetCenter(modeldata));
        }

        /// <summary>
        /// Looks up the material by name on the native side. The int is passed straight through
        /// without range checking.
        /// </summary>
        public void setBlendType(string mtlname, int type)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(() => zalvabexGfxModelDataSetMaterialInfoBlendType(_native, StringConv.convert(mtlname), type));
        }

        /// <summary>
        /// Also returns 0 when there is no native object, which is the same value as the first
        /// material index.
        /// </summary>
        public int getMaterialIndex(string name)
        {
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc(() => zalvabexGfxModelDataGetMaterialInfoIndex(
                _native,
                StringConv.convert(name)
            ));
        }

        /// <summary>
        /// Maps a mesh cluster index to a material index; returns 0 with no native object.
        /// </summary>
        public int getMeshClusterMaterialIndex(int index)
        {
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetMeshClusterMaterialIndex(_native, index));
        }

        /// <summary>
        /// The index refers to a geometry info entry, and the result is that entry's index count.
        /// </summary>
        public int getIndexCount(int index)
        {
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetGeomInfoIndexCount(_native, index));
        }
        public int getBoneCount(int index)
        {
            return 0;
        }

        /// <summary>
        /// The index is unsigned, unlike the int indexes taken by the other material lookups.
        /// </summary>
        public Material getMaterial(uint index)
        {
            if (_native == IntPtr.Zero)
                return null;
            IntPtr ptr = Common.callPInvokeFunc(() => zalvabexGfxModelDataGetMaterial(_native, index));
            if (ptr == IntPtr.Zero)
                return null;
            return new Material(ptr, false);
        }

        /// <summary>
        /// Returns false with no native object. Otherwise the native side decides for the given
        /// geometry info index.
        /// </summary>
        public bool isOverInfluenceCount(int index)
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataIsOverInfluenceCount(_native, index));
        }

        /// <summary>
        /// Collects texture names into 64-entry pointer and length arrays and converts the first
        /// count entries. For example, a count of 3 yields a three-element array built from
        /// buffer[0..2] and length[0..2].
        /// </summary>
        public string[] getTextureNameList()
        {
            if (_native == IntPtr.Zero)
                return null;
            IntPtr[] buffer = new IntPtr[64];
            int[] length = new int[64];
            int count = 0;

            Common.callPInvoke(() => 
                zalvabexGfxModelDataGetTextureNameList(_native, buffer, length, out count)
            );

            // The result is sized by count, so a model with no textures gives an empty array, not
            // null.
            string[] lst = new string[count];

            for(int i=0; i<count; i++)
            {
                lst[i] = StringConv.New(buffer[i], length[i]);
            }

            return lst;
        }

        /// <summary>
        /// Returns an empty list for zero motions and null only when there is no native object.
        /// </summary>
        public List<string> getMotionNameList()
        {
            if (_native == IntPtr.Zero)
                return null;

            List<string> lst = new List<string>();

            int count = Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetMotionNameCount(_native));
            // One 256-byte buffer is reused for every name. Each name is converted into a string
            // before the next call overwrites the buffer.
            byte[] buffer = new byte[256];

            for(int i=0; i<count; i++)
            {
                int length = 0;
                // The out argument writes into the captured local length, which the following line
                // reads.
                Common.callPInvoke(()=> zalvabexGfxModelDataGetMotionName(_native, i, buffer, out length));

                lst.Add(StringConv.New(buffer,length));
            }

            return lst;
        }

        /// <summary>
        /// Maps each motion name to its Vector2 from a temporary native motion object. The result
        /// is empty, not null, when that object cannot be created or holds no items.
        /// </summary>
        public Dictionary<string, Vector2> getMotion()
        {
            if (_native == IntPtr.Zero)
                return null;

            Dictionary<string, Vector2> lst = new Dictionary<string, Vector2>();

            // Separate native object, released below after the items are read.
            IntPtr motionentity = Common.callPInvokeFunc(() => zalvabexGfxModelDataLoadMotionEntity(_native));

            if (motionentity == IntPtr.Zero)
                return lst;

            int count = Common.callPInvokeFunc(() => zalvabexGfxModelDataMotionEntityGetCount(motionentity));
            if (count == 0)
                return lst;

            for(int i=0; i<count; i++)
            {
                IntPtr str = IntPtr.Zero;
                int length = 0;

                Vector2 v = Common.callPInvokeFunc(() => zalvabexGfxModelDataMotionEntityGetItem(motionentity, i, out str, out length));
                string name = StringConv.New(str, length);
                // Indexer assignment, so a repeated name keeps the value of its last item. For
                // example, items ("run", a) then ("run", b) leave a single entry run→b.
                lst[name] = v;
            }
            // Runs only after every item has been converted, because the name pointers come from
            // this entity.
            Common.callPInvoke(()=> zalvabexGfxModelDataDeleteMotionEntity(motionentity));

            return lst;
        }

        /// <summary>
        /// Returns an empty string rather than null when there is no native object.
        /// </summary>
        public string getPath()
        {
            if (_native == IntPtr.Zero)
                return "";

            IntPtr str = IntPtr.Zero;
            int length = 0;

            // The pointer and length come back through the out locals and are copied into a
            // managed string by StringConv.New.
            Common.callPInvoke(()=> zalvabexGfxModelDataGetPath(_native, out str, out length));
            return StringConv.New(str, length);
        }

        /// <summary>
        /// Writes the definition file to the given path; it does nothing when there is no native
        /// object.
        /// </summary>
        public void saveDefFile(string path)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSaveDefFile(_native, StringConv.convert(path)));
        }

        /// <summary>
        /// Returns false with no native object, so a released model never reports pending changes.
        /// </summary>
        public bool isModified()
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataIsModified(_native));
        }

        /// <summary>
        /// Forwards with no arguments beyond the handle and returns nothing to report.
        /// </summary>
        public void reconstruct()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataReconstruct(_native));
        }

        public void constructPBRMaterial()
        {
        }

        /// <summary>
        /// Returns true when there is no native object, unlike the other bool queries here, which
        /// default to false.
        /// </summary>
        public bool evalMaterialCount()
        {
            if (_native == IntPtr.Zero)
                return true;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataEvalMaterialCount(_native));
        }

        /// <summary>
        /// Forwards with no arguments beyond the handle; nothing is returned.
        /// </summary>
        public void validateVertexDesc()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataValidateVertexDescriptor(_native));
        }

        /// <summary>
        /// Clears the GUIDs on the native side; setMaterialGUID sets them one index at a time.
        /// </summary>
        public void clearMaterialGUID()
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataClearMaterialGUID(_native));
        }

        /// <summary>
        /// The Guid is converted to the native layout by GUID.ManagedGuidToNativeGuid, as in the
        /// owning constructor.
        /// </summary>
        public void setMaterialGUID(int index, Guid id)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSetMaterialGUID(_native, index, GUID.ManagedGuidToNativeGuid(id)));
        }

        /// <summary>
        /// Can change the mode after construction; the owning constructor set its starting value
        /// through vtxCompress.
        /// </summary>
        public void setVertexCompressMode(bool compress)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSetVertexCompressMode(_native, compress));
        }

        /// <summary>
        /// Returns false with no native object, which is the same as compression off.
        /// </summary>
        public bool getVertexCompressMode()
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetVertexCompressMode(_native));
        }

        /// <summary>
        /// Paired with getInheritScale; both go through the same zero-handle guard.
        /// </summary>
        public void setInheritScale(bool inherit)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSetInheritScale(_native, inherit));
        }

        public bool getInheritScale()
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetInheritScale(_native));
        }

        /// <summary>
        /// The float is passed through unchanged with no range check on the managed side.
        /// </summary>
        public void setVrmSpringBoneLimit(float limit)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSetVrmSpringBoneLimit(_native, limit));
        }

        /// <summary>
        /// Returns 0 with no native object, as getEndTime does.
        /// </summary>
        public float getStartTime()
        {
            if (_native == IntPtr.Zero)
                return 0.0f;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetStartTime(_native));
        }

        public float getEndTime()
        {
            if (_native == IntPtr.Zero)
                return 0.0f;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetEndTime(_native));
        }

        /// <summary>
        /// Returns Vector3.zero with no native object; getPreviewAngle does the same.
        /// </summary>
        public Vector3 getPreviewOffset()
        {
            if (_native == IntPtr.Zero)
                return Vector3.zero;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetPreviewOffset(_native));
        }

        public Vector3 getPreviewAngle()
        {
            if (_native == IntPtr.Zero)
                return Vector3.zero;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetPreviewAngle(_native));
        }

        /// <summary>
        /// Asks for the count, then lets native code write every vertex straight into a pinned
        /// managed array. For example, a count of 4 gives a four-element array filled in place. A
        /// count of zero returns null.
        /// </summary>
        public Vector3[] getMeshCollisionVertices()
        {
            if (_native == IntPtr.Zero)
                return null;
            int count = Common.callPInvokeFunc(() => zalvabexGfxModelDataGetMeshCollisionVerticesCount(_native));

            // Needed because &array[0] below would throw on an empty array.
            if (count == 0)
                return null;

            Vector3[] array = new Vector3[count];
            unsafe
            {
                // Pins the array so the garbage collector cannot move it while native code writes
                // through the pointer.
                fixed (Vector3 *pArray = &array[0])
                {
                    // C# forbids using a fixed local inside a lambda, so the pointer is copied to
                    // an ordinary local that the lambda can capture.
                    Vector3 *pResult = pArray;
                    Common.callPInvoke(() => zalvabexGfxModelDataGetMeshCollisionVertices(_native, pResult));
                }
            }
            return array;
        }

        /// <summary>
        /// Returns null both when there is no native object and when the model has no nodes, unlike
        /// getMotionNameList, which returns an empty list.
        /// </summary>
        public string[] getNodeNameList()
        {
            if (_native == IntPtr.Zero)
                return null;
            int count = Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetNodeCount(_native));

            if (count == 0)
                return null;
            
            string[] array = new string[count];
            for(int i=0; i<count; i++)
            {
                IntPtr str = IntPtr.Zero;
                int length = 0;

                // Each name is read as a pointer and length and copied at once into the managed
                // array.
                Common.callPInvoke(()=> zalvabexGfxModelDataGetNodeName(_native, i, out str, out length));
                array[i] = StringConv.New(str, length);
            }
            return array;
        }

        public bool hasUnTriangulateMesh()
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataHasUnTriangulateMesh(_native));
        }

        /// <summary>
        /// The scale is passed through unchanged; getSkinnedBoundSphereRadiusScale reads it back,
        /// or 0 when there is no native object.
        /// </summary>
        public void setSkinnedBoundSphereRadiusScale(float v)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataSetSkinnedBoundSphereRadiusScale(_native, v));
        }

        public float getSkinnedBoundSphereRadiusScale()
        {
            if (_native == IntPtr.Zero)
                return 0.0f;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataGetSkinnedBoundSphereRadiusScale(_native));
        }

        /// <summary>
        /// Returns 0 when there is no native object.
        /// </summary>
        public int getLODLevelCount()
        {
            if (_native == IntPtr.Zero)
                return 0;
            return zalvabexGfxModelDataGetLODLevelCount(_native);
        }

        /// <summary>
        /// Builds a new ModelExporter.ModelDataWrap on each call and hands it the same raw native
        /// pointer; null when released.
        /// </summary>
        public ModelExporter.ModelDataWrap GetModelData()
        {
            if (_native == IntPtr.Zero)
                return null;

            ModelExporter.ModelDataWrap m = new ModelExporter.ModelDataWrap();
            m.SetModel(_native);
            return m;
        }

        /// <summary>
        /// Gates vrmGetLookAtType; the other VRM methods call native code without checking it.
        /// </summary>
        public bool isVrm()
        {
            if (_native == IntPtr.Zero)
                return false;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataIsVrm(_native));
        }
        
        /// <summary>
        /// Gives the upper bound for the index taken by the other VRM texture methods.
        /// </summary>
        public int vrmGetTextureNum()
        {
            if (_native == IntPtr.Zero)
                return 0;
            return Common.callPInvokeFunc(()=> zalvabexGfxModelDataVrmGetTextureNum(_native));
        }

        /// <summary>
        /// The name is written into a fresh 256-byte buffer, and the reported length decides how
        /// many bytes become the string.
        /// </summary>
        public string vrmGetTextureName(int index)
        {
            if (_native == IntPtr.Zero)
                return "";

            int length = 0;
            byte[] str = new byte[256];

            Common.callPInvoke(()=> zalvabexGfxModelDataVrmGetTextureName(_native, index, str, out length));
            return StringConv.New(str, length);
        }

        /// <summary>
        /// Writes the indexed texture to the given path on the native side; nothing is returned.
        /// </summary>
        public void vrmStoreTextureToFile(int index, string path)
        {
            if (_native == IntPtr.Zero)
                return;
            Common.callPInvoke(()=> zalvabexGfxModelDataVrmStoreTextureToFile(_native, index, StringConv.convert(path)));
        }

        /// <summary>
        /// Two calls: size first, then a fill into an array of exactly that size. A size of 0
        /// yields an empty array.
        /// </summary>
        public byte[] vrmGetImageArray(int index)
        {
            if (_native == IntPtr.Zero)
                return null;

            int length = Common.callPInvokeFunc(()=> zalvabexGfxModelDataVrmGetImageArraySize(_native, index));
            byte[] buffer = new byte[length];

            Common.callPInvoke(()=> zalvabexGfxModelDataVrmGetImageArray(_native, index, buffer));

            return buffer;
        }

        /// <summary>
        /// Uses a fixed 4096-byte buffer; the returned length decides how much of it becomes the
        /// string.
        /// </summary>
        public string vrmGetMaterialDef(int index)
        {
            if (_native == IntPtr.Zero)
                return "";

            byte[] buffer = new byte[4096];
            int length = 0;

            Common.callPInvoke(()=> zalvabexGfxModelDataVrmGetMaterialDef(_native, index, buffer, out length));

            return StringConv.New(buffer, length);
        }

        /// <summary>
        /// Returns None when there is no native object or the model is not VRM.
        /// </summary>
        public VrmLookAtType vrmGetLookAtType()
        {
            if (_native == IntPtr.Zero)
                return VrmLookAtType.None;

            // The native int is cast directly to the enum, so a value outside the declared members
            // comes through as that number.
            if (isVrm())
                return (VrmLookAtType)Common.callPInvokeFunc(()=> zalvabexGfxModelDataVrmGetLookAtType(_native));

            return VrmLookAtType.None;
        }
    }
}

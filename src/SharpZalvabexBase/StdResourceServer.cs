/*
 * Wraps a native resource server and the file system handle it is built on, both from
 * zalvabexCore.dll, and adds static helpers that get and set the native data version and pass byte
 * buffers to a native routine. The constructor creates the file system handle, builds the server
 * from it and registers the server. Release undoes these steps in reverse order and must be called
 * explicitly. The path methods first check the server handle and do nothing, or return null, when
 * it is zero. Every native call runs through SharpZalvabex.Common.callPInvoke or callPInvokeFunc.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexBase
{
    public class StdResourceServer
    {
        /// <summary>
        /// Native server handle. It stays zero if either creation step in the constructor returned
        /// zero, and then the path methods return early.
        /// </summary>
        private IntPtr svr;
        /// <summary>
        /// Native file system handle the server is created from, kept so that Release can delete it
        /// after the server.
        /// </summary>
        private IntPtr fs;
        [DllImport("zalvabexCore.dll")]
        static extern IntPtr zalvabexIOFSNewFS();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexIOFSDeleteFS(IntPtr fs);

        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexIOUnscramble(byte[] buffer, int length);
        [DllImport("zalvabexCore.dll")]
        static extern int zalvabexIOGetDataVersion();
        [DllImport("zalvabexCore.dll")]
        static extern void zalvabexIOSetDataVersion(int version);

        [DllImport("zalvabexCore.dll")]	// ResourceServer.
        static extern void zalvabexBaseResourceServerAddServer(IntPtr svr);
        [DllImport("zalvabexCore.dll")]	// ResourceServer.
        static extern void zalvabexBaseResourceServerRemoveServer(IntPtr svr);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern void zalvabexBaseResouceServerBringToFront(IntPtr svr);

        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern IntPtr zalvabexBaseStdResourceServerNewStdRsourceServer(IntPtr fs);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern void zalvabexBaseStdResouceServerDeleteStdResourceServer(IntPtr svr);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern void zalvabexBaseStdResouceServerAddTexturePath(IntPtr svr, byte[] path);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern void zalvabexBaseStdResouceServerAddShaderPath(IntPtr svr, byte[] path);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern void zalvabexBaseStdResouceServerBringToFront(IntPtr svr, byte[] path);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern int zalvabexBaseStdResouceServerGetTextureCount(IntPtr svr);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseStdResouceServerGetTexturePath(IntPtr svr, int index, byte[] buffer, ref int size);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        static extern int zalvabexBaseStdResouceServerGetShaderCount(IntPtr svr);
        [DllImport("zalvabexCore.dll")]	// StdResourceServer.
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexBaseStdResouceServerGetShaderPath(IntPtr svr, int index, byte[] buffer, ref int size);

        /// <summary>
        /// Passes the whole buffer to the native routine, which works on it in place.
        /// </summary>
        public static
        void CheckData(byte[] buffer, bool p)
        {
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexIOUnscramble(buffer, buffer.Length);
                });
        }

        /// <summary>
        /// Works like the other overload, but passes only the first size bytes. Size is cast to
        /// int, so the caller must keep it within the buffer length.
        /// </summary>
        public static
        void CheckData(byte[] buffer, uint size)
        {
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexIOUnscramble(buffer, (int)size);
                    });
        }

        public static
        int GetDataVersion()
        {
            return SharpZalvabex.Common.callPInvokeFunc<int>(() => {
                return zalvabexIOGetDataVersion();
                    });
        }

        public static
        void SetDataVersion(int version)
        {
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexIOSetDataVersion(version);
                    });
        }

        /// <summary>
        /// Creation is staged: the server is built only when the file system handle is non-zero,
        /// and registered only when the server handle is non-zero. A failure at any step leaves the
        /// later handles at zero.
        /// </summary>
        public StdResourceServer()
        {
            SharpZalvabex.Common.callPInvoke(() => {
                this.fs = zalvabexIOFSNewFS();
            if (this.fs != IntPtr.Zero) {
                this.svr = zalvabexBaseStdResourceServerNewStdRsourceServer(this.fs);
            if (this.svr != IntPtr.Zero)
                zalvabexBaseResourceServerAddServer(this.svr);
            }
                });
        }

        /// <summary>
        /// Unregisters the server before deleting it, then deletes the file system handle last,
        /// because the server was created from it.
        /// </summary>
        public void Release()
        {
            SharpZalvabex.Common.callPInvoke(() => {
                // Release ResourceServer.
            if (this.svr != IntPtr.Zero) {
                zalvabexBaseResourceServerRemoveServer(this.svr);
                zalvabexBaseStdResouceServerDeleteStdResourceServer(this.svr);
                }
            if (this.fs != IntPtr.Zero)
                zalvabexIOFSDeleteFS(this.fs);
                    });
        }

        public
        void addTexturePath(String path) {
            if (this.svr == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => {
                // StringConv converts the path to a byte array before it is passed to the native
                // call.
                zalvabexBaseStdResouceServerAddTexturePath(this.svr, StringConv.convert(path));
                    });
        }

        public
        void addShaderPath(String path) {
            if (this.svr == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexBaseStdResouceServerAddShaderPath(this.svr, StringConv.convert(path));
                    });
        }

        /// <summary>
        /// Makes two native calls in order: first the server-specific call with the converted path,
        /// then the generic ResourceServer call on the same handle.
        /// </summary>
        public
        void bringToFront(String path) {
            if (this.svr == IntPtr.Zero)
                return;
            SharpZalvabex.Common.callPInvoke(() => {
                zalvabexBaseStdResouceServerBringToFront(this.svr, StringConv.convert(path));
            zalvabexBaseResouceServerBringToFront(this.svr);
                    });
        }

        public
        String[] getTextureList() {
            if (this.svr == IntPtr.Zero)
                return null;
            return SharpZalvabex.Common.callPInvokeFunc<string[]>(() => {
                // The count is read first and sets the size of the result array. Each path is then
                // copied into one shared 512-byte buffer, and its used length comes back through
                // size. If a getter call fails, the loop stops and the remaining entries stay
                // null. For example, count 3 with a failure at index 1 gives a path, null, null.
                var count = zalvabexBaseStdResouceServerGetTextureCount(this.svr);
            var list = new String[count];
            int size = 0;
            var path = new byte[512];
            for (int i=0; i<count; i++) {
                if (!zalvabexBaseStdResouceServerGetTexturePath(this.svr, i, path, ref size))
                    break;
                list[i] = StringConv.New(path, size);
            }
            return list;
                    });
        }

        public
        String[] getShaderList() {
            if (this.svr == IntPtr.Zero)
                return null;
            return SharpZalvabex.Common.callPInvokeFunc<string[]>(() => {
                // Uses the same scheme as getTextureList, with the shader count and shader path
                // calls.
                var count = zalvabexBaseStdResouceServerGetShaderCount(this.svr);
            var list = new String[count];
            int size = 0;
            var path = new byte[512];
            for (int i=0; i<count; i++) {
                if (!zalvabexBaseStdResouceServerGetShaderPath(this.svr, i, path, ref size))
                    break;
                list[i] = StringConv.New(path, size);
            }
            return list;
                    });
        }
    }
}

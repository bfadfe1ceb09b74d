/*
 * Static helpers over zalvabexCore.dll for resource files, byte compression and a native code
 * buffer. Path strings are turned into byte arrays with StringConv.convert before each native
 * call. readResourceFileAllBytes joins a size query, a temporary native file-system handle and one
 * read into a single managed array. compress drains a MemoryStream, asks the native compressor for
 * output no larger than the input, and writes either the compressed bytes or the original bytes to
 * the BinaryWriter.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;

namespace SharpZalvabexIO
{
    public class FSEx
    {
        /// <summary>
        /// These are the compressor status codes that compress treats as success; any other status
        /// makes it return false.
        /// </summary>
        private const int Z_OK = 0;
        private const int Z_STREAM_END = 1;
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOInitializeResourceFileInfo(byte[] path);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOExistsResourceFile(byte[] path);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern long zalvabexIOGetResourceFileSize(byte[] path);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOFSReadFile(System.IntPtr fs,byte[] path, byte[] output);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr zalvabexIOFSNewFS();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOFSDeleteFS(System.IntPtr fs);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern long zalvabexIOFSGetFileSize(System.IntPtr fs, byte[] path);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int zalvabexBaseCompressUtilCompress(byte[] src, long srcLength, byte[] dst, ref long dstLength);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr zalvabexIOGetCodes(bool flg, ref int length);

        public static bool initializeResourceFileInfo(string inPath)
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOInitializeResourceFileInfo(SharpZalvabexBase.StringConv.convert(inPath));
            });
        }

        public static bool existsResourceFile(string inPath)
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOExistsResourceFile(SharpZalvabexBase.StringConv.convert(inPath));
            });
        }

        public static byte[] readResourceFileAllBytes(string inPath)
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                // The path is converted once and reused for both the size query and the read.
                byte[] pathBytes = SharpZalvabexBase.StringConv.convert(inPath);
                long length = zalvabexIOGetResourceFileSize(pathBytes);
                // The array is sized before reading, so a zero length gives an empty array; if no
                // native file-system handle can be made, the caller gets a zero-filled array of
                // the full length.
                byte[] bytes = new byte[length];
                if (length > 0)
                {
                    System.IntPtr fs = zalvabexIOFSNewFS();
                    if (fs != System.IntPtr.Zero)
                    {
                        zalvabexIOFSReadFile(fs, pathBytes, bytes);
                        // The temporary file-system handle is deleted right after the single read,
                        // so none is kept between calls.
                        zalvabexIOFSDeleteFS(fs);
                    }
                }
                return bytes;
            });
        }

        /// <summary>
        /// Returns a raw native pointer and writes the element count through refCodeCnt, which must
        /// point to writable memory; unlike the other methods it calls native code without the
        /// shared wrapper.
        /// </summary>
        public unsafe static byte* getCodes(bool flag, int* refCodeCnt)
        {
            int cnt = 0;
            byte* cd;
            cd = (byte*)zalvabexIOGetCodes(flag, ref cnt);
            *refCodeCnt = cnt;
            return cd;
        }


        public static bool compress(BinaryWriter inWriter, MemoryStream inStream)
        {
            long length = inStream.Length;
            byte[] srcBuff = new byte[length];
            bool ret = true;

            // Reads one byte per step from the stream's current position into a buffer sized to
            // the stream's full Length.
            for (long i = 0; i < length; ++i)
            {

                srcBuff[i] = (byte)inStream.ReadByte();
            }
            byte[] compressBuff = new byte[length];
            // compressSize goes in as the capacity of compressBuff (the input length) and comes
            // back through ref as the compressed size.
            long compressSize = length;
            int status = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexBaseCompressUtilCompress(srcBuff, inStream.Length, compressBuff, ref compressSize);
            });
            if ((status == Z_OK) || (status == Z_STREAM_END))
            {
                //圧縮成功時
                long calcSize = Math.Min(compressSize, length);
                // Example: for 100 input bytes with a reported size of 60, calcSize is 60 and
                // compressBuff is written; if the report is 100 or more, calcSize is clamped to
                // 100 and the original bytes are written, so the output is never larger than the
                // input.
                byte[] writeBuff = (calcSize == length) ? srcBuff : compressBuff;
                for (long i = 0; i < calcSize; ++i)
                {
                    inWriter.Write(writeBuff[i]);
                }
            }
            else
            {
                // On any other status nothing is written to inWriter.
                ret = false;
            }

            //GCにしか破棄しない
            srcBuff = null;
            compressBuff = null;
            return ret;
        }
    }
}

/*
 * Wraps a native texture handle from zalvabexCore.dll in a disposable managed object and forwards
 * its operations through SharpZalvabex.Common.callPInvoke or callPInvokeFunc. Handles come from
 * the constructors, from create, or from the static load methods. Each of these paths adds one
 * external reference when it gets a non-zero handle, and Release removes it again. For wrappers
 * built by the parameterless constructor, Release also drops the plain reference. Most instance
 * methods check _native first and do nothing, or return a fixed default, when it is zero. Static
 * helpers decode image files, list loadable files and query driver-wide state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using SharpZalvabexBase;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Common = SharpZalvabex.Common;



namespace SharpZalvabexGfx
{
	/// <summary>
	/// Several wrappers may share one native handle; each one holds its own external reference and
	/// has to be released on its own.
	/// </summary>
	public class Texture : IDisposable
	{

		/// <summary>
		/// Set only by load(string, ...), with a copy of the path; every other construction route
		/// leaves it null.
		/// </summary>
		public string loadpath;
		/// <summary>
		/// A zero value means no texture. Release resets it to zero, so later calls on the wrapper
		/// become no-ops or return defaults.
		/// </summary>
		public IntPtr _native = System.IntPtr.Zero;
		/// <summary>
		/// When true, Release also removes the plain native reference, not just the external one.
		/// Only the parameterless constructor sets it, so textures from load and from create on
		/// such an instance get this behaviour.
		/// </summary>
		bool deleteAsCreator;

		bool managedResourceAttached=false;


		/// <summary>
		/// Starts empty; load or create fills _native later, and this wrapper then owns the plain
		/// reference as creator.
		/// </summary>
		public Texture()
		{
			_native = IntPtr.Zero;
			deleteAsCreator = true;
		}

		/// <summary>
		/// Wraps an existing handle without owning it, adding only an external reference for
		/// Release to remove. A zero handle gives an empty wrapper and adds nothing.
		/// </summary>
		public Texture(IntPtr obj)
		{
			_native = obj;
			deleteAsCreator = false;
			if (_native != IntPtr.Zero)
			{
				SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureAddExRef(_native));
			}
		}

		/// <summary>
		/// Asks the driver to create a texture from path, guid and the format flags. An external
		/// reference is added only when the returned handle is non-zero, so on failure the wrapper
		/// stays empty.
		/// </summary>
		public Texture(
			string path,
			Guid guid,
			int type,
			bool srgb,
			bool genmipmap,
			TEXTUREUSAGE usage,
			bool compress,
			PREMULTIPLIEDTYPE premultiplied)
		{
			_native = SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxGfxDriverCreateTexture(StringConv.convert(path), type, GUID.ManagedGuidToNativeGuid(guid) , srgb, genmipmap, (int)usage, compress));

			if (_native != IntPtr.Zero)
			{
				SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureAddExRef(_native));
			}

			// The flag is false even though this constructor created the texture, so Release drops
			// only the external reference.
			deleteAsCreator = false;
		}

		/// <summary>
		/// Builds a second wrapper for the same handle through Texture(IntPtr), which adds another
		/// external reference. Both wrappers need their own Release, and isEqual reports them as
		/// equal.
		/// </summary>
		public Texture makeNewReference()
		{
			return new Texture(_native);

		}


		public void Dispose()
		{
			// Goes straight to Release, so a second Dispose finds _native zero and does nothing.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void Dispose(bool disposing)
		{
			Release();
		}

		public void managedResourceAttach()
		{
			this.managedResourceAttached = true;
		}

		public void managedResourceDetach()
		{
			this.managedResourceAttached = false;
		}




		//==================================================================================初期化ここから
		public bool isEqual(Texture t)
		{
			// Equality is by handle only: two empty wrappers compare equal, and a null argument
			// never does.
			if (t == null) { return false; }

			return (t._native == this._native);
		}

		//参照も持っておくタイプを解放する。ただ生成だけして持っているタイプ（こちらはコレクションクラスから直接作る）は手動解放
		public void Release()
		{
			// The external reference is removed first, then the plain one if this wrapper is the
			// creator. Zeroing _native afterwards makes a repeated call a no-op.
			if (_native != IntPtr.Zero)
			{
				SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureRemoveExRef(_native));

				if (deleteAsCreator)
				{
					SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureRemoveRef(_native));
				}

				_native = IntPtr.Zero;
			}
		}

		public void Delete()
		{
			// Same effect as Release.
			Release();
		}



		//==================================================================================初期化ここまで

		//==================================================================================アクセスここから

		public int getWidth()
		{
			if (_native == IntPtr.Zero)
			{
				// An empty wrapper reports 1, not 0. getHeight, getStoredWidth and getStoredHeight
				// use the same fallback.
				return 1;
			}

			return SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureGetWidth(_native));
		}

		public int getHeight()
		{
			if (_native == IntPtr.Zero)
			{
				return 1;
			}

			return SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureGetHeight(_native));
		}

		public int getStoredWidth()
		{
			if (_native == IntPtr.Zero)
			{
				return 1;
			}

			return SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureGetStoredWidth(_native));
		}

		public int getStoredHeight()
		{
			if (_native == IntPtr.Zero)
			{
				return 1;
			}

			return SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureGetStoredHeight(_native));
		}

		public void setMagFilter(TEXTUREFILTER f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetMagFilter(_native, (int)f));
		}

		public void setMinFilter(TEXTUREFILTER f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetMinFilter(_native, (int)f));
		}

		public void setWrap(WRAPTYPE f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			// U and V get the same mode through two separate native calls; W is left unchanged and
			// has its own setter, setWWrap.
			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetUWrap(_native, (int)f));
			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetVWrap(_native, (int)f));
		}

		public void setUWrap(WRAPTYPE f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetUWrap(_native, (int)f));
		}

		public void setVWrap(WRAPTYPE f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetVWrap(_native, (int)f));
		}

		public void setWWrap(WRAPTYPE f)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetWWrap(_native, (int)f));
		}

		public void setAnisotropy(float v)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetAnisotropy(_native, v));
		}

		public void setType(int type)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetType(_native, type));
		}

		public void setUsage(TEXTUREUSAGE usage)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetUsage(_native, (int)usage));
		}

		public void setCompress(bool flg)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetCompress(_native, flg));
		}

		public void setPremultiplied(PREMULTIPLIEDTYPE premultiplied)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureSetPreMultiplied(_native, (int)premultiplied));
		}


		public bool isReloadRequired()
		{
			if (_native == IntPtr.Zero)
			{
				// An empty wrapper never asks for a reload.
				return false;
			}

			return SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureIsReloadRequired(_native));
		}

		public void renamePath(string path)
		{
			if (_native == IntPtr.Zero)
			{
				return;
			}

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureRenamePath(_native, StringConv.convert(path)));
		}

		public void create(int width, int height, bool srgb, int miplevel)
		{
			// Overwrites the handle without releasing a previous one, then adds the external
			// reference that Release later removes.
			_native= SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureCreateRGBA(width, height, srgb, miplevel));
			// If the driver returns zero, _native is now zero and no reference is added.
			if (_native != IntPtr.Zero)
			{
				SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureAddExRef(_native));
			}
		}

		/// <summary>
		/// Same flow as the RGBA overload but with an explicit format. The deleteAsCreator value
		/// set by this wrapper's constructor decides whether Release later also drops the plain
		/// reference.
		/// </summary>
		public void create(int width, int height, TEXTUREFFORMAT format, int miplevel)
		{
			_native = SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxTextureCreateWithFormat(width, height, (int)format, miplevel));
			if (_native != IntPtr.Zero)
			{
				SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureAddExRef(_native));
			}
		}

		//テクスチャで一塊の書き込み命令が始まるときにつけるラベルみたいなもん
		//画像にメモリから色をかき込むときは最初にこれを呼ばないと動かない
		public void enableWrite()
		{
			if (_native == IntPtr.Zero) { return; }

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureEnableWrite(_native));
		}

		public void apply()
		{
			if (_native == IntPtr.Zero) { return; }

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureApply(_native));
		}

		public void storeSubPixel2DDelay(int x, int y, int w, int h, uint[] list, TEXTUREFFORMAT format, int sx, int sy, int swidth, int level)
		{
			if (_native == IntPtr.Zero) { return; }

			// Asks the driver for a staging buffer covering the w by h region at (x, y) of the
			// given level.
			IntPtr buffer = SharpZalvabex.Common.callPInvokeFunc(() => zalvabexGfxGfxDriverStoreTexture2DDelay(_native, x, y, w, h, (int)format, sx, sy, swidth, level));

			// A zero buffer means no staging memory was handed out, so the upload goes through the
			// immediate storeSubPixel2D with the same arguments.
			if (buffer == IntPtr.Zero)
			{
				this.storeSubPixel2D(x, y, w, h, list, format, sx, sy, swidth, level);
			}
			else
			{
				unsafe
				{
					uint* buf = (uint*)buffer;

					// Copies the source rectangle into the staging buffer packed with row pitch w,
					// reading list with row stride swidth from origin (sx, sy), one 32-bit value
					// per pixel. For example, with w=2, h=2, sx=1, sy=3 and swidth=10, the buffer
					// receives list[31], list[32], list[41] and list[42]. list must hold at least
					// (sy+h-1)*swidth+sx+w entries, or the indexing throws.
					for (int j = 0; j < h; j++)
					{
						for (int i = 0; i < w; i++)
						{
							buf[j * w + i] = list[(j + sy) * swidth + (sx + i)];
						}
					}
				}
			}
		}

		public void copyTexture2DDelay(int dx, int dy, int dw, int dh, int dlevel
			, int sx, int sy, int slevel, Texture src)
		{
			// src must not be null, because its handle is read when the native call is built; a
			// zero source handle is passed on as is.
			if (_native == IntPtr.Zero) { return; }

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxGfxDriverCopyTexture2DDelay(_native, dx, dy, dw, dh, dlevel, sx, sy, slevel, src._native));
		}


		public void storeSubPixel2D(int x, int y, int w, int h, uint[] list, TEXTUREFFORMAT format, int sx, int sy, int swidth, int level)
		{
			if (_native == IntPtr.Zero) { return; }

			// Hands the whole array to the native store along with the source origin and stride
			// swidth; nothing is copied in managed code here.
			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureStoreSubImage2DUInt32(_native, x, y, w, h, list, (int)format, sx, sy, swidth, level));
		}

		//Delayしていないというか、DelayできないRGBAFloatもここにいていい。
		public unsafe void storeSubPixel2D(int x, int y, int w, int h, byte* list, TEXTUREFFORMAT format, int level)
		{
			if (_native == IntPtr.Zero) { return; }

			// The pointer is taken to start at the region's first pixel: the source origin is
			// fixed at (0, 0) and the stride equals w, so rows must be packed with no gap between
			// them.
			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureStoreSubImage2D(_native, x, y, w, h, list , (int)format, 0, 0, w, level));
		}


		public static void getColor(string name, out uint[] list, ref int width, ref int height)
		{
			int twidth = 0, theight = 0;
			// width and height are overwritten with whatever the native loader writes back, even
			// when loading fails; in that case list stays null.
			IntPtr rawimage = Common.callPInvokeFunc(() => zalvabexGfxTextureLoadRawImageFromFile(StringConv.convert(name), out twidth, out theight));
			width = twidth;
			height = theight;

			//ロードしたばかりのデバイスに依存しないImageの中身を取り出す。
			list = null;
			if (rawimage != IntPtr.Zero)
			{
				// One uint per pixel, so a 640 by 480 image needs 307200 entries. The raw image is
				// deleted once its pixels are in templist.
				uint[] templist = new uint[width * height];

				Common.callPInvoke(() => zalvabexGfxTextureRawImageStoreToUInt32Buffer(rawimage, templist));

				list = templist;

				Common.callPInvoke(() => zalvabexGfxTextureDeleteRawImage(rawimage));


			}


		}

		/// <summary>
		/// Returns null when the native load fails. Otherwise the handle goes into a wrapper from
		/// the parameterless constructor, so that wrapper is the creator and Release removes both
		/// references.
		/// </summary>
		public static Texture load(string path, bool srgb, TEXTURESHAPE shape, TEXTUREUSAGE usage)
		{
			IntPtr v = Common.callPInvokeFunc(() => zalvabexGfxTextureLoad(StringConv.convert(path), srgb, (int)shape, (int)usage));

			if (v == IntPtr.Zero) return null;

			Texture ret = new Texture();
			ret._native = v;
			ret.loadpath = string.Copy(path);

			SharpZalvabex.Common.callPInvoke(() => zalvabexGfxTextureAddExRef(v));

			return ret;
		}


		public static Texture load(Stream stream, bool srgb,bool genmipmap ,TEXTURESHAPE shape,TEXTUREUSAGE usage)
		{
			// A null stream gives null. A non-null stream must support Length and Position,
			// because it is rewound to 0 and read in a single Read call into a buffer of its full
			// length.
			if (stream == null) { return null; }
			byte[] buffer = new byte[stream.Length];
			stream.Position = 0;
			stream.Read(buffer, 0, (int)stream.Length);


			IntPtr nativeTexture = Common.callPInvokeFunc(() => zalvabexGfxGfxDriverCreateTextureByFileImage(buffer, (int)stream.Length, srgb, genmipmap, (int)shape, (int)usage));
			// A failed decode gives null; a texture loaded this way has no loadpath.
			if (nativeTexture == IntPtr.Zero)
			{
				return null;
			}

			Texture ret = new Texture();
			ret._native = nativeTexture;
			Common.callPInvoke(() => zalvabexGfxTextureAddExRef(nativeTexture));

			return ret;


		}

		public static string[] getLoadableFileList(string path)
		{
			int count = 0;
			IntPtr list = Common.callPInvokeFunc(() => zalvabexPluginLoaderPluginDescCreateLoadableFileList(StringConv.convert(path), out count));
			// An empty native list gives null rather than an empty array.
			if(count == 0) { return null; }
			string[] ret=new string[count] ;
			for(int i = 0; i < count; i++)
			{
				IntPtr str = IntPtr.Zero;
				int length = 0;
				Common.callPInvoke(() => zalvabexPluginLoaderPluginGetFileName(list, i, out str, out length));
				// Names of zero length become "" instead of going through StringConv.New.
				if (length > 0)
				{
					ret[i] = StringConv.New(str, length);
				}
				else
				{
					ret[i] = "";
				}
			}

			// The native list is freed only after every name has been turned into a managed
			// string.
			Common.callPInvoke(() => zalvabexPluginLoaderPluginDescDeleteLoadableFileList(list));



			return ret;
		}





		/// <summary>
		/// Paths are passed as byte arrays built by StringConv.convert, and GUIDs as byte arrays
		/// from GUID.ManagedGuidToNativeGuid.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxGfxDriverCreateTexture(byte[] path, int type, byte[] guid, bool srgb, bool genmipmap, int usage, bool compress);

		


		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxGfxDriverGetMaxTexture2DSize();

		/// <summary>
		/// Returns a pointer to a staging buffer for the region, or zero when none is given;
		/// storeSubPixel2DDelay handles both cases.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxGfxDriverStoreTexture2DDelay(IntPtr texture,int x,int y,int w,int h, int format, int sx, int sy, int stride, int level);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxGfxDriverCopyTexture2DDelay(IntPtr texture, int x, int y, int w, int h, int dlevel
			, int sx, int sy, int slevel, IntPtr src);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxGfxDriverCreateTextureByFileImage(byte[] buffer,int bufferLength,bool srgb,bool genmipmap,int shape,int usage);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexPluginLoaderPluginDescCreateLoadableFileList(byte[] path,out int count);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexPluginLoaderPluginGetFileName(IntPtr list, int index, out IntPtr str, out int length);


		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexPluginLoaderPluginDescDeleteLoadableFileList(IntPtr list);

		//==============================================================
		//テクスチャデータ登録用API
		//==============================================================

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTexturSetGuid(IntPtr texture,byte[] buffer);

		/// <summary>
		/// Each AddExRef made by a constructor, create or load is matched by one RemoveExRef in
		/// Release.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureAddExRef(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureRemoveExRef(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureRemoveRef(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetWidth(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetHeight(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetStoredWidth(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetStoredHeight(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetMagFilter(IntPtr texture,int filter);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetMinFilter(IntPtr texture, int filter);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetUWrap(IntPtr texture ,int type);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetVWrap(IntPtr texture, int type);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetWWrap(IntPtr texture, int type);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetAnisotropy(IntPtr texture,float v);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetType(IntPtr texture, int type);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetUsage(IntPtr texture, int usage);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetCompress(IntPtr texture, bool flg);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetPreMultiplied(IntPtr texture, int type);

		/// <summary>
		/// The native bool is returned as one byte, so it is marshalled as I1 rather than the
		/// default four-byte Win32 BOOL.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		[return:MarshalAs(UnmanagedType.I1)]
		static extern bool zalvabexGfxTextureIsReloadRequired(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureRenamePath(IntPtr texture,byte[] path);

		//==============================================================
		//テクスチャ作成用
		//==============================================================

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxTextureCreateRGBA(int width, int height, bool srgb, int miplevel);

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxTextureCreateWithFormat(int width, int height, int format, int miplevel);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureEnableWrite(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureApply(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureStoreSubImage2DUInt32(IntPtr texture, int x, int y, int w, int h, uint[] buffer, int format,int sx,int sy,int stride, int level);

		[DllImport("zalvabexCore.dll")]
		unsafe static extern void zalvabexGfxTextureStoreSubImage2D(IntPtr texture, int x, int y, int w, int h, byte* buffer, int format, int sx, int sy, int stride, int level);


		//==============================================================

		//==============================================================
		//テクスチャ取得用（外部ファイル展開）
		//==============================================================
		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxTextureLoad(byte[] path, bool srgb, int shape, int usage);



		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTexturePushFindTextureBaseDirectory(byte[] path);



		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTexturePopFindTextureBaseDirectory();

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetTextureStoreJobSerial();

		/// <summary>
		/// Also marshalled as a one-byte bool, like zalvabexGfxTextureIsReloadRequired.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool zalvabexGfxTextureTextureStorJobFinished(int serial);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureForceReloadFileTextures();
		//================================================

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureGetFileName(IntPtr texture, out IntPtr str, out int length);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureGetFilePath(IntPtr texture, out IntPtr str, out int length);

		/// <summary>
		/// buffer must have room for 16 bytes, which is what getGuid allocates.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureGetGuid(IntPtr texture, byte[] buffer);


		//==============================================================
		//一時的なテクスチャ登録用とフィードバック用
		//==============================================================

		[DllImport("zalvabexCore.dll")]
		[return: MarshalAs(UnmanagedType.I1)]
		static extern bool zalvabexGfxTextureIsSrgb(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetSrgb(IntPtr texture, bool flg);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureSetGenMipmap(IntPtr texture, bool flg);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureAddRef(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureReloadIfLoaded(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetRefCount(IntPtr texture);

		[DllImport("zalvabexCore.dll")]
		static extern int zalvabexGfxTextureGetFormat(IntPtr texture);

		/// <summary>
		/// buffer must hold width*height pixels of the requested level; getColor(out, level) sizes
		/// it that way.
		/// </summary>
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureGetPixels(IntPtr texture, uint[] buffer, int level);


		//==============================================================


		//==============================================================
		//画像ファイルからの読み込み
		//==============================================================

		[DllImport("zalvabexCore.dll")]
		static extern IntPtr zalvabexGfxTextureLoadRawImageFromFile(byte[] path, out int width, out int height);
		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureRawImageStoreToUInt32Buffer(IntPtr image, uint[] buffer);

		[DllImport("zalvabexCore.dll")]
		static extern void zalvabexGfxTextureDeleteRawImage(IntPtr image);

		//==============================================================
		//他で使いそう
		//==============================================================
		public void getColor(out uint[] list, int level)
		{
			if (this._native == IntPtr.Zero)
			{
				list = null;
				return;
			}

			// Each mip level halves the size through a right shift: width 256 at level 2 gives 64.
			// A size shifted below 1 becomes 0, which gives an empty array.
			int width = Common.callPInvokeFunc(() => zalvabexGfxTextureGetWidth(this._native) >> level);
			int height = Common.callPInvokeFunc(() => zalvabexGfxTextureGetHeight(this._native) >> level);
			int length = width * height;
			uint[] templist = new uint[length];
			Common.callPInvoke(() => zalvabexGfxTextureGetPixels(this._native,templist,level));
			list = templist;

		}

		public string getFileName()
		{
			// An empty wrapper gives "". Otherwise the native pointer and length are turned into a
			// managed string by StringConv.New, and getFilePath follows the same pattern.
			if (this._native == IntPtr.Zero) { return ""; }
			IntPtr str = IntPtr.Zero;
			int length = 0;
			Common.callPInvoke(() => zalvabexGfxTextureGetFileName(this._native,out str, out length));

			return StringConv.New(str, length);
		}

		public string getFilePath()
		{
			if (this._native == IntPtr.Zero) { return ""; }
			IntPtr str = IntPtr.Zero;
			int length = 0;
			Common.callPInvoke(() => zalvabexGfxTextureGetFilePath(this._native, out str, out length));

			return StringConv.New(str, length);
		}

		public Guid getGuid()
		{
			// An empty wrapper reports Guid.Empty. Otherwise the 16 native bytes are converted by
			// GUID.NativeGuidToManagedGuid.
			if (this._native == IntPtr.Zero) { return Guid.Empty; }

			byte[] buffer = new byte[16];
			Common.callPInvoke(() => zalvabexGfxTextureGetGuid(this._native,buffer));
			return GUID.NativeGuidToManagedGuid(buffer);
		}

		public void setGuid(Guid id)
		{
			if (this._native == IntPtr.Zero) { return; }
			Common.callPInvoke(() => zalvabexGfxTexturSetGuid(this._native, GUID.ManagedGuidToNativeGuid(id)));
		}

		

		public bool isSrgb()
		{
			if (this._native == IntPtr.Zero) { return false; }
			return Common.callPInvokeFunc(() => zalvabexGfxTextureIsSrgb(this._native));
		}

		public void setSrgb(bool b)
		{
			if (this._native == IntPtr.Zero) { return; }
			Common.callPInvoke(() => zalvabexGfxTextureSetSrgb(this._native,b));
		}

		public void setGenMipmap(bool flg)
		{
			if(this._native == IntPtr.Zero) { return; }
			Common.callPInvoke(() => zalvabexGfxTextureSetGenMipmap(this._native,flg));
		}

		public void addRef()
		{
			if (this._native == IntPtr.Zero) { return; }
			// This changes only the plain reference count. Release removes at most one plain
			// reference, and only for creator wrappers, so extra addRef calls need their own
			// removeRef.
			Common.callPInvoke(() => zalvabexGfxTextureAddRef(this._native));
		}

		public void removeRef()
		{
			if (this._native == IntPtr.Zero) { return; }
			Common.callPInvoke(() => zalvabexGfxTextureRemoveRef(this._native));
		}

		public void reloadIfLoaded()
		{
			if (this._native == IntPtr.Zero) { return; }
			Common.callPInvoke(() => zalvabexGfxTextureReloadIfLoaded(this._native));
		}

		public int getRef()
		{
			// -1000 is returned for an empty wrapper instead of a native count.
			if(this._native == IntPtr.Zero) { return -1000; }
			return Common.callPInvokeFunc(() => zalvabexGfxTextureGetRefCount(this._native));
		}

		public TEXTUREFFORMAT getTextureFormat()
		{
			if (this._native == IntPtr.Zero) { return TEXTUREFFORMAT.kINVALID; }
			// The native int is cast to the enum without a range check; an empty wrapper reports
			// kINVALID.
			return (TEXTUREFFORMAT)Common.callPInvokeFunc(() => zalvabexGfxTextureGetFormat(this._native));
		}



		//==============================================================


		//==============================================================
		//他で使いそう
		//==============================================================
		public static int getMaxTexture2DSize()
		{
			return Common.callPInvokeFunc(() => zalvabexGfxGfxDriverGetMaxTexture2DSize());
		}

		public static void pushFindTextureBaseDirectory(string path)
		{
			Common.callPInvoke(() => zalvabexGfxTexturePushFindTextureBaseDirectory(StringConv.convert(path)));
		}

		public static void popFindTextureBaseDirectory()
		{
			Common.callPInvoke(() => zalvabexGfxTexturePopFindTextureBaseDirectory());
		}

		public static int getTextureStoreJobSerial()
		{
			// The serial returned here is what textureStoreJobFinished takes to check whether that
			// store job is done.
			return Common.callPInvokeFunc(() => zalvabexGfxTextureGetTextureStoreJobSerial());
		}

		public static bool textureStoreJobFinished(int serial)
		{
			return Common.callPInvokeFunc(() => zalvabexGfxTextureTextureStorJobFinished(serial));
		}

		/// <summary>
		/// The body is empty, as is the body of textureStoreJobWaitQueuedJobFinished; neither one
		/// touches native state.
		/// </summary>
		public static void textureStoreJobDispatchAll()
		{
			//native側で排出タイミングを瞬間的なものへと書き換え済み
		}

		public static void textureStoreJobWaitQueuedJobFinished()
		{
			//native側で排出タイミングを瞬間的なものへと書き換え済み
		}

		public static void forceReloadFileTextures()
		{
			// Static and takes no handle, so it affects every file-loaded texture rather than one
			// wrapper.
			Common.callPInvoke(() => zalvabexGfxTextureForceReloadFileTextures());
		}

		//==============================================================
	}

}

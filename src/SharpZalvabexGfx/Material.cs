/*
 * Wraps a native material handle in a disposable C# object, and also exposes outline settings that
 * take no material handle through static methods. A constructor either adopts an existing handle
 * or asks the native library to create a material, then takes one external reference on it.
 * Dispose releases that reference and zeroes the handle. Every instance accessor checks the handle
 * first and returns a fixed fallback when it is zero, so a disposed or never-created object
 * answers with defaults and makes no native call. Strings go out as byte arrays from
 * StringConv.convert and come back as a pointer and length that StringConv.New turns into a
 * string.
 */
using SharpZalvabexBase;
using System;
using System.IO;
using System.Runtime.InteropServices;

using SharpZalvabexMath;

namespace SharpZalvabexGfx
{
    /// <summary>
    /// Each instance takes one external reference when it gets a non-zero handle and gives it back
    /// in Dispose. Plain references taken through addRef are counted separately, and Dispose does
    /// not release them.
    /// </summary>
    public class Material : IDisposable
    {
        /// <summary>
        /// Native material handle, or zero when nothing is bound. It stays zero when creation fails
        /// and is reset to zero by Dispose, and every instance accessor takes its fallback path
        /// when it sees zero. It is public, so outside code can overwrite it, and Dispose then
        /// releases the external reference on whatever handle the field holds at that moment.
        /// </summary>
        public IntPtr _native = IntPtr.Zero;  // zalvabexGfxMaterial*

        /// <param name="ptr">ロード済みのマテリアルデータのポインタ</param>
        public Material(IntPtr ptr, bool addref)
        {
            // The handle is adopted as given. Nothing here releases a reference the caller already
            // held; this object only adds its own external reference on top.
            _native = ptr;
            // A zero pointer produces an empty wrapper: no reference is taken, every accessor
            // returns its fallback, and Dispose does nothing.
            if(_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    // Taken whenever the pointer is non-zero, and balanced by the single
                    // zalvabexGfxMaterialRemoveExRef call in Dispose.
                    zalvabexGfxMaterialAddExRef(_native);
                });
            }
        }

        /// <summary> パスなしのシェーダー名(.cfx除く)で新しいマテリアルを作成する </summary>
        public Material(bool skinned, string shadername, Guid guid)
        {
            // The material is created under a prefixed name, but SetShader later receives the
            // plain name. For shadername "minimal", the material is created as "sharpmtl_minimal"
            // and its shader is set from "minimal".
            string shaderpath = "sharpmtl_" + shadername;
            StringConv.convert(shaderpath);
            // GUID.ManagedGuidToNativeGuid turns the managed Guid into the byte array that the
            // native create call takes. The prefixed name is converted inside the lambda as it is
            // passed.
            _native = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialCreate(GUID.ManagedGuidToNativeGuid(guid), StringConv.convert(shaderpath));
            });
            // If creation fails, the object stays empty. No reference is taken and no shader is
            // set, so later calls return fallbacks and Dispose has nothing to release.
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialAddExRef(_native);    // +1
            });
            // SetShader runs only after the reference is held, on a material this constructor just
            // created.
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetShader(_native, StringConv.convert(shadername));    // シェーダーのスロットを作成する
            });
        }

        // "" "minimal" や "minimal.fx" や "dll/Material/minimal.fx"を指定する
        public Material(string defimage, Guid guid, string name)
        {
            // Here the name argument becomes the material name as given, with no prefix added,
            // unlike the shader-name constructor.
            _native = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialCreate(GUID.ManagedGuidToNativeGuid(guid), StringConv.convert(name));
            });
            // A failed create leaves the handle zero, and both the reference and the definition
            // text are skipped.
            if (_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxMaterialAddExRef(_native);     // +1
                });
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    // defimage is handed over as definition text through
                    // zalvabexGfxMaterialSetDefText, the same native call that setDefByText makes
                    // on an existing material.
                    zalvabexGfxMaterialSetDefText(_native, StringConv.convert(defimage));
                });
            }
        }

        /// <summary>
        /// Releases the external reference and tells the garbage collector not to finalize this
        /// object. A second call does nothing, because the first call already zeroed the handle.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases only the external reference that a constructor took. Any references added
        /// through addRef stay in place and must be dropped with removeRef.
        /// </summary>
        public void Dispose(bool disposing)
        {
            if (_native != IntPtr.Zero)
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexGfxMaterialRemoveExRef(_native);
                });
                // Zeroed after the release so that later calls, including a repeated Dispose, take
                // the fallback paths instead of passing a released handle to native code.
                _native = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The native side reports the name as a pointer and byte count instead of filling a
        /// buffer, and StringConv.New builds the string from that pair. An empty wrapper returns an
        /// empty string and makes no native call.
        /// </summary>
        public string getName()
        {
            if (_native == IntPtr.Zero) return "";

            // Plain locals, so the lambda can capture them, pass them by ref to the native call
            // and leave the reported values for reading after the call returns.
            IntPtr nameppv = IntPtr.Zero;
            int len = 0;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialGetName(_native, ref nameppv, ref len);
            });
            return StringConv.New(nameppv, len);
        }

        public void setName(string name)
        {
            if (_native == IntPtr.Zero) return;
            // The byte array is built once before the native call, and the lambda captures that
            // array.
            byte[] data = StringConv.convert(name);
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetName(_native, data);
            });
        }

        /// <summary> 初回のみ事前コンパイルしておく、通らなくても失敗扱いにはならない </summary>
        public void prepareShaderPrograms()
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // The native call returns nothing, so the caller cannot tell whether any program
                // was compiled.
                zalvabexGfxMaterialPrepareShaderPrograms(_native);
            });
        }

        public Shader getShader()
        {
            // Returns null both for an empty wrapper and when the material has no shader.
            if (_native == IntPtr.Zero) return null;
            IntPtr shaderPtr = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetShader(_native);

            });
            if (shaderPtr != IntPtr.Zero)
            {
                // Each call builds a new Shader object around the returned pointer. Repeated calls
                // therefore give separate wrapper objects, and comparing them by reference says
                // nothing about the shader itself.
                return new Shader(shaderPtr);
            }
            return null;
        }

        public void setShader(string shadername)
        {
            if (_native == IntPtr.Zero) return;
            // Takes the plain shader name. Unlike the shader-name constructor, it adds no prefix
            // and leaves the material name unchanged.
            byte[] data = StringConv.convert(shadername);
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetShader(_native, data);
            });
        }

        /// <summary>
        /// All four components go out on every call. A caller that sets a scalar slot still passes
        /// values for the other three.
        /// </summary>
        public void setParameterF(string slotname, float x, float y, float z, float w)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetParameterF(_native, StringConv.convert(slotname), x, y, z, w);
            });
        }

        /// <summary>
        /// Integer counterpart of setParameterF, with the same four-component form; getParameterI
        /// reads one of them back by channel.
        /// </summary>
        public void setParameterI(string slotname, int x, int y, int z, int w)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetParameterI(_native, StringConv.convert(slotname), x, y, z, w);
            });
        }

        /// <summary>
        /// The slot name is converted to bytes on each call. Nothing on this side checks that the
        /// material has such a slot before the value is sent.
        /// </summary>
        public void setParameterB(string slotname, bool b)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetParameterB(_native, StringConv.convert(slotname), b);
            });
        }

        /// <summary> テクスチャ名指定 </summary>
        public void setTextureFileName(string slotname, string texfilename)
        {
            // Names the texture by file rather than by object. getTextureFileName later reads back
            // the file name of whatever texture object the slot then holds.
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetTextureFileName(_native, StringConv.convert(slotname), StringConv.convert(texfilename));
            });
        }

        /// <summary> テクスチャポインタ指定 </summary>
        public void setTexture(string slotname, SharpZalvabexGfx.Texture tex)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // A null tex is sent as a zero pointer. Reading tex._native would throw on null.
                zalvabexGfxMaterialSetTexture(_native, StringConv.convert(slotname), tex != null ? tex._native : IntPtr.Zero);
            });
        }

        public SharpZalvabexGfx.Texture getTexture(string slotname)
        {
            if (_native == IntPtr.Zero) return null;
            // Looks the texture up by slot name. The same native lookup backs getTextureFileName.
            IntPtr texptr = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetTextureBySlotName(_native, StringConv.convert(slotname));
            });
            if (texptr != IntPtr.Zero)
            {
                // A new Texture wrapper is built on every successful lookup. An empty slot, an
                // unknown slot or an empty wrapper all give null.
                return new Texture(texptr);
            }
            return null;
        }

        public SharpZalvabexGfx.Texture getTexture(int index)
        {
            if (_native == IntPtr.Zero) return null;
            IntPtr texptr = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                // Looks the texture up by position instead of by name. A zero pointer for that
                // index gives null, just as in the slot-name overload.
                return zalvabexGfxMaterialGetTextureByIndex(_native, index);
            });
            if (texptr != IntPtr.Zero)
            {
                return new Texture(texptr);
            }
            return null;
        }

        public int getEnumCount(string slotname)
        {
            // Returns 0 for an empty wrapper, so a loop over getEnumString indexes bounded by this
            // count runs no times.
            if (_native == IntPtr.Zero) return 0;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetEnumCount(_native, StringConv.convert(slotname));
            });
        }

        /// <summary>
        /// Three results are possible: an empty string for an empty wrapper, null when the native
        /// lookup reports failure, and the entry text otherwise. Callers must handle both empty and
        /// null.
        /// </summary>
        public string getEnumString(string slotname, int index)
        {
            if (_native == IntPtr.Zero) return "";
            IntPtr nameppv = IntPtr.Zero;
            int length = 0;
            if (SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetEnumString(_native, StringConv.convert(slotname), index, ref nameppv, ref length);
            }))
            {
                return StringConv.New(nameppv, length);
            }
            return null;
        }

        public static int getMaterialTextureNumMax()
        {
            // Static and passes no handle, so it works without any Material instance and is
            // unaffected by Dispose.
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetMaterialTextureNumMax();
            }); ;
        }

        /// <summary>
        /// Returns the shader file name with directory and extension stripped by
        /// Path.GetFileNameWithoutExtension: a reported path of dll/Material/minimal.fx comes back
        /// as minimal. Like getEnumString, it returns an empty string for an empty wrapper and null
        /// when the native call fails.
        /// </summary>
        public String getShaderName()
        {
            if (_native == IntPtr.Zero) return "";

            IntPtr nameppv = IntPtr.Zero;
            int len = 0;
            if (SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetShaderFileName(_native, ref nameppv, ref len);
            }))
            {
                return Path.GetFileNameWithoutExtension(SharpZalvabexBase.StringConv.New(nameppv, len));
            }
            return null;
        }

        /// <summary>
        /// Reports a slot's parameter type, editor-hidden flag and name by index. It returns true
        /// only when the native lookup succeeds.
        /// </summary>
        public bool getSlotName(int idx, ref UNIFORMPARAMTYPE paramtype, ref bool hideInEditor, out string name)
        {
            // The out parameter name must be assigned on every path, so it is set here. paramtype
            // and hideInEditor keep the values the caller passed in.
            if (_native == IntPtr.Zero)
            {
                name = "";
                return false;
            }

            IntPtr nameptr = IntPtr.Zero;
            int nameLen = 0;
            // C# does not allow ref parameters inside a lambda, so they are copied into locals
            // that the lambda can capture. The caller's values seed these locals and are passed to
            // the native call in place.
            UNIFORMPARAMTYPE tmpparamtype = paramtype;
            bool tmphideInEditor = hideInEditor;
            if(SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetSlotName(_native, idx, ref tmpparamtype, ref tmphideInEditor, ref nameptr, ref nameLen);
            }))
            {
                // Copied back only on success, so the caller's variables change only after a
                // lookup that worked.
                paramtype = tmpparamtype;
                hideInEditor = tmphideInEditor;
                name = SharpZalvabexBase.StringConv.New(nameptr, nameLen);
                return true;
            }
            // On native failure all three outputs are reset. The caller sees kINVALID, false and
            // an empty name, not the values it passed in.
            name = "";
            paramtype = UNIFORMPARAMTYPE.kINVALID;
            hideInEditor = false;
            return false;
        }

        public UNIFORMPARAMTYPE getSlotType(string name)
        {
            if (_native == IntPtr.Zero) return UNIFORMPARAMTYPE.kINVALID;

            // The native int is cast to UNIFORMPARAMTYPE without validation, so a number outside
            // the enum's members comes back as that raw value.
            return (UNIFORMPARAMTYPE)SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetSlotType(_native, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        /// <summary>
        /// channel picks which component of the slot is read. The setter writes all four components
        /// at once.
        /// </summary>
        public float getParameterF(string slotname, int channel)
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetParameterF(_native, StringConv.convert(slotname), channel);
            });
        }

        public int getParameterI(string slotname, int channel)
        {
            if (_native == IntPtr.Zero) return 0;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetParameterI(_native, StringConv.convert(slotname), channel);
            });
        }

        /// <summary>
        /// Min and Max read a per-channel range for the slot. Both return 0 for an empty wrapper,
        /// the same as a real zero, so 0 alone does not show that the handle is missing.
        /// </summary>
        public float getParameterMin(string slotname, int channel)
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetParameterMin(_native, StringConv.convert(slotname), channel);
            });
        }

        public float getParameterMax(string slotname, int channel)
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetParameterMax(_native, StringConv.convert(slotname), channel);
            });
        }

        /// <summary>
        /// Returns a single flag with no channel argument, matching setParameterB.
        /// </summary>
        public bool getParameterB(string slotname)
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetParameterB(_native, StringConv.convert(slotname));
            });
        }


        /// <summary> Materialに対しテクスチャ名指定されているフルパスを返す。実テクスチャ名取得。 </summary>
        public string getTextureFileName(string slotname)
        {
            // Goes through the slot's texture object rather than any stored file name: it looks up
            // the texture and then asks that texture for its file name. An empty wrapper and an
            // empty slot both yield an empty string.
            if (_native == IntPtr.Zero) return "";
            IntPtr tex = SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetTextureBySlotName(_native, StringConv.convert(slotname));
            });
            if (tex != IntPtr.Zero)
            {
                IntPtr filename = IntPtr.Zero;
                int filenameLen = 0;
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    // The raw texture pointer is queried directly, without building a Texture
                    // wrapper, through an import that takes a texture rather than a material.
                    zalvabexGfxTextureGetFileName(tex, ref filename, ref filenameLen);
                });
                return SharpZalvabexBase.StringConv.New(filename, filenameLen);
            }
            return "";
        }

        /// <summary>
        /// Scroll speeds fall back to 0 for an empty wrapper. setUScrollSpeed and setVScrollSpeed
        /// write them.
        /// </summary>
        public float getUScrollSpeed()
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUScrollSpeed(_native);
            });
        }

        public float getVScrollSpeed()
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetVScrollSpeed(_native);
            });
        }

        public void setUScrollSpeed(float v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUScrollSpeed(_native, v);
            });
        }

        public void setVScrollSpeed(float v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetVScrollSpeed(_native, v);
            });
        }

        /// <summary>
        /// Falls back to 1 rather than 0, as do getVDiv, getUVStepFrameCount and getUVStepInterval.
        /// A caller that divides by the result never gets zero from an empty wrapper.
        /// </summary>
        public uint getUDiv()
        {
            if (_native == IntPtr.Zero) return 1;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUDiv(_native);
            });
        }

        public uint getVDiv()
        {
            if (_native == IntPtr.Zero) return 1;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetVDiv(_native);
            });
        }

        /// <summary>
        /// The value goes to the native side as given, with no range check on this side.
        /// </summary>
        public void setUDiv(uint v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUDiv(_native, v);
            });
        }

        public void setVDiv(uint v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetVDiv(_native, v);
            });
        }

        public float getUVStepInterval()
        {
            // A fallback of 1, not 0, for the step interval when no material is bound.
            if (_native == IntPtr.Zero) return 1f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUVStepInterval(_native);
            });
        }

        public void setUVStepInterval(float v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUVStepInterval(_native, v);
            });
        }

        /// <summary>
        /// Falls back to false for an empty wrapper, like the other flag getters.
        /// </summary>
        public bool getUVStepUseModelUVOrigin()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUVStepUseModelUVOrigin(_native);
            });
        }

        public void setUVStepUseModelUVOrigin(bool v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUVStepUseModelUVOrigin(_native, v);
            });
        }

        /// <summary>
        /// The frame count falls back to 1, in line with the division getters.
        /// </summary>
        public uint getUVStepFrameCount()
        {
            if (_native == IntPtr.Zero) return 1;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUVStepFrameCount(_native);
            });
        }

        public void setUVStepFrameCount(uint v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUVStepFrameCount(_native, v);
            });
        }

        /// <summary>
        /// Sets only the on/off switch. The speed itself is set separately with setUScrollSpeed.
        /// </summary>
        public void enableUScrollAnim(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialEnableUScrollAnim(_native, flg);
            });
        }

        public void enableVScrollAnim(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialEnableVScrollAnim(_native, flg);
            });
        }

        /// <summary>
        /// Switches the UV step animation, whose interval, frame count and origin option are set
        /// through the setters above.
        /// </summary>
        public void enableUVStepAnim(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialEnableUVStepAnim(_native, flg);
            });
        }

        /// <summary>
        /// Reads back the switch that enableUScrollAnim sets. It is false for an empty wrapper.
        /// </summary>
        public bool isEnableUScrollAnim()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableUScrollAnim(_native);
            });
        }

        public bool isEnableVScrollAnim()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableVScrollAnim(_native);
            });
        }

        public bool isEnableUVStepAnim()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableUVStepAnim(_native);
            });
        }

        /// <summary>
        /// Emissive blink has its own switch and its own speed, set through separate calls.
        /// </summary>
        public void enableEmissiveBlink(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialEnableEmissiveBlink(_native, flg);
            });
        }

        public bool isEnableEmissiveBlink()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableEmissiveBlink(_native);
            });
        }

        public void setEmissiveBlinkSpeed(float v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetEmissiveBlinkSpeed(_native, v);
            });
        }

        public float getEmissiveBlinkSpeed()
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetEmissiveBlinkSpeed(_native);
            });
        }

        /// <summary>
        /// The getter for this flag is named isEmissiveLinkBuildingLight, not following the
        /// isEnable pattern of the other switches.
        /// </summary>
        public void enableEmissiveLinkBuildingLight(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialEnableEmissiveLinkBuildingLight(_native, flg);
            });
        }

        public bool isEmissiveLinkBuildingLight()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableEmissiveLinkBuildingLight(_native);
            });
        }

        /// <summary>
        /// Writes the flag unconditionally. This wrapper does not consult isEnableSetCastShadow
        /// first, so any such check is up to the caller.
        /// </summary>
        public void setCastShadow(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetCastShadow(_native, flg);
            });
        }

        public bool getCastShadow()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetCastShadow(_native);
            });
        }

        /// <summary>
        /// Reported by a separate native query. setSortIndex does not consult it, so any check
        /// before writing is up to the caller.
        /// </summary>
        public bool isEnableSetSortIndex()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableSetSortIndex(_native);
            });
        }

        /// <summary>
        /// The sort index falls back to 0 for an empty wrapper.
        /// </summary>
        public int getSortIndex()
        {
            if (_native == IntPtr.Zero) return 0;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetSortIndex(_native);
            });
        }

        public void setSortIndex(int val)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetSortIndex(_native, val);
            });
        }

        /// <summary>
        /// Vector2 is passed by value across the native boundary, and the getter returns it the
        /// same way.
        /// </summary>
        public void setUVOffset(Vector2 v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUVOffset(_native, v);
            });
        }

        public Vector2 getUVOffset()
        {
            // Falls back to an offset of zero on both axes.
            if (_native == IntPtr.Zero) return new Vector2(0, 0);
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUVOffset(_native);
            });
        }

        public void setUVScale(Vector2 v)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetUVScale(_native, v);
            });
        }

        public Vector2 getUVScale()
        {
            // Unlike getUVOffset, the fallback here is one on each axis, not zero.
            if (_native == IntPtr.Zero) return new Vector2(1, 1);
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetUVScale(_native);
            });
        }

        public CullType getCullType()
        {
            // The native int is cast to CullType, and Back is the fallback for an empty wrapper.
            if (_native == IntPtr.Zero) return CullType.Back;
            return (CullType)SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetCullType(_native);
            });
        }

        /// <summary>
        /// Takes CULLTYPE while getCullType returns CullType. Both cross the boundary as int, so
        /// only the number is stored, and it reads back as whichever CullType member has that
        /// value.
        /// </summary>
        public void setCullType(CULLTYPE t)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetCullType(_native, (int)t);
            });
        }

        /// <summary>
        /// These are per-material outline settings. The static Common methods below keep a separate
        /// set that takes no material handle.
        /// </summary>
        public void setDrawOutlineEnable(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetDrawOutlineEnable(_native, flg);
            });
        }

        public bool getDrawOutlineEnable()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetDrawOutlineEnable(_native);
            });
        }

        public void setOutlineWidth(float w)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetOutlineWidth(_native, w);
            });
        }

        public float getOutlineWidth()
        {
            if (_native == IntPtr.Zero) return 0f;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetOutlineWidth(_native);
            });
        }

        /// <summary>
        /// Color is passed by value. getOutlineColor returns White when no material is bound.
        /// </summary>
        public void setOutlineColor(Color color)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetOutlineColor(_native, color);
            });
        }

        public Color getOutlineColor()
        {
            if (_native == IntPtr.Zero) return Color.White;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetOutlineColor(_native);
            });
        }

        /// <summary>
        /// Sets a per-material flag, kept apart from the other outline settings and read back by
        /// getOverrideOutlineSetting.
        /// </summary>
        public void setOverrideOutlineSetting(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetOverrideOutlineSetting(_native, flg);
            });
        }

        public bool getOverrideOutlineSetting()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetOverrideOutlineSetting(_native);
            });
        }

        /// <summary>
        /// Distance fade and decal receiving are plain per-material flags with matching getters
        /// that fall back to false.
        /// </summary>
        public void setDistanceFadeEnable(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetDistanceFadeEnable(_native, flg);
            });
        }

        public bool getDistanceFadeEnable()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetDistanceFadeEnable(_native);
            });
        }

        public void setReceiveDecal(bool flg)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetReceiveDecal(_native, flg);
            });
        }

        public bool getReceiveDecal()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetReceiveDecal(_native);
            });
        }

        /// <summary>
        /// The Common methods take no handle and skip the zero check. They reach native code even
        /// while no Material instance exists, and Dispose does not affect them.
        /// </summary>
        public static bool getCommonDrawOutlineEnable()
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetCommonDrawOutlineEnable();
            });
        }

        public static void setCommonDrawOutlineEnable(bool flg)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetCommonDrawOutlineEnable(flg);
            });
        }

        public static float getCommonOutlineWidth()
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetCommonOutlineWidth();
            });
        }

        /// <summary>
        /// Sets the width used by the shared setting, separate from any one material's
        /// setOutlineWidth.
        /// </summary>
        public static void setCommonOutlineWidth(float w)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetCommonOutlineWidth(w);
            });
        }

        public static Color getCommonOutlineColor()
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialGetCommonOutlineColor();
            });
        }

        public static void setCommonOutlineColor(Color color)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetCommonOutlineColor(color);
            });
        }

        /// <summary>
        /// A separate query from getCastShadow. Neither this wrapper nor setCastShadow calls it
        /// automatically.
        /// </summary>
        public bool isEnableSetCastShadow()
        {
            if (_native == IntPtr.Zero) return false;
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexGfxMaterialIsEnableSetCastShadow(_native);
            });
        }

        /* アドバンストな関数 */
        public string getDefText()
        {
            // A fixed 4096-byte buffer is passed with its size in length. The native side reports
            // the length it wrote, and the string is built from that many bytes.
            if (_native == IntPtr.Zero) return "";
            byte[] dataptr = new byte[4096];
            int length = dataptr.Length;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialGetDefText(_native, dataptr, ref length);
            });
            return SharpZalvabexBase.StringConv.New(dataptr, length);
        }

        /// <summary>
        /// Counterpart of getDefText. It sends the text through the same native call the defimage
        /// constructor uses.
        /// </summary>
        public void setDefByText(string text)
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialSetDefText(_native, StringConv.convert(text));
            });
        }

        /// <summary>
        /// Adds a plain reference, separate from the external reference the constructors took. Each
        /// addRef needs its own removeRef, and Dispose does not undo it.
        /// </summary>
        public void addRef()
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialAddRef(_native);
            });
        }

        /// <summary>
        /// Drops one plain reference only. The external reference this object holds stays until
        /// Dispose.
        /// </summary>
        public void removeRef()
        {
            if (_native == IntPtr.Zero) return;
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexGfxMaterialRemoveRef(_native);
            });
        }

        /* private */
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxMaterialCreate(byte[] guid, byte[] name);

        /// <summary>
        /// Pairs with zalvabexGfxMaterialAddExRef, and each is called once per instance. Mixing it
        /// up with the plain RemoveRef unbalances the counts.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialRemoveExRef(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetSortIndex(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetSortIndex(IntPtr ptr, int idx);

        /// <summary>
        /// Returns a raw int, which getCullType casts to CullType.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetCullType(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetCullType(IntPtr ptr, int type);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetDrawOutlineEnable(IntPtr ptr, bool flg);

        /// <summary>
        /// Bool results are marshalled as one byte through UnmanagedType.I1 instead of the default
        /// four-byte Win32 BOOL. Every bool-returning import in this class carries the same
        /// attribute.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetDrawOutlineEnable(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetOutlineWidth(IntPtr ptr, float w);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetOutlineWidth(IntPtr ptr);

        /// <summary>
        /// Color crosses the boundary by value, both as a parameter here and as a return in the
        /// getter.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetOutlineColor(IntPtr ptr, Color c);

        [DllImport("zalvabexCore.dll")]
        private static extern Color zalvabexGfxMaterialGetOutlineColor(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetOverrideOutlineSetting(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetOverrideOutlineSetting(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetDistanceFadeEnable(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetDistanceFadeEnable(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetReceiveDecal(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetReceiveDecal(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableSetCastShadow(IntPtr ptr);

        /// <summary>
        /// Takes no handle. The Common imports work on settings that are not tied to any material
        /// pointer.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetCommonDrawOutlineEnable();

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetCommonDrawOutlineEnable(bool flg);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetCommonOutlineWidth();

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetCommonOutlineWidth(float w);

        [DllImport("zalvabexCore.dll")]
        private static extern Color zalvabexGfxMaterialGetCommonOutlineColor();

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetCommonOutlineColor(Color c);

        /// <summary>
        /// Reports the name through its two ref parameters as a pointer and byte count, so the
        /// caller allocates nothing.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialGetName(IntPtr ptr, ref IntPtr name, ref int length);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetName(IntPtr ptr, byte[] name);

        /// <summary>
        /// Returns the shader pointer, which getShader wraps in a new Shader object, or zero when
        /// there is none.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxMaterialGetShader(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialPrepareShaderPrograms(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetShader(IntPtr ptr, byte[] name);

        /// <summary>
        /// Takes four floats every time. setParameterF supplies all of them.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetParameterF(IntPtr ptr, byte[] name, float f0, float f1, float f2, float f3);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetParameterI(IntPtr ptr, byte[] name, int i0, int i1, int i2, int i3);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetParameterB(IntPtr ptr, byte[] name, bool b);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetTextureFileName(IntPtr ptr, byte[] slotname, byte[] texturefilename);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetTexture(IntPtr ptr, byte[] slotname, IntPtr tex);

        /// <summary>
        /// Shared by getTexture, which wraps the result, and getTextureFileName, which reads the
        /// file name straight from the pointer.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxMaterialGetTextureBySlotName(IntPtr ptr, byte[] slotname);

        [DllImport("zalvabexCore.dll")]
        private static extern IntPtr zalvabexGfxMaterialGetTextureByIndex(IntPtr ptr, int index);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetEnumCount(IntPtr ptr, byte[] slotname);

        /// <summary>
        /// Its bool result decides whether getEnumString builds a string from name and len or
        /// returns null.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetEnumString(IntPtr ptr, byte[] slotname, int index, ref IntPtr name, ref int len);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetMaterialTextureNumMax();

        /// <summary>
        /// A false result makes getShaderName return null instead of reading name and length.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetShaderFileName(IntPtr ptr, ref IntPtr name, ref int length);

        /// <summary>
        /// Every ref argument may be written by the native side. getSlotName passes local copies
        /// and copies them back only when this returns true.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetSlotName(IntPtr ptr, int index, ref UNIFORMPARAMTYPE paramtype, ref bool hideInEditor, ref IntPtr name, ref int nameLen);

        /// <summary>
        /// Returns a raw int, which getSlotType casts to UNIFORMPARAMTYPE.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetSlotType(IntPtr ptr, byte[] name);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetParameterF(IntPtr ptr, byte[] slotname, int channel);

        [DllImport("zalvabexCore.dll")]
        private static extern int zalvabexGfxMaterialGetParameterI(IntPtr ptr, byte[] slotname, int channel);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetParameterMin(IntPtr ptr, byte[] slotname, int channel);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetParameterMax(IntPtr ptr, byte[] slotname, int channel);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetParameterB(IntPtr ptr, byte[] slotname);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetUScrollSpeed(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetVScrollSpeed(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUScrollSpeed(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetVScrollSpeed(IntPtr ptr, float v);

        /// <summary>
        /// The division and frame-count values are unsigned on both sides of the boundary.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern uint zalvabexGfxMaterialGetUDiv(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern uint zalvabexGfxMaterialGetVDiv(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUDiv(IntPtr ptr, uint v);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetVDiv(IntPtr ptr, uint v);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetUVStepInterval(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUVStepInterval(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetUVStepUseModelUVOrigin(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUVStepUseModelUVOrigin(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        private static extern uint zalvabexGfxMaterialGetUVStepFrameCount(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUVStepFrameCount(IntPtr ptr, uint v);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialEnableUScrollAnim(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialEnableVScrollAnim(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialEnableUVStepAnim(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableUScrollAnim(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableVScrollAnim(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableUVStepAnim(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialEnableEmissiveBlink(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableEmissiveBlink(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetEmissiveBlinkSpeed(IntPtr ptr, float v);

        [DllImport("zalvabexCore.dll")]
        private static extern float zalvabexGfxMaterialGetEmissiveBlinkSpeed(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialEnableEmissiveLinkBuildingLight(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableEmissiveLinkBuildingLight(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetCastShadow(IntPtr ptr, bool flg);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialGetCastShadow(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool zalvabexGfxMaterialIsEnableSetSortIndex(IntPtr ptr);

        /// <summary>
        /// UV offset and scale share the by-value Vector2 form used by the matching getters.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUVOffset(IntPtr ptr, Vector2 v);

        [DllImport("zalvabexCore.dll")]
        private static extern Vector2 zalvabexGfxMaterialGetUVOffset(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetUVScale(IntPtr ptr, Vector2 v);

        [DllImport("zalvabexCore.dll")]
        private static extern Vector2 zalvabexGfxMaterialGetUVScale(IntPtr ptr);

        /// <summary>
        /// The native side writes into the caller's buffer, of the size given in length, and sets
        /// length to the bytes written.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialGetDefText(IntPtr ptr, byte[] text, ref int length);

        /// <summary>
        /// Used both by the defimage constructor and by setDefByText.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialSetDefText(IntPtr ptr, byte[] text);

        /// <summary>
        /// Plain reference count, reached only through addRef. It is separate from the external
        /// count that the constructors and Dispose manage.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialAddRef(IntPtr ptr);

        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialRemoveRef(IntPtr ptr);

        /// <summary>
        /// Called by each constructor on a non-zero handle. It is released only by
        /// zalvabexGfxMaterialRemoveExRef in Dispose.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxMaterialAddExRef(IntPtr ptr);

        /// <summary>
        /// A texture-side import that takes a texture pointer rather than a material.
        /// getTextureFileName is its only caller here.
        /// </summary>
        [DllImport("zalvabexCore.dll")]
        private static extern void zalvabexGfxTextureGetFileName(IntPtr texture, ref IntPtr filename, ref int filenameLen);
    }
}

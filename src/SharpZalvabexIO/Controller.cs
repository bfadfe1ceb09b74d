/*
 * Wraps a native controller object from zalvabexCore.dll behind the handle in obj, and lets named
 * inputs be registered and queried. The constructor gets a new handle from native code. addInput
 * binds a name to a device, an input id and a threshold, and the value getters and is* queries
 * look that name up through the same handle. Every native call goes through SharpZalvabex.Common's
 * callPInvoke or callPInvokeFunc. After Release clears the handle, each method that passes it
 * returns early with 0, false or nothing instead of calling native code.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexIO
{
    //コントローラー関連
    //コントローラーはゲーム内で固有の名前を付けて管理します
    //ゲームパッドやキーボードの入力を扱えます
    public class Controller
    {
            //C++側で確保した変数のアドレス
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern System.IntPtr zalvabexIOControllerNewController();
        /// <summary>
        /// Zero means no native object is held, either before the constructor's call has assigned a
        /// handle or after Release; each handle-taking method tests this before calling out.
        /// </summary>
        private System.IntPtr obj = System.IntPtr.Zero;



        //コンストラクタ
        public Controller()
        {
            // The native allocation goes through the shared wrapper, and the handle it returns
            // belongs to this instance until Release is called explicitly.
            SharpZalvabex.Common.callPInvoke(() =>
            {
                obj = zalvabexIOControllerNewController();

            });
        }

        //デストラクタ
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOControllerDeleteController(System.IntPtr ptr);
        public void Release()
        {
            // This guard makes Release safe to repeat: a second call finds Zero and does nothing.
            if(obj == System.IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOControllerDeleteController(obj);
                // Clearing the handle right after deletion keeps later calls from passing a freed
                // pointer, because every other handle-taking method checks for Zero first.
                obj = System.IntPtr.Zero;
            });
        }

        //コントローラーにデバイスを登録します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOControllerAddInput(System.IntPtr ptr, byte[] name, int deviceId, int inputId, float threshold);
        public void addInput(string name, int deviceId, INPUTID inputId, float threshold)
        {
            if(obj == System.IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                // The name becomes bytes through StringConv.convert and the INPUTID enum is passed
                // as its int value; later queries must use the same name string to reach this
                // binding.
                zalvabexIOControllerAddInput(obj, SharpZalvabexBase.StringConv.convert(name), deviceId, (int)inputId, threshold);
            });
        }

        //指定コントローラーの入力値を取得します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float zalvabexIOControllerGetValue(System.IntPtr ptr, byte[] name);
        public float getValue(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                // With no native handle the value reads as 0.0, so polling a released controller
                // shows no input.
                return 0.0f;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerGetValue(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        //指定コントローラーの昔の入力値を取得します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float zalvabexIOControllerGetOldValue(System.IntPtr ptr, byte[] name);
        /// <summary>
        /// Uses the same name lookup and Zero guard as getValue, but calls the native old-value
        /// entry point.
        /// </summary>
        public float getOldValue(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                return 0.0f;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerGetOldValue(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        //指定コントローラーが押されていたらtrueを返します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOControllerIsDown(System.IntPtr ptr,byte[] name);
        /// <summary>
        /// The native bool comes back as a single byte (UnmanagedType.I1) and is marshalled to a C#
        /// bool; a released controller reports false.
        /// </summary>
        public bool isDown(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerIsDown(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        //指定コントローラーが離されたらtrueを返します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOControllerIsUp(System.IntPtr ptr,byte[] name);
        public bool isUp(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerIsUp(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        //指定コントローラーが押されているあいだtrueを返します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOControllerIsHold(System.IntPtr ptr, byte[] name);
        public bool isHold(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerIsHold(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        //指定コントローラーが押されていないときtrueを返します
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOControllerIsRelease(System.IntPtr ptr, byte[] name);
        /// <summary>
        /// With no handle this returns false, as isHold does, so in that state !isHold cannot stand
        /// in for isRelease.
        /// </summary>
        public bool isRelease(string name)
        {
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerIsRelease(obj, SharpZalvabexBase.StringConv.convert(name));
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexIOControllerIsDownAny(System.IntPtr ptr, int deviceID);

        //指定したデバイスで何らかの入力がなされたらtrue
        public bool isDownAny(int deviceId)
        {
            // Takes a device id instead of an input name, so it needs no name registered through
            // addInput.
            if (obj == System.IntPtr.Zero)
            {
                return false;
            }
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOControllerIsDownAny(obj, deviceId);
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOControllerUpdate(float delta);
        /// <summary>
        /// Unlike the other instance methods, this neither checks obj nor passes it: the native
        /// update takes only delta, so it still runs after Release and is not tied to this
        /// controller's handle.
        /// </summary>
        public void update(float delta)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOControllerUpdate(delta);
            });
        }

        //ゲームパッドのIDを設定する
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOControllerSetGamePadID(System.IntPtr ptr, int id, bool force);
        public void setGamePadID(int id, bool force)
        {
            // id and force are forwarded unchanged; once the handle is released the call is
            // skipped.
            if (obj == System.IntPtr.Zero)
            {
                return;
            }
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOControllerSetGamePadID(obj, id, force);
            });
        }
    };
}

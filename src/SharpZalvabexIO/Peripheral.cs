/*
 * Static pass-throughs to zalvabexCore.dll for peripheral state shared by the whole program: the
 * lowest gamepad id, mouse position and button state, an active-check flag and vibration strength.
 * Each method forwards its arguments unchanged through SharpZalvabex.Common's callPInvoke or
 * callPInvokeFunc and keeps no state of its own, so unlike Controller there is no handle to create
 * or release.
 */
using System.Runtime.InteropServices;

namespace SharpZalvabexIO
{
    public class Peripheral
    {
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int zalvabexIOPeripheralGetMInimumGamepadID();
        public static int getMinimumGamepadID()
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOPeripheralGetMInimumGamepadID();
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOPeripheralSetMousePos(int x, int y);
        /// <summary>
        /// Coordinates are passed as given, with no conversion or bounds check here.
        /// </summary>
        public static void setMousePos(int x, int y)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOPeripheralSetMousePos(x, y);
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOPeripheralSetMouseButtonState(int state, int flag);
        /// <summary>
        /// state and flag are raw ints passed unchanged; getMouseButtonState reads back a float for
        /// the same state value.
        /// </summary>
        public static void setMouseButtonState(int state, int flag)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOPeripheralSetMouseButtonState(state, flag);
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float zalvabexIOPeripheralGetMouseButtonState(int state);
        public static float getMouseButtonState(int state)
        {
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexIOPeripheralGetMouseButtonState(state);
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOPeripheralSetCheckActive(bool check);
        public static void setCheckActive(bool check)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOPeripheralSetCheckActive(check);
            });
        }

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexIOPeripheralSetVibrationForce(float force);
        /// <summary>
        /// force is forwarded without clamping, so any range limit can only come from the native
        /// side.
        /// </summary>
        public static void setVibrationForce(float force)
        {
            SharpZalvabex.Common.callPInvoke(() =>
            {
                zalvabexIOPeripheralSetVibrationForce(force);
            });
        }
    };
}

/*
 * Gives static access to a VR headset through zalvabexCore.dll and returns math types from
 * SharpZalvabexMath. Init starts the native VR side and IsReady reports whether it can be used.
 * Exit and every pose or matrix query ask IsReady first, so each makes a separate native readiness
 * call. When the headset is not ready they fall back to a neutral value: identity, a default
 * Matrix4, Vector3.zero or 0. GetViewMatrix builds its result from the native headset direction
 * plus the caller's eye position, up vector and rotation offset, not from the native eye matrices.
 */
using SharpZalvabexMath;
using System.Runtime.InteropServices;

namespace SharpZalvabexVr
{
    public class Func
    {
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexVrInit();

        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void zalvabexVrExit();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool zalvabexVrIsReady();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern float zalvabexVrGetHmdRotateY();

        /// <summary>
        /// Vector3 and Matrix4 are returned by value from native code, so their managed layouts
        /// must match the native structs.
        /// </summary>
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Vector3 zalvabexVrGetHmdPosePos();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Vector3 zalvabexVrGetHmdPoseDirection();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Matrix4 zalvabexVrGetHmdPoseMatrix();
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Matrix4 zalvabexVrGetProjectionMatrix(int eyetype);
        [DllImport("zalvabexCore.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern Matrix4 zalvabexVrGetEyePosMatrix(int eyetype);


        public static bool Init()
        {
            // Only the native success flag is returned; the getters keep to their fallbacks until
            // IsReady reports true.
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexVrInit();
            });
        }

        public static void Exit()
        {
            // Exit is skipped when not ready, so calling it without a successful Init does
            // nothing.
            if (IsReady())
            {
                SharpZalvabex.Common.callPInvoke(() =>
                {
                    zalvabexVrExit();
                });
            }
        }

        public static Matrix4 GetEyePosMatrix(EyeType eyeType)
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetEyePosMatrix((int)eyeType);
                });
            }
            return Matrix4.identity();
        }

        public static Matrix4 GetViewMatrix(EyeType eyeType, Vector3 vecUp, Vector3 vecEyePos, Matrix4 mtxRotateOffset)
        {
            if (IsReady())
            {
                // The view looks along the headset direction.
                Vector3 hmdDirection = SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdPoseDirection();
                });
                // The direction is combined with mtxRotateOffset by placing it in a translation
                // matrix, multiplying, and reading the translation back; with an identity offset,
                // direction (0,0,1) gives lookDirection (0,0,1).
                Vector3 lookDirection = (mtxRotateOffset * Matrix4.translate(hmdDirection.x, hmdDirection.y, hmdDirection.z)).translation();

                // The target is the eye position plus lookDirection, so only the headset's
                // direction is used, not its tracked position.
                return Matrix4.inverse(
                    Matrix4.lookat(vecEyePos, vecEyePos + lookDirection, vecUp)
                );
            }
            return Matrix4.identity();
        }

        public static Matrix4 GetProjectionMatrix(EyeType eyeType)
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetProjectionMatrix((int)eyeType);
                });
            }
            return Matrix4.identity();
        }

        public static Matrix4 GetHmdPoseMatrix()
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdPoseMatrix();
                });
            }
            // This not-ready fallback is new Matrix4(), not Matrix4.identity() as in the eye, view
            // and projection getters.
            return new Matrix4();
        }

        public static Matrix4 GetHmdPoseRotateMatrix()
        {
            if (IsReady())
            {
                Matrix4 mat = SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdPoseMatrix();
                });
                // The full native pose is fetched, and getRotate keeps only its rotation part.
                return mat.getRotate();
            }
            return new Matrix4();
        }

        public static Vector3 GetHmdPoseDirection()
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdPoseDirection();
                });
            }
            return Vector3.zero;
        }

        public static Vector3 GetHmdPosePos()
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdPosePos();
                });
            }
            return Vector3.zero;
        }

        public static float GetHmdRotateY()
        {
            if (IsReady())
            {
                return SharpZalvabex.Common.callPInvokeFunc(() =>
                {
                    return zalvabexVrGetHmdRotateY();
                });
            }
            return 0.0f;
        }

        public static bool IsReady()
        {
            // Exit and every guarded getter call this, so the native readiness check runs once per
            // query.
            return SharpZalvabex.Common.callPInvokeFunc(() =>
            {
                return zalvabexVrIsReady();
            });
        }
    };
}

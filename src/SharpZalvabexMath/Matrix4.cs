/*
 * A 4x4 float matrix in row-vector form: translation sits in m30–m32, and a vector is multiplied
 * as a row against the matrix. Builders, row accessors and vector products are computed in managed
 * code. Projection, inversion, look-at, matrix product, Euler angles and getScale are sent to
 * zalvabexCore.dll through Common.callPInvokeFunc. Instance methods copy the struct into a local
 * before any native lambda, because such a lambda cannot capture this.
 */
using SharpZalvabex;
using System;
using System.Runtime.InteropServices;

namespace SharpZalvabexMath
{
    /// <summary>
    /// Fields are declared row by row. The struct crosses to native code by value, so this order is
    /// the memory layout the native side reads, and reordering the fields changes every native
    /// result.
    /// </summary>
    public struct Matrix4
    {
        public float m00;
        public float m01;
        public float m02;
        public float m03;

        public float m10;
        public float m11;
        public float m12;
        public float m13;

        public float m20;
        public float m21;
        public float m22;
        public float m23;

        public float m30;
        public float m31;
        public float m32;
        public float m33;

        public Matrix4(
            float _m00, float _m01, float _m02, float _m03,
            float _m10, float _m11, float _m12, float _m13,
            float _m20, float _m21, float _m22, float _m23,
            float _m30, float _m31, float _m32, float _m33
        )
        {
            m00 = _m00; m01 = _m01; m02 = _m02; m03 = _m03;
            m10 = _m10; m11 = _m11; m12 = _m12; m13 = _m13;
            m20 = _m20; m21 = _m21; m22 = _m22; m23 = _m23;
            m30 = _m30; m31 = _m31; m32 = _m32; m33 = _m33;
        }

        #region native
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4GetEularZXY")]
        static extern Vector3 zalvabexMathMatrix4GetEularZXY(Matrix4 m);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4GetScale")]
        static extern Vector3 zalvabexMathMatrix4GetScale(Matrix4 m);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4PerspectiveFOV")]
        static extern Matrix4 zalvabexMathMatrix4PerspectiveFOV(float fovy, float aspect, float znear, float zfar);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4Ortho")]
        static extern Matrix4 zalvabexMathMatrix4Ortho(float left, float right, float top, float bottom, float znear, float zfar);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4Inverse")]
        static extern Matrix4 zalvabexMathMatrix4Inverse(Matrix4 m);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4LookAt")]
        static extern Matrix4 zalvabexMathMatrix4LookAt(Vector3 eye, Vector3 target, Vector3 up);
        [DllImport("zalvabexCore.dll", EntryPoint = "zalvabexMathMatrix4Mul")]
        static extern Matrix4 zalvabexMathMatrix4Mul(Matrix4 m1, Matrix4 m2);
        #endregion

        /// <summary>
        /// fov is doubled before the native call, so 0.5 arrives as fovy 1.0; the other arguments
        /// pass through unchanged.
        /// </summary>
        public static Matrix4 perspectiveFOV(float fov, float asp, float znear, float zfar)
        {
            return Common.callPInvokeFunc<Matrix4>(() =>
            {
                return zalvabexMathMatrix4PerspectiveFOV(fov * 2.0f, asp, znear, zfar);
            });
        }

        public static Matrix4 ortho(float left, float right, float top, float bottom, float znear, float zfar)
        {
            return Common.callPInvokeFunc<Matrix4>(() =>
            {
                return zalvabexMathMatrix4Ortho(left, right, top, bottom, znear, zfar);
            });
        }

        /// <summary>
        /// The offset goes in the last row, matching the vector operators: transforming (0,0,0)
        /// yields (t.x, t.y, t.z, 1).
        /// </summary>
        public static Matrix4 translate(Vector3 t)
        {
            return new Matrix4(
                1.0f, 0.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 0.0f,
                t.x, t.y, t.z, 1.0f
            );
        }

        public static Matrix4 translate(float x, float y, float z)
        {
            return new Matrix4(
                1.0f, 0.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 0.0f,
                x, y, z, 1.0f
            );
        }

        /// <summary>
        /// Diagonal scale; scale() on the result gives (|x|, |y|, |z|), because that method returns
        /// row lengths.
        /// </summary>
        public static Matrix4 scale(float x, float y, float z)
        {
            return new Matrix4(
                x, 0.0f, 0.0f, 0.0f,
                0.0f, y, 0.0f, 0.0f,
                0.0f, 0.0f, z, 0.0f,
                0.0f, 0.0f, 0.0f, 1.0f
            );
        }

        /// <summary>
        /// Rotation about X by r radians: with r = π/2, m12 = 1 and m21 = -1, so the row (0,1,0)
        /// maps to (0,0,1).
        /// </summary>
        public static Matrix4 rotateX(float r)
        {
            Matrix4 rot = new Matrix4();
            rot = identity();
            rot.m11 = (float)System.Math.Cos(r);
            rot.m12 = (float)System.Math.Sin(r);
            rot.m21 = -(float)System.Math.Sin(r);
            rot.m22 = (float)System.Math.Cos(r);
            return rot;
        }

        /// <summary>
        /// About Y: with r = π/2 the row (1,0,0) maps to (0,0,-1).
        /// </summary>
        public static Matrix4 rotateY(float r)
        {
            Matrix4 rot = identity();
            rot.m00 = (float)System.Math.Cos(r);
            rot.m02 = -(float)System.Math.Sin(r);
            rot.m20 = (float)System.Math.Sin(r);
            rot.m22 = (float)System.Math.Cos(r);
            return rot;
        }

        /// <summary>
        /// About Z: with r = π/2 the row (1,0,0) maps to (0,1,0).
        /// </summary>
        public static Matrix4 rotateZ(float r)
        {
            Matrix4 rot = identity();
            rot.m00 = (float)System.Math.Cos(r);
            rot.m01 = (float)System.Math.Sin(r);
            rot.m10 = -(float)System.Math.Sin(r);
            rot.m11 = (float)System.Math.Cos(r);
            return rot;
        }

        public static Matrix4 identity()
        {
            return new Matrix4(
                1.0f, 0.0f, 0.0f, 0.0f,
                0.0f, 1.0f, 0.0f, 0.0f,
                0.0f, 0.0f, 1.0f, 0.0f,
                0.0f, 0.0f, 0.0f, 1.0f
            );
        }

        /// <summary>
        /// Inverted natively from a by-value copy, so m itself is not changed.
        /// </summary>
        public static Matrix4 inverse(Matrix4 m)
        {
            return Common.callPInvokeFunc<Matrix4>(() =>
            {
                return zalvabexMathMatrix4Inverse(m);
            });
        }

        /// <summary>
        /// The delegate is created once and passed along with both operands, so no capturing lambda
        /// is allocated for each multiplication.
        /// </summary>
        static readonly Func<Matrix4, Matrix4, Matrix4> matrix4Mul = new Func<Matrix4, Matrix4, Matrix4>(zalvabexMathMatrix4Mul);

        /// <summary>
        /// Operand order is kept, m1 then m2, because matrix products do not commute.
        /// </summary>
        public static Matrix4 operator*(Matrix4 m1, Matrix4 m2)
        {
            return Common.callPInvokeFunc(matrix4Mul, m1, m2);
        }

        public static Matrix4 lookat(Vector3 eye, Vector3 target, Vector3 upvec)
        {
            return Common.callPInvokeFunc<Matrix4>(() =>
            {
                return zalvabexMathMatrix4LookAt(eye, target, upvec);
            });
        }

        /// <summary>
        /// Treats v as a point with w = 1, so row m30–m33 is added; w is returned as computed, and
        /// nothing is divided by it.
        /// </summary>
        public static Vector4 operator*(Matrix4 m, Vector3 v)
        {
            Vector4 vec;
            vec.x = m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30;
            vec.y = m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31;
            vec.z = m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32;
            vec.w = m.m03 * v.x + m.m13 * v.y + m.m23 * v.z + m.m33;
            return vec;
        }

        /// <summary>
        /// Each output component is v dotted with one matrix column; for example, x uses m00, m10,
        /// m20 and m30.
        /// </summary>
        public static Vector4 operator*(Matrix4 m, Vector4 v)
        {
            Vector4 vec;
            vec.x = m.m00 * v.x + m.m10 * v.y + m.m20 * v.z + m.m30 * v.w;
            vec.y = m.m01 * v.x + m.m11 * v.y + m.m21 * v.z + m.m31 * v.w;
            vec.z = m.m02 * v.x + m.m12 * v.y + m.m22 * v.z + m.m32 * v.w;
            vec.w = m.m03 * v.x + m.m13 * v.y + m.m23 * v.z + m.m33 * v.w;
            return vec;
        }

        public Vector3 translation()
        {
            return new Vector3(m30, m31, m32);
        }

        /// <summary>
        /// Each component is the length of one of the first three rows; for example, rows (0,2,0),
        /// (3,0,0) and (0,0,4) give (2, 3, 4).
        /// </summary>
        public Vector3 scale()
        {
            return new Vector3(
                (float)System.Math.Sqrt(m00 * m00 + m01 * m01 + m02 * m02),
                (float)System.Math.Sqrt(m10 * m10 + m11 * m11 + m12 * m12),
                (float)System.Math.Sqrt(m20 * m20 + m21 * m21 + m22 * m22)
            );
        }

        /// <summary>
        /// Divides each of the first three rows by its length and leaves the translation and the
        /// last column alone. If any row has length zero, it writes a trace line and returns
        /// identity rather than a partly divided matrix.
        /// </summary>
        public Matrix4 scaleIdentity()
        {
            float x = (float)System.Math.Sqrt(m00 * m00 + m01 * m01 + m02 * m02);
            float y = (float)System.Math.Sqrt(m10 * m10 + m11 * m11 + m12 * m12);
            float z = (float)System.Math.Sqrt(m20 * m20 + m21 * m21 + m22 * m22);

            if (x == 0 || y == 0 || z == 0)
            {
                System.Diagnostics.Trace.WriteLine("Matrix4 scale reset error");
                return identity();
            }
            Matrix4 result = this;

            result.m00 /= x;
            result.m01 /= x;
            result.m02 /= x;

            result.m10 /= y;
            result.m11 /= y;
            result.m12 /= y;

            result.m20 /= z;
            result.m21 /= z;
            result.m22 /= z;
            return result;
        }

        /// <summary>
        /// Zeroes only m30–m32, so rotation, scale and m33 are kept, but points are no longer
        /// moved.
        /// </summary>
        public Matrix4 translateIdentity()
        {
            Matrix4 result = this;
            result.m30 = result.m31 = result.m32 = 0.0f;
            return result;
        }

        /// <summary>
        /// tmp is a copy because a lambda inside a struct instance method cannot capture this.
        /// </summary>
        public Vector3 getEularZXY()
        {
            Matrix4 tmp = this;
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexMathMatrix4GetEularZXY(tmp);
            });
        }

        /// <summary>
        /// Divides each basis row by the matching component of the native getScale and zeroes
        /// m30–m32; getScale runs its own callPInvokeFunc nested inside this one.
        /// </summary>
        public Matrix4 getRotate()
        {
            // 回転行列を取り出す
            Matrix4 result = this;
            return Common.callPInvokeFunc(() =>
            {
                Vector3 scale = result.getScale();
                result.m00 /= scale.x;
                result.m01 /= scale.x;
                result.m02 /= scale.x;
                result.m10 /= scale.y;
                result.m11 /= scale.y;
                result.m12 /= scale.y;
                result.m20 /= scale.z;
                result.m21 /= scale.z;
                result.m22 /= scale.z;
                result.m30 = result.m31 = result.m32 = 0.0f;
                return result;
            });
        }

        /// <summary>
        /// Computed natively, unlike scale(), which takes row lengths in managed code.
        /// </summary>
        public Vector3 getScale()
        {
            Matrix4 tmp = this;
            return Common.callPInvokeFunc(() =>
            {
                return zalvabexMathMatrix4GetScale(tmp);
            });
        }

        /// <summary>
        /// front, left and up return rows 2, 0 and 1 as stored, scale included, so they have length
        /// 1 only when scale() is (1,1,1); back, right and down negate them.
        /// </summary>
        public Vector3 front()
        {
            return new Vector3(m20, m21, m22);
        }

        public Vector3 back()
        {
            return -new Vector3(m20, m21, m22);
        }

        public Vector3 left()
        {
            return new Vector3(m00, m01, m02);
        }

        public Vector3 right()
        {
            return -new Vector3(m00, m01, m02);
        }

        public Vector3 up()
        {
            return new Vector3(m10, m11, m12);
        }

        public Vector3 down()
        {
            return -new Vector3(m10, m11, m12);
        }
    }
}

/*
 * Holds a 4x4 float matrix whose rows are multiplied by row vectors. It builds rotations from an
 * axis and angle or from a quaternion, reads a rotation back out as a quaternion, and composes two
 * matrices by multiplication. The rotation builders fill only the upper 3x3 part and M44, so their
 * results carry no translation.
 */
using System;

namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Row-vector convention: a * b applies a first, then b; M41..M43 hold the translation.
	/// </summary>
	public struct Matrix
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>
		/// A rotation of angle radians about axis; the axis should be unit length, because it is
		/// used as given. For example, axis (0,0,1) and angle pi/2 give s=1, c=0 and t=1, so M11=0,
		/// M12=1 and M21=-1, and Vector3.Transform then turns (1,0,0) into (0,1,0).
		/// </summary>
		public static Matrix CreateFromAxisAngle(Vector3 axis, float angle)
		{
			float x = axis.X, y = axis.Y, z = axis.Z;
			float s = (float)Math.Sin(angle), c = (float)Math.Cos(angle), t = 1f - c;
			Matrix m = new Matrix();
			m.M11 = x * x * t + c;
			m.M12 = x * y * t + s * z;
			m.M13 = x * z * t - s * y;
			m.M21 = x * y * t - s * z;
			m.M22 = y * y * t + c;
			m.M23 = y * z * t + s * x;
			m.M31 = x * z * t + s * y;
			m.M32 = y * z * t - s * x;
			m.M33 = z * z * t + c;
			m.M44 = 1f;
			return m;
		}

		/// <summary>
		/// Expects a unit quaternion, because the input is not normalized here. The identity
		/// quaternion (0,0,0,1) gives the identity matrix.
		/// </summary>
		public static Matrix CreateFromQuaternion(Quaternion q)
		{
			float xx = q.X * q.X, yy = q.Y * q.Y, zz = q.Z * q.Z;
			float xy = q.X * q.Y, zw = q.Z * q.W, zx = q.Z * q.X, yw = q.Y * q.W, yz = q.Y * q.Z, xw = q.X * q.W;
			Matrix m = new Matrix();
			m.M11 = 1f - 2f * (yy + zz);
			m.M12 = 2f * (xy + zw);
			m.M13 = 2f * (zx - yw);
			m.M21 = 2f * (xy - zw);
			m.M22 = 1f - 2f * (zz + xx);
			m.M23 = 2f * (yz + xw);
			m.M31 = 2f * (zx + yw);
			m.M32 = 2f * (yz - xw);
			m.M33 = 1f - 2f * (yy + xx);
			m.M44 = 1f;
			return m;
		}

		/// <summary>
		/// The quaternion of the upper 3x3 rotation, the inverse of CreateFromQuaternion. It is
		/// taken from the largest of the trace and the diagonal terms, for precision.
		/// </summary>
		public Quaternion Rotation
		{
			get
			{
				// When the trace is positive, w is the largest component. For the identity matrix,
				// tr=3, r=2 and s=0.25, which gives (0,0,0,1).
				float tr = M11 + M22 + M33, r, s;
				if (tr > 0f)
				{
					r = (float)Math.Sqrt(tr + 1f);
					s = 0.5f / r;
					return new Quaternion((M23 - M32) * s, (M31 - M13) * s, (M12 - M21) * s, r * 0.5f);
				}
				// Each branch starts from the largest diagonal term, which keeps r well above
				// zero, so dividing by it in s stays stable.
				if (M11 >= M22 && M11 >= M33)
				{
					r = (float)Math.Sqrt(1f + M11 - M22 - M33);
					s = 0.5f / r;
					return new Quaternion(r * 0.5f, (M12 + M21) * s, (M13 + M31) * s, (M23 - M32) * s);
				}
				if (M22 > M33)
				{
					r = (float)Math.Sqrt(1f + M22 - M11 - M33);
					s = 0.5f / r;
					return new Quaternion((M21 + M12) * s, r * 0.5f, (M32 + M23) * s, (M31 - M13) * s);
				}
				r = (float)Math.Sqrt(1f + M33 - M11 - M22);
				s = 0.5f / r;
				return new Quaternion((M31 + M13) * s, (M32 + M23) * s, r * 0.5f, (M12 - M21) * s);
			}
		}

		/// <summary>
		/// All 16 entries are computed, including the M14..M34 column, so matrices with nonzero
		/// last columns compose correctly as well.
		/// </summary>
		public static Matrix operator *(Matrix a, Matrix b)
		{
			// Declared without new; every field is assigned before the return, which the language
			// requires before a struct can be used.
			Matrix m;
			m.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			m.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			m.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			m.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			m.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			m.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			m.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			m.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			m.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			m.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			m.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			m.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			m.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			m.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			m.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			m.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return m;
		}
	}
}

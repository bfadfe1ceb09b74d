using System;

namespace Microsoft.Xna.Framework
{
	public struct Quaternion
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public Quaternion(float x, float y, float z, float w)
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public void Normalize()
		{
			float n = 1f / (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
			X *= n;
			Y *= n;
			Z *= n;
			W *= n;
		}

		/// <summary>
		/// Spherical blend along the shorter arc (q2 is negated when the two point apart); nearly
		/// equal rotations are blended linearly.
		/// </summary>
		public static Quaternion Slerp(Quaternion q1, Quaternion q2, float amount)
		{
			float dot = q1.X * q2.X + q1.Y * q2.Y + q1.Z * q2.Z + q1.W * q2.W;
			float s = 1f;
			if (dot < 0f)
			{
				s = -1f;
				dot = -dot;
			}
			float a = 1f - amount, b = amount;
			if (dot < 0.999999f)
			{
				float th = (float)Math.Acos(dot);
				float inv = 1f / (float)Math.Sin(th);
				a = (float)Math.Sin(a * th) * inv;
				b = (float)Math.Sin(b * th) * inv;
			}
			b *= s;
			return new Quaternion(a * q1.X + b * q2.X, a * q1.Y + b * q2.Y, a * q1.Z + b * q2.Z, a * q1.W + b * q2.W);
		}
	}
}

/*
 * Holds a three-component float vector with addition, subtraction, length, linear interpolation
 * and transformation by a row-vector Matrix. Equality compares components exactly, and Equals and
 * GetHashCode follow it.
 */
using System;

namespace Microsoft.Xna.Framework
{
	public struct Vector3
	{
		public float X;
		public float Y;
		public float Z;

		public static Vector3 Zero = new Vector3(0f);
		public static Vector3 One = new Vector3(1f);

		public Vector3(float value) : this(value, value, value)
		{
		}

		public Vector3(float x, float y, float z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length()
		{
			return (float)Math.Sqrt(X * X + Y * Y + Z * Z);
		}

		/// <summary>
		/// An amount of 0 gives value1 and 1 gives value2, and values outside that range
		/// extrapolate. For example, (0,0,0) to (10,0,0) at 0.25 gives (2.5,0,0).
		/// </summary>
		public static Vector3 Lerp(Vector3 value1, Vector3 value2, float amount)
		{
			return value1 + new Vector3((value2.X - value1.X) * amount, (value2.Y - value1.Y) * amount, (value2.Z - value1.Z) * amount);
		}

		/// <summary>
		/// Row vector times matrix: the point is rotated/scaled by the 3x3 part, then moved by M41..M43.
		/// </summary>
		public static Vector3 Transform(Vector3 position, Matrix matrix)
		{
			// w is taken as 1, so the translation is always added; the last column is ignored and
			// nothing is divided.
			return new Vector3(
				position.X * matrix.M11 + position.Y * matrix.M21 + position.Z * matrix.M31 + matrix.M41,
				position.X * matrix.M12 + position.Y * matrix.M22 + position.Z * matrix.M32 + matrix.M42,
				position.X * matrix.M13 + position.Y * matrix.M23 + position.Z * matrix.M33 + matrix.M43);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}

		/// <summary>
		/// Exact float comparison, so results that differ only by rounding are unequal.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.X == b.X && a.Y == b.Y && a.Z == b.Z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is Vector3 && this == (Vector3)o;
		}

		public override int GetHashCode()
		{
			// The shift operator binds tighter than ^, so this is X ^ (Y << 2) ^ (Z >> 2); the
			// shifts make swapped components usually hash differently.
			return X.GetHashCode() ^ Y.GetHashCode() << 2 ^ Z.GetHashCode() >> 2;
		}
	}
}

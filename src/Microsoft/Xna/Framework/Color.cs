namespace Microsoft.Xna.Framework
{
	/// <summary>
	/// Stored as bytes R, G, B, A; PackedValue holds them as R | G &lt;&lt; 8 | B &lt;&lt; 16 | A &lt;&lt; 24.
	/// </summary>
	public struct Color
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public Color(int r, int g, int b) : this(r, g, b, 255)
		{
		}

		/// <summary>
		/// Each component is clamped to 0..255.
		/// </summary>
		public Color(int r, int g, int b, int a)
		{
			R = Clamp(r);
			G = Clamp(g);
			B = Clamp(b);
			A = Clamp(a);
		}

		private static byte Clamp(int v)
		{
			return (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
		}

		public static Color White
		{
			get { return new Color(255, 255, 255, 255); }
		}

		public uint PackedValue
		{
			get { return (uint)(R | G << 8 | B << 16 | A << 24); }
			set
			{
				R = (byte)value;
				G = (byte)(value >> 8);
				B = (byte)(value >> 16);
				A = (byte)(value >> 24);
			}
		}
	}
}

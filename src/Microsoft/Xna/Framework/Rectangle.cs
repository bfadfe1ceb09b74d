namespace Microsoft.Xna.Framework
{
	public struct Rectangle
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}

		public static Rectangle Empty
		{
			get { return new Rectangle(); }
		}

		/// <summary>
		/// True only for the all-zero rectangle; a zero-width rectangle elsewhere is not empty.
		/// </summary>
		public bool IsEmpty
		{
			get { return X == 0 && Y == 0 && Width == 0 && Height == 0; }
		}
	}
}

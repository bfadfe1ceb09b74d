namespace SharpZalvabexGfx
{
    /// <summary>
    /// Passed by value to native code: r, g, b, a as floats from 0 to 1.
    /// </summary>
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public static readonly Color White = new Color(1.0f, 1.0f, 1.0f, 1.0f);

        public Color(float _r, float _g, float _b, float _a)
        {
            r = _r; g = _g; b = _b; a = _a;
        }
    }
}

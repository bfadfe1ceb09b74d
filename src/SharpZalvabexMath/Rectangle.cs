namespace SharpZalvabexMath
{
    /// <summary>
    /// Passed by value to native code: the corners (x1, y1) and (x2, y2) as floats.
    /// </summary>
    public struct Rectangle
    {
        public float x1;
        public float y1;
        public float x2;
        public float y2;

        public Rectangle(float _x1, float _y1, float _x2, float _y2)
        {
            x1 = _x1; y1 = _y1; x2 = _x2; y2 = _y2;
        }
    }
}

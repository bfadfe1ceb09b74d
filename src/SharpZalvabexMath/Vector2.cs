namespace SharpZalvabexMath
{
    /// <summary>
    /// Passed by value to native code: two floats, x then y.
    /// </summary>
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float _x, float _y)
        {
            x = _x; y = _y;
        }
    }
}

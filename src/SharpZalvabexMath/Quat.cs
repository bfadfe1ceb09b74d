namespace SharpZalvabexMath
{
    /// <summary>
    /// A rotation quaternion passed by value to native code: x, y, z, w as floats.
    /// </summary>
    public struct Quat
    {
        public float x;
        public float y;
        public float z;
        public float w;
    }
}

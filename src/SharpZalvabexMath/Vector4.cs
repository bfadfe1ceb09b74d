namespace SharpZalvabexMath
{
    /// <summary>
    /// Passed by value to native code: x, y, z, w as floats.
    /// </summary>
    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector3 getXYZ()
        {
            return new Vector3(x, y, z);
        }
    }
}

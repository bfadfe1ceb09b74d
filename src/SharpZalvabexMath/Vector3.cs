/*
 * Gives a three-float vector a shared zero value, a dot product, component-wise addition and
 * negation; each operator builds a new Vector3 and leaves its operands unchanged.
 */
namespace SharpZalvabexMath
{
    /// <summary>
    /// Passed by value to native code: exactly x, y, z as floats.
    /// </summary>
    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static readonly Vector3 zero = new Vector3(0.0f, 0.0f, 0.0f);

        public Vector3(float _x, float _y, float _z)
        {
            x = _x; y = _y; z = _z;
        }

        /// <summary>
        /// Sums the products of matching components, so (1, 2, 3) with (4, 5, 6) gives 4 + 10 + 18
        /// = 32.
        /// </summary>
        public static float dotProduct(Vector3 a, Vector3 b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b)
        {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }

        public static Vector3 operator -(Vector3 a)
        {
            return new Vector3(-a.x, -a.y, -a.z);
        }
    }
}

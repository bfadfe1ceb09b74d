/*
 * A plane held as a normal and an offset d: a point's signed distance is dot(normal, point) minus
 * d, positive on the normal's side.
 */
namespace SharpZalvabexMath
{
    public struct Plane
    {
        Vector3 normal;
        float d;

        private Plane(float nx, float ny, float nz, float pd)
        {
            normal.x = nx;
            normal.y = ny;
            normal.z = nz;
            d = pd;
        }

        private float distanceTo(Vector3 point)
        {
            return Vector3.dotProduct(normal, point) - d;
        }
    }
}

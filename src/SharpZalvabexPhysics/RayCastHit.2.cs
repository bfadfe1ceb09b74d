/*
 * Holds one ray-cast hit: node, position, normal, distance and triangle index.
 */
using SharpZalvabexMath;

namespace SharpZalvabexPhysics
{
    public class RayCastHit
    {
        public PhysicsNode node;
        public Vector3 position;
        public Vector3 normal;
        public float distance;
        public int triangleIndex;
    }
}

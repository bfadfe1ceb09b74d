namespace SharpZalvabexMath
{
    /// <summary>
    /// A line segment passed by value to native code: its start point, then its end point.
    /// </summary>
    public struct Segment3
    {
        public Vector3 start;
        public Vector3 end;
    }
}

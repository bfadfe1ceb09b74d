/*
 * Polygon mode of Point, Line or Fill, with Point at zero as the default.
 */
namespace SharpZalvabexGfx
{
    public enum PolygonMode
    {
        Point,
        Line,
        Fill
    }
}

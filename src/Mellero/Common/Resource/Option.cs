namespace Mellero.Common.Resource
{
    /// <summary>
    /// Option set a resource belongs to. Conversions hand the same instance on from an old
    /// resource to the resources made from it.
    /// </summary>
    public class Option
    {
    }
}

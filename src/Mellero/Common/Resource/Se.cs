namespace Mellero.Common.Resource
{
    /// <summary>
    /// Sound effect of the older format, named by old effect frames.
    /// </summary>
    public class Se : ResourceItem
    {
    }
}

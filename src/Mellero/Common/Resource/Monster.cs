namespace Mellero.Common.Resource
{
    /// <summary>
    /// Enemy picture of the older format; Model.convertToResourceAll makes a one-image slice
    /// animation set of it.
    /// </summary>
    public class Monster : ResourceItem
    {
    }
}

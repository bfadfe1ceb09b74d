namespace Mellero.Common.Resource
{
    /// <summary>
    /// Map background model of the older format; Model.convertToResourceAll makes a model of it.
    /// </summary>
    public class MapBackground : ResourceItem
    {
    }
}

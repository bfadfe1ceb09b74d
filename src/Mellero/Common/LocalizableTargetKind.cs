/*
 * Localization target kind: either a single String or an IndexedStringCollection.
 */
namespace Mellero.Common
{
    public enum LocalizableTargetKind
    {
        String,
        IndexedStringCollection,
    }
}

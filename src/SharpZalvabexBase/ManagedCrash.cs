/*
 * Declares an empty public class with no members or behavior.
 */
namespace SharpZalvabexBase
{
    public class ManagedCrash
    {
    }
}

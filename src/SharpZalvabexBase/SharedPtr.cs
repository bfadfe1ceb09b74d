/*
 * Declares an empty public class with no members or behavior.
 */
#pragma warning disable IDE1006

namespace SharpZalvabexBase
{
    public class SharedPtr
    {
    }
}

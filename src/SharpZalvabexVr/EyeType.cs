/*
 * Eye selection; Unknown is -1, Center is 0, and Num is 3, counting Center, Left and Right.
 */
namespace SharpZalvabexVr
{
	public enum EyeType
	{
		Unknown = -1,
		Center,
		Left,
		Right,
		Num
	}
}

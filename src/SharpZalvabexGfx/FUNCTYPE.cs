/*
 * Eight comparison functions, ranging from kNEVER through kLESS and kEQUAL up to kALWAYS.
 */
namespace SharpZalvabexGfx
{
	public enum FUNCTYPE
	{
		kNEVER,
		kLESS,
		kEQUAL,
		kLEQUAL,
		kGREATER,
		kNOTEQUAL,
		kGEQUAL,
		kALWAYS
	}
}

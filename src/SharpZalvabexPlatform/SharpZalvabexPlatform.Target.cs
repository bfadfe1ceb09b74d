/*
 * Platform targets: only PC is listed, and Count follows it with the value 1.
 */
namespace SharpZalvabexPlatform
{
	public enum Target
	{
		PC,
		Count
	}
}

/*
 * Origin of a resource: user, system or DLC, with RES_USER as the zero default.
 */
namespace Mellero.Common.Resource
{
	public enum ResourceSource
	{
		RES_USER,
		RES_SYSTEM,
		RES_DLC
	}
}

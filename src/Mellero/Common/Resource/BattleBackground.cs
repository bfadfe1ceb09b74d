/*
 * A resource item that adds no data or behaviour of its own.
 */
namespace Mellero.Common.Resource
{
	public class BattleBackground : ResourceItem
	{
		public BattleBackground()
		{

		}
	}
}

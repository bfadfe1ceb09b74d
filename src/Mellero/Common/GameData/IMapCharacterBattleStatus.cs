/*
 * Interface requiring one consistency() method that takes no arguments and returns nothing.
 */
namespace Mellero.Common.GameData
{
	public interface IMapCharacterBattleStatus
	{
		void consistency();
	}
}

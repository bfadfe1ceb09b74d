/*
 * Quantities a condition can test, from HP and MP through turn, state, switch and variable to
 * consumption status.
 */
namespace Mellero.Common.Rom
{
	public enum ActionConditionType
	{
		HP,
		MP,
		AVRAGE_LEVEL,
		TURN,
		STATE,
		SWITCH,
		VARIABLE,
		COUNTER,
		CONSUMPTION_STATUS
	}
}

/*
 * Stamp categories; NONE sits at 9, so the zero default is OBJECT, not NONE.
 */
namespace Mellero.Common.Resource
{
	public enum StampType
	{
		OBJECT,
		NATURE,
		DOOR,
		TREASURE,
		CREATURE,
		EFFECT,
		OTHERS,
		CAST,
		QUEST,
		NONE,
		DISTANTVIEW
	}
}

namespace Mellero.Common.Rom
{
	/// <summary>
	/// A battle command record.
	/// </summary>
	public class BattleCommand : RomItem
	{
		/// <summary>
		/// The kinds of command; each name, lowercased, is also a system tag (see
		/// FilterTagProperty.TagTypes).
		/// </summary>
		public enum CommandType
		{
			ATTACK,
		}
	}
}

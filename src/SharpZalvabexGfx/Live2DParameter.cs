/*
 * Holds a parameter's Id, Name and Min, Max and Def floats, with no behaviour.
 */
namespace SharpZalvabexGfx
{
	public class Live2DParameter
	{
		public string Id;
		public string Name;
		public float Min;
		public float Max;
		public float Def;

		public Live2DParameter()
		{
		}
	}
}

/*
 * Value that is a double or a string, reported by getType(), and can be saved to a BinaryWriter.
 */
using System.IO;

namespace Mellero.Common.GameData
{
	public interface Variable
	{
		VariableType getType();

		double getDouble();

		string getString();

		void save(BinaryWriter writer);

		bool tryParseDouble(out double result);
	}
}

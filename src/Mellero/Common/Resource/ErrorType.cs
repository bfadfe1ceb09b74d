/*
 * Resource error kinds, with NONE at zero as the default value.
 */
namespace Mellero.Common.Resource
{
	public enum ErrorType
	{
		NONE,
		INVALID_MAPCHIP,
		PATH_NOT_FOUND,
		INVALID_MODEL_FORMAT,
		TEXTURE_NOT_FOUND,
		INVALID_ICON
	}
}

/*
 * Menu kinds; Unknown is -1, so the zero default is SettingJoyPad.
 */
namespace SharpZalvabex
{
	public enum MenuType
	{
		Unknown = -1,
		SettingJoyPad,
		ToggleVirtualPad,
		SettingKeyboard,
		VersionInfo,
		ChangeLanguage
	}
}

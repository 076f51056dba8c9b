/*
 * After the connect-error dialog is shown, if its panel is active, widens the error text's
 * auto-size range to 15–25 and appends Warrior_GloryPlugin.ConnectionError on a new line.
 */
using HarmonyLib;

namespace Warrior_Glory;

[HarmonyPatch(typeof(FejdStartup), "ShowConnectError")]
public class ShowConnectionError
{
	private static void Postfix(FejdStartup __instance)
	{
		if (__instance.m_connectionFailedPanel.activeSelf)
		{
			__instance.m_connectionFailedError.fontSizeMax = 25f;
			__instance.m_connectionFailedError.fontSizeMin = 15f;
			__instance.m_connectionFailedError.text += "\n" + Warrior_GloryPlugin.ConnectionError;
		}
	}
}

/*
 * Holds the app bundle identifier and version as fixed strings.
 */
using UnityEngine;

public static class CurrentBundle
{
	public static readonly string identifier = "com.zenvalia.smashbandits";
	public static readonly string version = "1.08.12";
}

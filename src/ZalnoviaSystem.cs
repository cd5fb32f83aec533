/*
 * The maker's file helpers, used by Prefs to keep the player's saved data.
 */
using System.IO;
using System.Text;

public static class ZalnoviaSystem
{
	public static Stream FileOpenStreamRead(string sPath)
	{
		return File.OpenRead(sPath);
	}

	public static void FileWriteAllText(string sPath, string sText)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(sPath));
		File.WriteAllText(sPath, sText, Encoding.UTF8);
	}
}

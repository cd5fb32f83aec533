// Stand-in for the NGUI user-interface library: UILabel, a widget showing a line or lines of text
// (colour codes such as [ff0000] and [-] are kept in the text, as NGUI keeps them).
using System.Text.RegularExpressions;
using UnityEngine;

public class UILabel : UIWidget
{
	// Width of a character relative to the line height.
	const float k_fCharWidth = 0.5f;

	public string m_sText = "";

	public string text
	{
		get { return m_sText; }
		set
		{
			string s = value ?? "";
			if (s != m_sText)
			{
				m_sText = s;
				MarkAsChanged();
			}
		}
	}

	// Lines times the widest line, in units of the font size that the transform's scale holds.
	public override Vector2 relativeSize
	{
		get
		{
			string[] lines = Regex.Replace(m_sText, @"\[([0-9a-fA-F]{6}|-)\]", "").Split('\n');
			int nWidest = 0;
			foreach (string line in lines)
			{
				nWidest = Mathf.Max(nWidest, line.Length);
			}
			return new Vector2(Mathf.Max(1, nWidest) * k_fCharWidth, lines.Length);
		}
	}
}

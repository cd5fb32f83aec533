// The start: plays the Unity player's part. It sets where the game saves, registers the scenes and
// prefabs that the game loads by name (Scenes.cs), loads the first scene and runs frames, reading
// commands from standard input (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

static class Program
{
	/// <summary>
	/// Returns 0 both on "quit" and when standard input ends.
	/// </summary>
	static int Main(string[] args)
	{
		// The invariant culture is set for new threads and for this one, so command numbers parse,
		// and Look and Show print numbers, with '.' as the decimal separator whatever the
		// machine's locale.
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		string sDataPath = Path.Combine(Directory.GetCurrentDirectory(), "savedata");
		// The bound i + 1 < args.Length guarantees args[i + 1] exists. A trailing "--data" with no
		// value is ignored, and when it appears twice the last value wins.
		for (int i = 0; i + 1 < args.Length; i++)
		{
			if (args[i] == "--data") sDataPath = args[i + 1];
		}
		// This is set before registration and the first level load.
		Application.persistentDataPath = sDataPath;
		Scenes.Register();
		// Level 0 is loaded and one step is run before any command is read.
		Application.LoadLevel(0);
		UnityPlayer.Step();

		string sLine;
		while ((sLine = Console.In.ReadLine()) != null)
		{
			// Splitting drops empty entries, so "run   5" gives "run" and "5". sRest is everything
			// after the command word, trimmed, so object names containing spaces reach click and
			// show whole.
			string[] words = sLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) continue;
			string sRest = sLine.Trim().Substring(words[0].Length).Trim();
			switch (words[0])
			{
				case "run":
					// With no count given, a single frame is run.
					UnityPlayer.Run(words.Length > 1 ? int.Parse(words[1]) : 1);
					break;
				case "touch":
					// touch X Y [Began|Moved|Stationary|Ended|Canceled] [finger]; without a phase, a tap
					if (words.Length < 3) { Console.WriteLine("usage: touch X Y [phase] [finger]"); break; }
					float x = float.Parse(words[1]), y = float.Parse(words[2]);
					// With a phase, the touch is queued on finger words[4] (default 0), and the
					// phase name is matched ignoring case. For example, "touch 100 200 moved 1"
					// queues a Moved touch for finger 1 at (100, 200).
					if (words.Length > 3) UnityPlayer.QueueTouch(words.Length > 4 ? int.Parse(words[4]) : 0, x, y, (TouchPhase)Enum.Parse(typeof(TouchPhase), words[3], true));
					else UnityPlayer.Tap(x, y);
					break;
				case "key":
					// key NAME [frames]
					if (words.Length < 2) { Console.WriteLine("usage: key NAME [frames]"); break; }
					UnityPlayer.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1], true), words.Length > 2 ? int.Parse(words[2]) : 1);
					break;
				case "click":
					// OnClick is sent without requiring a receiver, so an object with no handler
					// does nothing; missing or inactive objects are refused with a message.
					GameObject oButton = UnityPlayer.FindObject(sRest);
					if (oButton == null || !oButton.activeInHierarchy) Console.WriteLine("no active object " + sRest);
					else oButton.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
					break;
				case "look":
					Look();
					break;
				case "show":
					Show(sRest);
					break;
				case "quit":
					return 0;
				default:
					// Any unknown command prints this summary.
					Console.WriteLine("commands: run N, touch X Y [phase] [finger], key NAME [frames], click OBJECT, look, show OBJECT, quit");
					break;
			}
		}
		return 0;
	}

	// The screen: the text of each active label and the name of each active sprite.
	static void Look()
	{
		Console.WriteLine("level: " + Application.loadedLevelName);
		foreach (UIWidget oWidget in UnityEngine.Object.FindObjectsOfType<UIWidget>())
		{
			// Disabled widgets and those with zero alpha are skipped. Labels with empty text and
			// sprites with no sprite name print nothing, and line breaks in a label print as " /
			// ".
			if (!oWidget.enabled || oWidget.alpha <= 0f) continue;
			UILabel oLabel = oWidget as UILabel;
			UISprite oSprite = oWidget as UISprite;
			if (oLabel != null && oLabel.text.Length > 0) Console.WriteLine("  label  " + oLabel.name + ": " + oLabel.text.Replace("\n", " / "));
			else if (oSprite != null && oSprite.spriteName.Length > 0) Console.WriteLine("  sprite " + oSprite.name + ": " + oSprite.spriteName + (oSprite.fillAmount < 1f ? " (" + oSprite.fillAmount.ToString("0.00") + ")" : ""));
		}
		// The world line appears only while a LevelManager is valid.
		if (LevelManager.IsValid) Console.WriteLine("  world  " + WhatTheCameraSees(LevelManager.GetCamera()));
	}

	// The renderer stand-in: the enabled renderers whose boxes are inside the camera's frustum, by name.
	static string WhatTheCameraSees(Camera oCamera)
	{
		// Names are counted with "(Clone)" removed, so three "SedanPolice(Clone)" in view print as
		// "SedanPolice x3". The SortedDictionary keeps the output alphabetical.
		Plane[] planes = GeometryUtility.CalculateFrustumPlanes(oCamera);
		SortedDictionary<string, int> seen = new SortedDictionary<string, int>();
		foreach (Renderer oRenderer in UnityEngine.Object.FindObjectsOfType<Renderer>())
		{
			string sName = oRenderer.name.Replace("(Clone)", "");
			if (oRenderer.enabled && GeometryUtility.TestPlanesAABB(planes, oRenderer.bounds)) seen[sName] = seen.TryGetValue(sName, out int n) ? n + 1 : 1;
		}
		List<string> items = new List<string>();
		foreach (KeyValuePair<string, int> kv in seen) items.Add(kv.Key + " x" + kv.Value);
		return string.Join(", ", items);
	}

	static void Show(string sName)
	{
		GameObject oObject = UnityPlayer.FindObject(sName);
		if (oObject == null) { Console.WriteLine("no object " + sName); return; }
		StringBuilder sb = new StringBuilder();
		sb.Append(oObject.name).Append(oObject.activeInHierarchy ? " active" : " inactive").Append(" at ").Append(oObject.transform.position).Append(" rotation ").Append(oObject.transform.eulerAngles);
		// Each component prints its type name; only Behaviours can show "(disabled)", since a
		// plain Component has no enabled flag.
		foreach (Component oComponent in oObject.GetComponents<Component>())
		{
			Behaviour oBehaviour = oComponent as Behaviour;
			sb.Append("\n  ").Append(oComponent.GetType().Name).Append(oBehaviour != null && !oBehaviour.enabled ? " (disabled)" : "");
		}
		// Iterating a Transform yields only its direct children, so grandchildren are not listed.
		foreach (Transform oChild in oObject.transform) sb.Append("\n  child ").Append(oChild.name);
		Console.WriteLine(sb.ToString());
	}
}

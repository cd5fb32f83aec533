// The analytics session that boot starts, the promotions SDK facade on its native stand-in, and the
// level's debug keys.
using System;
using System.Collections.Generic;
using System.IO;
using Iddiction;
using UnityEngine;
using Xunit;

/// <summary>
/// Runs the game through UnityPlayer, with Log capturing console output and Boot starting from
/// level 0 on a cleared save. The first test checks that boot starts the analytics session and logs
/// a game configuration value. The second checks that the promotions facade initializes but reports
/// nothing ready, so presenting a promotion or the grid raises its close events and then the
/// completion callback. The third reaches the level, presses T and checks the texture lines that
/// get printed.
/// </summary>
public class DebugTests
{
	// What the game logs while the action runs.
	static string Log(Action action)
	{
		// The old writer is put back in finally, so an action that throws does not leave later
		// tests writing into this buffer.
		TextWriter console = Console.Out;
		StringWriter log = new StringWriter();
		Console.SetOut(log);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return log.ToString();
	}

	static void Boot()
	{
		// The engine is reset before prefs are cleared and scenes registered, so level 0 loads
		// into fresh state.
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		Scenes.Register();
		Application.LoadLevel(0);
	}

	[Fact]
	public void BootStartsTheAnalyticsSessionAndReceivesTheGameConfiguration()
	{
		// This is set before Boot so the session start can log it, and removed in finally so other
		// tests never see it.
		FuseAPI.gameConfig["car_colour"] = "red";
		try
		{
			string sLog = Log(() => { Boot(); UnityPlayer.Run(1); });
			Assert.True(ZalnoviaSingleton<ZalnoviaAnalyticsTest>.Exists);
			Assert.Contains("Fuse: session started for YOUR_FUSE_APP_KEY", sLog);
			Assert.Contains("ZalnoviaAnalytics[Fuse]: Session started.", sLog);
			Assert.Contains("ZalnoviaAnalytics[Fuse]: car_colour=red", sLog);
		}
		finally
		{
			FuseAPI.gameConfig.Remove("car_colour");
		}
	}

	[Fact]
	public void PromotionsInitializeButNoneIsReadyAndPresentingCompletesAsAClosedPromotion()
	{
		// It starts non-null, so the Assert.Null below proves the callback ran with a null error
		// rather than never running.
		string sError = "not called";
		IddictionSDK.Initialize("handle", "secret", error => sError = error);
		Assert.Null(sError);
		Assert.True(IddictionSDK.IsInitialized());
		Assert.Equal("handle", IddictionSDK.GetAppHandle());
		Assert.True(IddictionSDK.IsCurrentDeviceSupported());

		List<string> events = new List<string>();
		IddictionSDK.SetPromotionsEventHandler((eventType, breakpoint) => events.Add(eventType + " " + breakpoint));
		IddictionSDK.CachePromotion("level_end");
		Assert.False(IddictionSDK.IsPromotionReadyForBreakpoint("level_end"));
		IddictionSDK.PresentPromotion("level_end", () => events.Add("completed"));
		IddictionSDK.SetupGrid(true, true, () => events.Add("grid completed"));
		Assert.False(IddictionSDK.IsGridReady());
		// The close events come before the completion callback, and the grid's events carry an
		// empty breakpoint.
		Assert.Equal(new[] { "PromotionWillClose level_end", "PromotionDidClose level_end", "completed", "PromotionGridWillClose ", "PromotionGridDidClose ", "grid completed" }, events);
	}

	[Fact]
	public void KeyTInTheLevelPrintsTheTextureBreakdown()
	{
		Boot();
		UnityPlayer.Run(30);
		UnityPlayer.FindObject("PlayButton").SendMessage("OnClick");
		UnityPlayer.Run(60);
		Assert.Equal("ForestMountainMaster", Application.loadedLevelName);
		// Both textures are registered and loaded before T is pressed, so the breakdown has two
		// entries to list.
		UnityPlayer.RegisterResource("Road", () => new Texture2D(512, 256) { name = "Road" });
		UnityPlayer.RegisterResource("Sky", () => new Texture2D(300, 300) { name = "Sky" });
		Resources.Load("Road");
		Resources.Load("Sky");

		// The two frames run inside Log, so the breakdown printed during them is captured.
		UnityPlayer.PressKey(KeyCode.T);
		string sLog = Log(() => UnityPlayer.Run(2));
		Assert.Contains("----2UnityEngine.Texture ----", sLog);
		Assert.Contains("Road,512,256,N,Y", sLog);
		Assert.Contains("Sky,300,300,Y,N", sLog);
	}
}

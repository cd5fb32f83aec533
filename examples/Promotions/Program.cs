// Calls each public call of the promotions SDK facade (src/Iddiction/IddictionSDK.cs), which goes
// to the native stand-in (stubs/Iddiction), and prints what comes back.
using System;
using Iddiction;

static class Program
{
	static void Main()
	{
		// The callback prints success when it gets a null error, and the error text otherwise.
		IddictionSDK.Initialize("app-handle", "app-secret", error => Console.WriteLine("initialize: " + (error == null ? "succeeded" : "failed: " + error)));
		Console.WriteLine("initialized: " + IddictionSDK.IsInitialized() + ", handle " + IddictionSDK.GetAppHandle() + ", secret " + IddictionSDK.GetAppSecret() + ", error " + (IddictionSDK.InitializationError() ?? "none"));
		Console.WriteLine("device supported: " + IddictionSDK.IsCurrentDeviceSupported());

		// The handler adds the breakpoint to the printed line only when one is passed.
		IddictionSDK.SetPromotionsEventHandler((eventType, breakpoint) => Console.WriteLine("  event " + eventType + (breakpoint != null ? " at " + breakpoint : "")));
		Console.WriteLine("event handler set: " + (IddictionSDK.GetPromotionsEventHandler() != null));

		IddictionSDK.CachePromotion();
		// One promotion is cached without a breakpoint and one for level_end, and the next line
		// asks about each of them.
		IddictionSDK.CachePromotion("level_end");
		Console.WriteLine("promotion ready: " + IddictionSDK.IsPromotionReady() + ", at level_end: " + IddictionSDK.IsPromotionReadyForBreakpoint("level_end") + ", open: " + IddictionSDK.IsPromotionOpen());
		// Each present call prints its line only through the completion callback it is given.
		IddictionSDK.PresentPromotion(() => Console.WriteLine("present: completed"));
		IddictionSDK.PresentPromotion("level_end", () => Console.WriteLine("present at level_end: completed"));

		// The grid calls run in order from setup to destroy, and the grid's state is read only
		// after DestroyGrid.
		IddictionSDK.SetupGrid(true, true, () => Console.WriteLine("grid setup: completed"));
		IddictionSDK.ShowGridHandle(true);
		IddictionSDK.HideGridHandle();
		IddictionSDK.DismissGrid();
		IddictionSDK.DestroyGrid();
		Console.WriteLine("grid ready: " + IddictionSDK.IsGridReady() + ", open: " + IddictionSDK.IsGridOpen() + ", visible: " + IddictionSDK.IsGridVisible());
	}
}

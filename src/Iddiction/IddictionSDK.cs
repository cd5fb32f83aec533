/*
 * Wraps a native promotions library as a static C# facade, where each public method calls one
 * imported C entry point. Strings are marshalled as single-byte C strings and bools as one byte.
 * For asynchronous calls (initialize, presenting a promotion, grid setup, promotion events), the
 * caller's delegate is stored in a static field and a static proxy method is handed to native
 * code. When native code calls the proxy, the proxy forwards to the stored delegate. The context
 * pointer is always IntPtr.Zero and the proxies ignore it, so the static fields are the only link
 * from a callback back to its caller.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace Iddiction
{
	public class IddictionSDK
	{
		// ------------------------------------------------------------------------
		// Constants:
		// ------------------------------------------------------------------------
		
		// Since we cannot import enums from native code, we define them here

		private const string __DLLNAME = "IddictionSDK";

		/// <summary>
		/// Shape of the initialize callback; its proxy forwards only the error string to the
		/// caller's handler.
		/// </summary>
		private delegate void idd_error_callback_t(string error, IntPtr context);
		/// <summary>
		/// Parameterless completion shape shared by the present-promotion and grid-setup proxies.
		/// </summary>
		private delegate void idd_completion_callback_t(IntPtr context);
		/// <summary>
		/// The event type crosses the boundary as its underlying uint, so the enum's numeric values
		/// must agree with the native side's numbering.
		/// </summary>
		private delegate void idd_event_callback_t(PromotionsEventType eventType, string breakpoint, IntPtr context);

		// ------------------------------------------------------------------------
		// C Bindings:
		// ------------------------------------------------------------------------
		
		// SDK

		[DllImport(__DLLNAME, EntryPoint="IDDInitialize")]
		private static extern void IDDInitialize([In, MarshalAs(UnmanagedType.LPStr)] string appHandle,
		                                         [In, MarshalAs(UnmanagedType.LPStr)] string appSecret,
		                                         [In, MarshalAs(UnmanagedType.FunctionPtr)] idd_error_callback_t callback,
		                                         IntPtr context);

		/// <summary>
		/// Reads the handle back from native code each call rather than from a value kept in C#.
		/// </summary>
		[DllImport(__DLLNAME, EntryPoint="IDDGetAppHandle")]
		[return: MarshalAs(UnmanagedType.LPStr)]
		private static extern string IDDGetAppHandle();

		[DllImport(__DLLNAME, EntryPoint="IDDGetAppSecret")]
		[return: MarshalAs(UnmanagedType.LPStr)]
		private static extern string IDDGetAppSecret();

		/// <summary>
		/// U1 reads the native return as a single byte, where zero is false and any other value is
		/// true.
		/// </summary>
		[DllImport(__DLLNAME, EntryPoint="IDDIsInitialized")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsInitialized();

		[DllImport(__DLLNAME, EntryPoint="IDDInitializationError")]
		[return: MarshalAs(UnmanagedType.LPStr)]
		private static extern string IDDInitializationError();
		
		// Promotions
		
		[DllImport(__DLLNAME, EntryPoint="IDDSetPromotionsEventHandler")]
		private static extern void IDDSetPromotionsEventHandler([In, MarshalAs(UnmanagedType.FunctionPtr)] idd_event_callback_t callback,
		                                                        IntPtr context);

		[DllImport(__DLLNAME, EntryPoint="IDDPromotionsIsCurrentDeviceSupported")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDPromotionsIsCurrentDeviceSupported();

		/// <summary>
		/// The plain and breakpoint variants of caching, presenting and readiness checks use
		/// separate native entry points rather than one call with an optional argument.
		/// </summary>
		[DllImport(__DLLNAME, EntryPoint="IDDCachePromotion")]
		private static extern void IDDCachePromotion();
		
		[DllImport(__DLLNAME, EntryPoint="IDDCachePromotionForBreakpoint")]
		private static extern void IDDCachePromotionForBreakpoint([In, MarshalAs(UnmanagedType.LPStr)] string breakpoint);
		
		[DllImport(__DLLNAME, EntryPoint="IDDPresentPromotion")]
		private static extern void IDDPresentPromotion([In, MarshalAs(UnmanagedType.FunctionPtr)] idd_completion_callback_t callback,
		                                               IntPtr context);
		
		[DllImport(__DLLNAME, EntryPoint="IDDPresentPromotionForBreakpoint")]
		private static extern void IDDPresentPromotionForBreakpoint([In, MarshalAs(UnmanagedType.LPStr)] string breakpoint,
		                                                            [In, MarshalAs(UnmanagedType.FunctionPtr)] idd_completion_callback_t callback,
		                                                            IntPtr context);
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsPromotionReady")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsPromotionReady();
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsPromotionReadyForBreakpoint")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsPromotionReadyForBreakpoint([In, MarshalAs(UnmanagedType.LPStr)] string breakpoint);
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsPromotionOpen")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsPromotionOpen();
		
		// Grid
		
		[DllImport(__DLLNAME, EntryPoint="IDDSetupGrid")]
		private static extern void IDDSetupGrid([In, MarshalAs(UnmanagedType.U1)] bool isHandleOnTop,
		                                        [In, MarshalAs(UnmanagedType.U1)] bool openGrid,
		                                        [In, MarshalAs(UnmanagedType.FunctionPtr)] idd_completion_callback_t callback,
		                                        IntPtr context);
		
		[DllImport(__DLLNAME, EntryPoint="IDDShowGridHandle")]
		private static extern void IDDShowGridHandle([In, MarshalAs(UnmanagedType.U1)] bool bounce);
		
		[DllImport(__DLLNAME, EntryPoint="IDDHideGridHandle")]
		private static extern void IDDHideGridHandle();

		[DllImport(__DLLNAME, EntryPoint="IDDDismissGrid")]
		private static extern void IDDDismissGrid();
		
		[DllImport(__DLLNAME, EntryPoint="IDDDestroyGrid")]
		private static extern void IDDDestroyGrid();
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsGridOpen")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsGridOpen();
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsGridVisible")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsGridVisible();
		
		[DllImport(__DLLNAME, EntryPoint="IDDIsGridReady")]
		[return: MarshalAs(UnmanagedType.U1)]
		private static extern bool IDDIsGridReady();
		
		// ------------------------------------------------------------------------
		// Enums:
		// ------------------------------------------------------------------------
		
		public enum PromotionsEventType : uint
		{
			/// <summary>
			/// Members are numbered from 0 in declaration order, e.g. PromotionWillOpen = 0,
			/// PromotionGridWillOpen = 7, PromotionGridDidHideHandle = 17; inserting or reordering
			/// a member shifts every later number and changes which event a native value maps to.
			/// </summary>
			PromotionWillOpen,
			PromotionDidOpen,
			PromotionWillClose,
			PromotionDidClose,
			PromotionWillLoad,
			PromotionDidLoad,
			PromotionDidFailLoading,
			PromotionGridWillOpen,
			PromotionGridDidOpen,
			PromotionGridWillClose,
			PromotionGridDidClose,
			PromotionGridWillLoad,
			PromotionGridDidLoad,
			PromotionGridDidFailLoading,
			PromotionGridWillShowHandle,
			PromotionGridDidShowHandle,
			PromotionGridWillHideHandle,
			PromotionGridDidHideHandle
		};
			
		// ------------------------------------------------------------------------
		// Delegates:
		// ------------------------------------------------------------------------

		public delegate void ErrorCompletionHandler(string error);
		/// <summary>
		/// Used for completions that report no result; the caller learns only that the native
		/// operation finished.
		/// </summary>
		public delegate void GenericCompletionHandler();
		/// <summary>
		/// Receives each promotion or grid event together with the breakpoint string native code
		/// sends with it.
		/// </summary>
		public delegate void PromotionsEventHandler(PromotionsEventType eventType, string breakpoint);

		// ------------------------------------------------------------------------
		// Event Handlers:
		// ------------------------------------------------------------------------
		
		[MonoPInvokeCallback(typeof(idd_error_callback_t))]
		static void _pinvoke_proxy_Initialize_completionHandler(string error, IntPtr context) {
			// The null check lets callers pass a null handler: the native call still happens, but
			// its completion is dropped.
			if (_pinvoke_Initialize_completionHandler != null)
				_pinvoke_Initialize_completionHandler(error);
		}
		
		[MonoPInvokeCallback(typeof(idd_event_callback_t))]
		static void _pinvoke_proxy_SetPromotionsEventHandler_eventHandler(PromotionsEventType eventType, string breakpoint, IntPtr context) {
			// The handler runs directly on whatever thread native code calls from; nothing here
			// moves it to another thread.
			if (_pinvoke_SetPromotionsEventHandler_eventHandler != null)
				_pinvoke_SetPromotionsEventHandler_eventHandler(eventType, breakpoint);
		}
		
		[MonoPInvokeCallback(typeof(idd_completion_callback_t))]
		static void _pinvoke_proxy_PresentPromotion_completionHandler(IntPtr context) {
			if (_pinvoke_PresentPromotion_completionHandler != null)
				_pinvoke_PresentPromotion_completionHandler();
		}
		
		[MonoPInvokeCallback(typeof(idd_completion_callback_t))]
		static void _pinvoke_proxy_PresentPromotionForBreakpoint_completionHandler(IntPtr context) {
			if (_pinvoke_PresentPromotionForBreakpoint_completionHandler != null)
				_pinvoke_PresentPromotionForBreakpoint_completionHandler();
		}
		
		[MonoPInvokeCallback(typeof(idd_completion_callback_t))]
		static void _pinvoke_proxy_SetupGrid_completionHandler(IntPtr context) {
			if (_pinvoke_SetupGrid_completionHandler != null)
				_pinvoke_SetupGrid_completionHandler();
		}
		
		// ------------------------------------------------------------------------
		// Member Variables:
		// ------------------------------------------------------------------------
		
		static ErrorCompletionHandler      _pinvoke_Initialize_completionHandler = null;
		/// <summary>
		/// Read by the event proxy on every event and returned by GetPromotionsEventHandler.
		/// </summary>
		static PromotionsEventHandler      _pinvoke_SetPromotionsEventHandler_eventHandler = null;
		static GenericCompletionHandler    _pinvoke_PresentPromotion_completionHandler = null;
		/// <summary>
		/// A slot separate from the plain presentation's, so a breakpoint presentation does not
		/// overwrite a pending plain presentation's handler, and vice versa.
		/// </summary>
		static GenericCompletionHandler    _pinvoke_PresentPromotionForBreakpoint_completionHandler = null;
		static GenericCompletionHandler    _pinvoke_SetupGrid_completionHandler = null;
			
		// ------------------------------------------------------------------------
		// Functions:
		// ------------------------------------------------------------------------
		
		// SDK

		public static void Initialize(string appHandle, string appSecret, ErrorCompletionHandler completionHandler)
		{
			// Stored before the native call, so the handler is in place even if native code calls
			// back before IDDInitialize returns. A second Initialize replaces the handler, and any
			// later callback from the first call then reaches the new one.
			_pinvoke_Initialize_completionHandler = completionHandler;
			// The method group is converted to an idd_error_callback_t, which native code receives
			// as a function pointer.
			IDDInitialize(appHandle, appSecret, _pinvoke_proxy_Initialize_completionHandler, IntPtr.Zero);
		}

		public static string GetAppHandle()
		{
			return IDDGetAppHandle();
		}

		public static string GetAppSecret()
		{
			return IDDGetAppSecret();
		}

		public static bool IsInitialized()
		{
			return IDDIsInitialized();
		}

		public static string InitializationError()
		{
			return IDDInitializationError();
		}
		
		// Promotions
		
		public static void SetPromotionsEventHandler(PromotionsEventHandler eventHandler)
		{
			// Set first for the same reason as in Initialize. Passing null clears only the managed
			// side: the proxy stays registered natively, and later events are dropped.
			_pinvoke_SetPromotionsEventHandler_eventHandler = eventHandler;
			IDDSetPromotionsEventHandler(_pinvoke_proxy_SetPromotionsEventHandler_eventHandler, IntPtr.Zero);
		}
		
		public static PromotionsEventHandler GetPromotionsEventHandler()
		{
			// Returns the managed delegate last passed in, not anything queried from native code;
			// null until SetPromotionsEventHandler is called.
			return _pinvoke_SetPromotionsEventHandler_eventHandler;
		}
		
		public static bool IsCurrentDeviceSupported()
		{
			return IDDPromotionsIsCurrentDeviceSupported();
		}
		
		public static void CachePromotion()
		{
			IDDCachePromotion();
		}

		/// <summary>
		/// The breakpoint name goes to native code unchanged.
		/// </summary>
		public static void CachePromotion(string breakpoint)
		{
			IDDCachePromotionForBreakpoint(breakpoint);
		}
		
		public static void PresentPromotion(GenericCompletionHandler completionHandler)
		{
			_pinvoke_PresentPromotion_completionHandler = completionHandler;
			IDDPresentPromotion(_pinvoke_proxy_PresentPromotion_completionHandler, IntPtr.Zero);
		}

		public static void PresentPromotion(string breakpoint, GenericCompletionHandler completionHandler)
		{
			_pinvoke_PresentPromotionForBreakpoint_completionHandler = completionHandler;
			IDDPresentPromotionForBreakpoint(breakpoint, _pinvoke_proxy_PresentPromotionForBreakpoint_completionHandler, IntPtr.Zero);
		}
		
		public static bool IsPromotionReady()
		{
			return IDDIsPromotionReady();
		}
		
		public static bool IsPromotionReadyForBreakpoint(string breakpoint)
		{
			return IDDIsPromotionReadyForBreakpoint(breakpoint);
		}
		
		public static bool IsPromotionOpen()
		{
			return IDDIsPromotionOpen();
		}
		
		// Grid
		
		public static void SetupGrid(bool isHandleOnTop, bool openGrid, GenericCompletionHandler completionHandler)
		{
			// Both flags pass straight through as one-byte bools; the completion goes through the
			// grid proxy like the other asynchronous calls.
			_pinvoke_SetupGrid_completionHandler = completionHandler;
			IDDSetupGrid(isHandleOnTop, openGrid, _pinvoke_proxy_SetupGrid_completionHandler, IntPtr.Zero);
		}
		
		/// <summary>
		/// This class keeps no grid state, so IsGridReady, IsGridOpen and IsGridVisible always ask
		/// native code, and dismiss and destroy are distinct native calls.
		/// </summary>
		public static void DismissGrid()
		{
			IDDDismissGrid();
		}
		
		public static void DestroyGrid()
		{
			IDDDestroyGrid();
		}
		
		public static void ShowGridHandle(bool bounce)
		{
			IDDShowGridHandle(bounce);
		}

		public static void HideGridHandle()
		{
			IDDHideGridHandle();
		}
		
		public static bool IsGridReady()
		{
			return IDDIsGridReady();
		}
		
		public static bool IsGridOpen()
		{
			return IDDIsGridOpen();
		}
		
		public static bool IsGridVisible()
		{
			return IDDIsGridVisible();
		}
	}
}

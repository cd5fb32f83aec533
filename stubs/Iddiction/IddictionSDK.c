/*
 * Stand-in for the Iddiction promotions SDK: the native library "IddictionSDK" that the game's
 * facade (src/Iddiction/IddictionSDK.cs) calls. The promotions service is not rebuilt: Initialize
 * keeps the app handle and secret and reports success (no error) through its callback; the device
 * is supported; no promotion or grid ever becomes ready, so presenting a promotion or setting up an
 * open grid completes at once, after the events of a promotion (or grid) that closes. Strings given
 * back are malloc'd copies, which the .NET marshaller frees. Stubs.csproj builds it.
 */
#include <stdlib.h>
#include <string.h>

typedef void (*idd_error_callback_t)(const char *error, void *context);
typedef void (*idd_completion_callback_t)(void *context);
typedef void (*idd_event_callback_t)(unsigned int eventType, const char *breakpoint, void *context);

/* The facade's PromotionsEventType numbering. */
enum
{
	k_ePromotionWillClose = 2,
	k_ePromotionDidClose = 3,
	k_ePromotionGridWillClose = 9,
	k_ePromotionGridDidClose = 10
};

static char *s_appHandle;
static char *s_appSecret;
static unsigned char s_bInitialized;
static idd_event_callback_t s_eventHandler;
static void *s_eventContext;

static char *Copy(const char *s)
{
	return s ? strdup(s) : NULL;
}

static void Raise(unsigned int eventType, const char *breakpoint)
{
	if (s_eventHandler)
		s_eventHandler(eventType, breakpoint, s_eventContext);
}

void IDDInitialize(const char *appHandle, const char *appSecret, idd_error_callback_t callback, void *context)
{
	free(s_appHandle);
	free(s_appSecret);
	s_appHandle = Copy(appHandle);
	s_appSecret = Copy(appSecret);
	s_bInitialized = 1;
	if (callback)
		callback(NULL, context);
}

char *IDDGetAppHandle(void) { return Copy(s_appHandle); }
char *IDDGetAppSecret(void) { return Copy(s_appSecret); }
unsigned char IDDIsInitialized(void) { return s_bInitialized; }
char *IDDInitializationError(void) { return NULL; }

void IDDSetPromotionsEventHandler(idd_event_callback_t callback, void *context)
{
	s_eventHandler = callback;
	s_eventContext = context;
}

unsigned char IDDPromotionsIsCurrentDeviceSupported(void) { return 1; }
void IDDCachePromotion(void) { }
void IDDCachePromotionForBreakpoint(const char *breakpoint) { }
unsigned char IDDIsPromotionReady(void) { return 0; }
unsigned char IDDIsPromotionReadyForBreakpoint(const char *breakpoint) { return 0; }
unsigned char IDDIsPromotionOpen(void) { return 0; }

void IDDPresentPromotionForBreakpoint(const char *breakpoint, idd_completion_callback_t callback, void *context)
{
	Raise(k_ePromotionWillClose, breakpoint);
	Raise(k_ePromotionDidClose, breakpoint);
	if (callback)
		callback(context);
}

void IDDPresentPromotion(idd_completion_callback_t callback, void *context)
{
	IDDPresentPromotionForBreakpoint(NULL, callback, context);
}

void IDDSetupGrid(unsigned char isHandleOnTop, unsigned char openGrid, idd_completion_callback_t callback, void *context)
{
	if (openGrid)
	{
		Raise(k_ePromotionGridWillClose, NULL);
		Raise(k_ePromotionGridDidClose, NULL);
	}
	if (callback)
		callback(context);
}

void IDDShowGridHandle(unsigned char bounce) { }
void IDDHideGridHandle(void) { }
void IDDDismissGrid(void) { }
void IDDDestroyGrid(void) { }
unsigned char IDDIsGridOpen(void) { return 0; }
unsigned char IDDIsGridVisible(void) { return 0; }
unsigned char IDDIsGridReady(void) { return 0; }

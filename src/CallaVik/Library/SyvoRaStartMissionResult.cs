/*
 * Outcomes of starting a mission; members number from zero in order, so reordering changes their
 * values.
 */
namespace CallaVik.Library
{
	public enum SyvoRaStartMissionResult
	{
		None,
		NotInitialized,
		NoInternet,
		UnknownType,
		NoClaim,
		RequireReinitialize,
		InvalidParameters,
		NewClaim,
		ContinueClaim,
		UnknownError
	}
}

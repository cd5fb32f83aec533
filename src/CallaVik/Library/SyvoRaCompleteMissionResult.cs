/*
 * Outcomes of completing a mission; None is zero, the default value.
 */
namespace CallaVik.Library
{
	public enum SyvoRaCompleteMissionResult
	{
		None,
		RequireReinitialize,
		InvalidParameters,
		CompleteWithNewClaim,
		CompleteWithNoClaim,
		UnknownError
	}
}

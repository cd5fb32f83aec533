/*
 * Outcomes of session setup; None is zero, which an unassigned result holds.
 */
namespace CallaVik.Library
{
	public enum SyvoRaInitResult
	{
		None,
		NoDeviceId,
		NoInternet,
		InvalidParameters,
		UnknownPlayer,
		ExpiredWithNewClaim,
		ExpiredWithNoClaim,
		NewClaim,
		UnfinishedClaim,
		DifferentMissionType,
		NoClaim
	}
}

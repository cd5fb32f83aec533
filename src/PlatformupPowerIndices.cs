/*
 * Values of GameManager.PlatformPowerIndex: 0 is a low power device, High the most powerful.
 */
public class PlatformupPowerIndices
{
	public const int High = 2;
}

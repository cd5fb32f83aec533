/*
 * On Awake, creates the analytics singleton first, then starts its session.
 */
using UnityEngine;

public class FuseTest : MonoBehaviour
{
	void Awake()
	{
		ZalnoviaSingleton<ZalnoviaAnalyticsTest>.Create();

		ZalnoviaAnalyticsTest.StartSession();
	}
}

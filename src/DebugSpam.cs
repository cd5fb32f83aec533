/*
 * Writes SpamAmount numbered log messages every frame while UseSpammer is set.
 */
using UnityEngine;

public class DebugSpam : MonoBehaviour
{
	public bool UseSpammer = true;
	public int SpamAmount = 10;

	void Update()
	{
		int amount = SpamAmount;

		if (UseSpammer == true)
		{
			for (int i = 0; i < amount; ++i)
			{
				Debug.Log ("Spam Message " + i);
			}
		}
	}
}

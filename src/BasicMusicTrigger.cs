/*
 * Plays the audio manager's menu music at full volume scale while this object is enabled, and
 * fades the music out when it is disabled.
 */
using UnityEngine;

public class BasicMusicTrigger : MonoBehaviour
{
	void OnEnable()
	{
		ZalnoviaSingleton<AudioManager>.Get.MusicVolumeScale = 1.0f;
		ZalnoviaSingleton<AudioManager>.Get.PlayMenuMusic();
	}
	
	// Fade out music when menu closed
	void OnDisable()
	{
		// Exists is checked before Get because the audio manager may already be gone when this
		// object is disabled.
		if (ZalnoviaSingleton<AudioManager>.Exists)
		{
			ZalnoviaSingleton<AudioManager>.Get.FadeOutMusic();
		}
	}
}

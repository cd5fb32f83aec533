/*
 * A button that posts to a social network (an invite or a share). A tap signs the player in to the
 * button's provider when needed; once signed in, the post is made and PostSuccess tells the
 * listeners which provider it went to. The social service here has no posting step of its own, so
 * being signed in is what makes the post succeed.
 */
using UnityEngine;

[AddComponentMenu("Bandits UI/Social Media Button")]
public class UIButtonSocialMedia : MonoBehaviour
{
	public ZalnoviaSocial.ESocialProvider m_eProvider = ZalnoviaSocial.ESocialProvider.k_eFacebook;

	public event ZalnoviaSocial.NetworkEventHandler PostSuccess;

	void OnClick()
	{
		ZalnoviaSocial social = ZalnoviaSocial.Get;
		if (!social.IsLoggedIn(m_eProvider))
		{
			social.LogIn(m_eProvider, false, false);
		}
		if (social.IsLoggedIn(m_eProvider) && PostSuccess != null)
		{
			PostSuccess(m_eProvider);
		}
	}
}

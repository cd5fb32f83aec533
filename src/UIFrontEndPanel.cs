/*
 * Base MonoBehaviour for frontend panels: it tints the title background with a max-wanted colour
 * whenever the game manager's wanted level equals its maximum. It also shows a one-time swipe hint
 * shortly after the panel gains focus. Start subscribes to the manager's two level-change events
 * and OnDestroy unsubscribes from them. Subclasses override the focus, view-logging and refresh
 * hooks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Base class for all scripts displayed on the frontend.
/// </summary>
[AddComponentMenu("Bandits UI/Frontend Panel")]
public class UIFrontEndPanel : MonoBehaviour
{
	private const float k_fDelayBeforeShowingSwipeHint = 1.5f;
	/// <summary>
	/// A panel's gameObject name is appended to this key, so the hint flag is stored per panel
	/// name. Panels that share a name share the flag.
	/// </summary>
	protected const string k_sShownSwipeHintKey = "ShownSwipeHint_";
	public GameObject m_swipeHint = null;
	public UILabel m_titleLabel = null;
	public UILabel m_titleLabel2 = null;
	public UISprite m_titleBackground = null;
	private bool m_hasFocus = false;
	public float m_cullingWidth = 1.0f;

	private Color m_originalTitleBackgroundColour;
	public Color m_maxWantedColour = new Color( 1.0f, 0.0f, 0.0f, 1.0f );

	public bool hasFocus
	{
		get { return m_hasFocus; }
	}
	protected bool m_bAllowSwipeHints = true;


	public virtual void Awake()
	{
		if( m_titleBackground != null )
		{
			// The colour is saved here so that RefreshDisplay can restore it once the wanted level
			// drops below the maximum.
			m_originalTitleBackgroundColour = m_titleBackground.color;
		}

		RefreshDisplay( false );
	}

	public virtual void OnDestroy()
	{
		if( ZalnoviaSingleton< GameManager >.Exists )
		{
			GameManager.Get.WantedLevelChanged -= OnWantedLevelChanged;
			GameManager.Get.MaxWantedLevelChanged -= OnMaxWantedLevelChanged;
		}
	}


	public virtual void Start()
	{
		if( ZalnoviaSingleton< GameManager >.Exists )
		{
			GameManager.Get.WantedLevelChanged += OnWantedLevelChanged;
			GameManager.Get.MaxWantedLevelChanged += OnMaxWantedLevelChanged;
		}
	}


	public virtual void OnFrontEndFocus()
	{
		m_hasFocus = true;

		// The hint is shown only if it has never been shown for this panel name, all tutorial runs
		// are complete, and the subclass allows hints.
		if( m_swipeHint != null && ZalnoviaPlayerPrefs.GetInt( k_sShownSwipeHintKey + gameObject.name, 0 ) == 0 &&
			Tutorial.CompletedAllTutorialRuns && m_bAllowSwipeHints )
		{
			StartCoroutine( DelayedShowSwipeHint() );
		}
	}


	public virtual void OnFrontEndLostFocus()
	{
		m_hasFocus = false;

		if( m_swipeHint != null )
		{
			NGUITools.SetActive( m_swipeHint, false );
		}
	}

	public virtual void LogView()
	{
	}

	public virtual void RefreshPageContents()
	{
	}

	public virtual void RefreshCountdowns()
	{
	}

	private IEnumerator DelayedShowSwipeHint()
	{
		yield return new WaitForSeconds( k_fDelayBeforeShowingSwipeHint );

		// If focus is lost during the wait, the flag stays unset, so the hint can appear on a
		// later focus.
		if( !m_hasFocus )
		{
			yield break;
		}

		NGUITools.SetActive( m_swipeHint, true );
		ZalnoviaPlayerPrefs.SetInt( k_sShownSwipeHintKey + gameObject.name, 1 );
	}


	private void RefreshDisplay( bool bAnimated )
	{
		int iWantedLevel = GameManager.Get.WantedLevel;
		int iMaxWantedLevel = GameManager.Get.MaxWantedLevel;
		if( m_titleBackground != null )
		{
			// For example, a wanted level of 5 with a maximum of 5 gives the max colour, while 4
			// of 5 gives the original colour.
			m_titleBackground.color = ( iWantedLevel == iMaxWantedLevel ) ? m_maxWantedColour : m_originalTitleBackgroundColour;
		}
	}


	private void OnWantedLevelChanged( int wantedLevel )
	{
		// Both handlers ignore the value they are passed and reread both levels from the manager.
		RefreshDisplay( gameObject.activeInHierarchy );
	}


	private void OnMaxWantedLevelChanged( int maxWantedLevel )
	{
		RefreshDisplay( gameObject.activeInHierarchy );
	}
}

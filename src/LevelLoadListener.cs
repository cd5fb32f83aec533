/*
 * Responders set in the inspector each pair a trigger (Awake, a named level loading, all levels
 * loading, a button click, or a custom call) with a response that enables, disables or destroys a
 * target GameObject. LevelLoaded and AllLoaded arrive as messages, such as those LevelLoader
 * broadcasts down its hierarchy. Button clicks come through NGUI's UIEventListener onClick, which
 * is subscribed in OnEnable and removed in OnDisable. A target is either a direct reference or a
 * name. A static list of objects this class has disabled is shared by every instance, so later
 * name lookups can still reach those inactive objects.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu( "NGUI/BelviNia/Level Load Listener" )]
public class LevelLoadListener : MonoBehaviour
{
	public
	enum EEventTrigger
	{
		k_eOnAwake,
		k_eLevelLoaded,
		k_eAllLoaded,
		k_eButtonClicked,
		k_eCustomTrigger
	};

	public
	enum EEventResponse
	{
		k_eEnable,
		k_eDisable,
		k_eDestroy
	};


	[System.Serializable]
	public class Responder
	{
		public 	EEventTrigger	m_eEventTrigger;
		public  GameObject		m_oTriggerObject;
		public 	string 			m_sTriggerLevelName;

		public 	EEventResponse	m_eEventResponse;
		public  GameObject		m_oResponseTargetRef;
		public 	string 			m_sResponseTargetString;
	};
	public Responder[] m_responders;

	/// <summary>
	/// A static field, so it outlives scene loads until ClearDisabledObjectsList runs. It records
	/// what DisableObject deactivated, because GameObject.Find only returns active objects and
	/// could not find them by name.
	/// </summary>
	static List<GameObject> m_disabledObjects = new List<GameObject>();

	void Awake()
	{
		if ( m_responders == null )
		{
			return;
		}

		for( int i=0; i<m_responders.Length; ++i )
		{
			// Awake responders fire at once, before OnEnable has subscribed any buttons.
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eOnAwake )
			{
				HandleResponse( m_responders[i] );
			}
		}
	}

	void OnEnable()
	{
		if ( m_responders == null )
		{
			return;
		}

		// Tracks buttons already handled in this pass. Each ButtonClicked call already runs every
		// responder tied to that button, so subscribing the same button twice would run each of
		// its responses twice per click.
		List<GameObject> oRegisteredTriggerObjects = new List<GameObject>();

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eButtonClicked )
			{
				GameObject oTriggerObject = m_responders[i].m_oTriggerObject;
				
				if ( oTriggerObject != null )
				{
					// multiple responders and buttons are possible but we should only register the same trigger button once
					if ( oRegisteredTriggerObjects.Contains( oTriggerObject ) == false )
					{
						UIEventListener.Get( oTriggerObject ).onClick += ButtonClicked;

						oRegisteredTriggerObjects.Add( oTriggerObject );
					}
				}
			}
		}
	}
	
	void OnDisable()
	{
		if ( m_responders == null )
		{
			return;
		}
		
		// Mirrors OnEnable, so each button is unsubscribed exactly once, matching its single
		// subscription.
		List<GameObject> oRegisteredTriggerObjects = new List<GameObject>();

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eButtonClicked )
			{
				GameObject oTriggerObject = m_responders[i].m_oTriggerObject;

				if ( oTriggerObject != null )
				{					
					// multiple responders and buttons are possible but we should only unregister the same trigger button once
					if ( oRegisteredTriggerObjects.Contains( oTriggerObject ) == false )
					{
						UIEventListener.Get( oTriggerObject ).onClick -= ButtonClicked;

						oRegisteredTriggerObjects.Add( oTriggerObject );
					}
				}
			}
		}
	}

	/// <summary>
	/// Checks the direct reference first, then the name among objects this class disabled, then
	/// active scene objects by name. Returns null when there is no reference and the name is null
	/// or empty, or when nothing matches.
	/// </summary>
	GameObject FindTargetObject( Responder responder )
	{
		if ( responder.m_oResponseTargetRef != null )
		{
			return responder.m_oResponseTargetRef;
		}
		else
		{
			GameObject oTargetObject = null;

			if ( string.IsNullOrEmpty( responder.m_sResponseTargetString ) == false )
			{
				// Returns the first tracked entry with exactly this name, so if two disabled
				// objects share a name, the one disabled earlier wins.
				oTargetObject = m_disabledObjects.Find( x => x.name == responder.m_sResponseTargetString );

				// if it's not tracked as disabled then look in the scene
				if ( oTargetObject == null )
				{
					oTargetObject = GameObject.Find( responder.m_sResponseTargetString );
				}
			}

			return oTargetObject;
		}
	}

	void LevelLoaded(string levelName)
	{
		if ( m_responders == null )
		{
			return;
		}

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eLevelLoaded )
			{

				// An exact, case-sensitive comparison with the level name sent in the message.
				if ( m_responders[i].m_sTriggerLevelName == levelName )
				{
					HandleResponse( m_responders[i] );
				}
			}
		}
	}
	
	void AllLoaded( GameObject sender )
	{
		if ( m_responders == null )
		{
			return;
		}

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eAllLoaded )
			{
				// A null trigger object accepts AllLoaded from any sender; otherwise only the
				// named loader's GameObject counts.
				if ( m_responders[i].m_oTriggerObject == null || m_responders[i].m_oTriggerObject == sender)
				{
					HandleResponse( m_responders[i] );
				}
			}
		}
	}
	
	void ButtonClicked( GameObject button )
	{
		if ( m_responders == null )
		{
			return;
		}

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eButtonClicked )
			{
				// A responder with no trigger object never reacts here, since OnEnable registered
				// no button for it.
				if ( m_responders[i].m_oTriggerObject == button )
				{
					HandleResponse( m_responders[i] );
				}
			}
		}
	}

	/// <summary>
	/// Entry point for other code. Only responders whose trigger object equals the argument react,
	/// so passing null fires those with no trigger object set.
	/// </summary>
	public void OnCustomTrigger( GameObject triggerObject )
	{
		if ( m_responders == null )
		{
			return;
		}

		for( int i=0; i<m_responders.Length; ++i )
		{
			if( m_responders[i].m_eEventTrigger == EEventTrigger.k_eCustomTrigger )
			{
				if ( m_responders[i].m_oTriggerObject == triggerObject )
				{
					HandleResponse( m_responders[i] );
				}
			}
		}
	}

	void HandleResponse( Responder responder )
	{
		switch( responder.m_eEventResponse )
		{
			case EEventResponse.k_eEnable:
			{
				EnableObject( responder );
			}
			break;

			case EEventResponse.k_eDisable:
			{
				DisableObject( responder );
			}
			break;

			case EEventResponse.k_eDestroy:
			{
				DestroyObject( responder );
			}
			break;
		}
	}
	
	void EnableObject( Responder responder )
	{
		GameObject oTargetObject = FindTargetObject( responder );

		if ( oTargetObject != null )
		{
			// Dropping it from the tracked list first means later name lookups fall through to the
			// scene search, which finds it once it is active.
			m_disabledObjects.Remove( oTargetObject );

			oTargetObject.SetActive( true );
		}
	}
	
	void DisableObject( Responder responder )
	{
		GameObject oTargetObject = FindTargetObject( responder );
		
		if ( oTargetObject != null )
		{
			// There is no duplicate check: disabling the same object twice adds it twice, and one
			// enable removes only one entry.
			m_disabledObjects.Add( oTargetObject );

			oTargetObject.SetActive( false );
		}
	}
	
	void DestroyObject( Responder responder )
	{
		GameObject oTargetObject = FindTargetObject( responder );
		
		if ( oTargetObject != null )
		{
			// Untracked before Destroy so that name lookups stop returning it.
			m_disabledObjects.Remove( oTargetObject );

			Destroy( oTargetObject );
		}
	}

	/// <summary>
	/// LevelLoader calls this before a non-additive load, because that load replaces the scene the
	/// tracked objects belonged to.
	/// </summary>
	public static void ClearDisabledObjectsList()
	{
		m_disabledObjects.Clear();
	}
}

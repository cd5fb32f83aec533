/*
 * Loads a list of scenes asynchronously, optionally after Resources.UnloadUnusedAssets finishes
 * first. Start either begins the unload or calls StartLoading directly. Update waits for the
 * unload, then polls every level's operation each frame. It broadcasts LevelLoaded with the level
 * name as each load finishes, and AllLoaded with this GameObject once none remain, after which it
 * stops polling.
 */
using UnityEngine;

[AddComponentMenu( "NGUI/BelviNia/Level Loader" )]
public class LevelLoader : MonoBehaviour
{
	AsyncOperation m_unloadAsyncOp = null;
	bool m_bLoadingStarted = false;
	bool m_bCompleted = false;
	
	[System.Serializable]
	public class LevelToLoad
	{
		public string m_sLevelName;
		/// <summary>
		/// Non-null means a load is in flight and not yet reported; it is reset to null once
		/// LevelLoaded has been sent.
		/// </summary>
		AsyncOperation asyncOp = null;
		
		public bool m_bAdditiveLoad = true;
		public int m_nPriority = 1;

		public AsyncOperation GetAsyncOp()
		{
			return asyncOp;
		}

		public void SetAsyncOp(AsyncOperation op)
		{
			asyncOp = op;
		}
	};
	public LevelToLoad[] m_levelsToLoad;
	public bool m_unloadUnusedAssets = true;

	// Use this for initialization
	void Start()
	{		
		if( m_unloadUnusedAssets )
		{
			// If this returns null, the error is logged and the editor pauses, and loading never
			// begins, because Update waits on this operation.
			m_unloadAsyncOp = Resources.UnloadUnusedAssets();

			if ( m_unloadAsyncOp == null )
			{
				Debug.LogError( "Failed to unload unused assets" );
				Debug.Break();
			}
		}
		else
		{
			StartLoading();
		}

	}
	
	// Update is called once per frame
	void Update()
	{
		if (!m_bCompleted)
		{
			if( m_unloadUnusedAssets && (m_unloadAsyncOp != null) && m_unloadAsyncOp.isDone )
			{
				// Cleared so StartLoading runs only once.
				m_unloadAsyncOp = null;
				
				StartLoading();
			}
			
			if( m_bLoadingStarted )
			{
				int nNumStillLoading = 0;
				
				for( int levelIndex = 0; levelIndex < m_levelsToLoad.Length; ++levelIndex )
				{
					LevelToLoad levelToLoad = m_levelsToLoad[levelIndex];
					
					if( levelToLoad.GetAsyncOp() != null )
					{
						if( levelToLoad.GetAsyncOp().isDone )
						{
							// broadcast send downwards
							BroadcastMessage("LevelLoaded", levelToLoad.m_sLevelName, SendMessageOptions.DontRequireReceiver);
							
							levelToLoad.SetAsyncOp(null);
						}
						else
						{
							++nNumStillLoading;
						}
					}
				}
				
				// Also reached when every level name is null, so AllLoaded is broadcast without
				// any level having loaded.
				if( nNumStillLoading == 0 )
				{
					// broadcast send downwards
					BroadcastMessage("AllLoaded", this.gameObject, SendMessageOptions.DontRequireReceiver);
					
					m_bCompleted = true;					
				}
			}
		}
	}
	
	void StartLoading()
	{
		for( int i = 0; i < m_levelsToLoad.Length; ++i )
		{
			LevelToLoad levelToLoad = m_levelsToLoad[i];
			
			if( levelToLoad.m_sLevelName != null )
			{
				if( levelToLoad.GetAsyncOp() == null )
				{
					if( levelToLoad.m_bAdditiveLoad )
					{
						levelToLoad.SetAsyncOp( Application.LoadLevelAdditiveAsync( levelToLoad.m_sLevelName) );
					}
					else
					{
						// A non-additive load replaces the scene, so the shared disabled-object
						// list is emptied first.
						LevelLoadListener.ClearDisabledObjectsList();

						levelToLoad.SetAsyncOp( Application.LoadLevelAsync( levelToLoad.m_sLevelName ) );
					}
					
					if ( levelToLoad.GetAsyncOp() != null )
					{
						levelToLoad.GetAsyncOp().priority = levelToLoad.m_nPriority;
					}
					else		
					{
						Debug.LogError( "Failed to load level " + levelToLoad.m_sLevelName );
						Debug.Break();
					}
				}
			}
		}
		
		// With an empty array this flag stays false, so AllLoaded is never broadcast.
		if (m_levelsToLoad.Length > 0 )
		{
			m_bLoadingStarted = true;
		}
	}
}

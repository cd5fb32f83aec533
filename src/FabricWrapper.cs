using UnityEngine;

/// <summary>
/// Provides access to the Fabric managers, loading the Audio prefab if Fabric is not yet initialised
/// </summary>
public class FabricWrapper
{
	public static Fabric.EventManager EventManager
	{
		get
		{
			CheckFabric();
			return Fabric.EventManager.Instance;
		}
	}

	public static Fabric.FabricManager Manager
	{
		get
		{
			CheckFabric();
			return Fabric.FabricManager.Instance;
		}
	}
	
	static void CheckFabric()
	{
		if( !Fabric.FabricManager.IsInitialised() )
		{
			Object a = Resources.Load("Audio");
			Object go = GameObject.Instantiate(a) as Object;
			go.name = "Audio";
		}
	}
}

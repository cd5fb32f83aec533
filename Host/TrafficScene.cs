// Traffic: the car that the tile sets' road sections spawn, and the pool of it that the editor bakes
// into each tile-set scene (TileSet.m_trafficPrefabs and m_trafficPools, which TileSet hands to its
// TrafficFactory). The car is a body moved along its lane by TrafficAI, on the traffic layer, with
// the VehicleDamageController that takes the player's hits. Art is blank.
using UnityEngine;

public static partial class Scenes
{
	// The pool's cars are named apart (TrafficCar0, TrafficCar1, ...) so that `show` finds each one.
	static void TrafficPools(TileSet tileSet)
	{
		GameObject prefab = UnityPlayer.BuildAsset(TrafficCar);
		tileSet.m_trafficPrefabs = new GameObject[] { prefab };
		tileSet.m_trafficPools = new ObjectPool[] { new ObjectPool(prefab, tileSet.m_nTrafficPoolSize, tileSet.transform) };
		for (int i = 0; i < tileSet.m_nTrafficPoolSize; i++)
		{
			tileSet.m_trafficPools[0].m_objects[i].name = prefab.name + i;
		}
	}

	static GameObject TrafficCar()
	{
		GameObject car = new GameObject("TrafficCar");
		car.layer = CollisionLayers.k_nTraffic;
		// The body as TrafficAI's k_fRigidBody* constants give it: lighter than the player's car, which wrecks it.
		Rigidbody body = car.AddComponent<Rigidbody>();
		body.mass = 300f;
		body.drag = 2f;
		body.angularDrag = 0.5f;
		car.AddComponent<BoxCollider>().size = new Vector3(2f, 1.5f, 4.5f);
		Art(car, new Vector3(2f, 1.5f, 4.5f));
		car.AddComponent<TrafficAI>();
		// The damage effects the level's effect cache plays by name (PropsScene.cs).
		VehicleDamage(car.AddComponent<VehicleDamageController>());
		return car;
	}
}

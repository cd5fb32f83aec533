// Props, hedges and effects. The prop prefabs that each tile set pools and its tiles place (cones,
// utility poles strung with a telegraph wire, portaloos, gas cylinders that stun the police, parked
// cars and hedges), the effect prefabs that the game plays by name (through ParticleSystemCache,
// CarVFX and HedgeListener), the level's effect cache, skid marks, prop manager, camera shakes and
// hit-me icons, and what a player's car needs to smash and be smashed. Art is blank.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
	// The prop prefabs by their index in each tile set, and how many of each its pools hold.
	static readonly string[] k_sProps = { "Cone", "UtilityPole", "Portaloo", "GasCylinder", "ParkedCar", "Hedge" };
	static readonly int[] k_nPropPoolSizes = { 40, 6, 4, 4, 4, 4 };
	const int k_nCone = 0, k_nPole = 1, k_nPortaloo = 2, k_nGasCylinder = 3, k_nParkedCar = 4, k_nHedge = 5;

	// The effects played through ParticleSystemCache (they show while they play); then those that
	// play once and those that run until stopped, which cars and hedges hold.
	static readonly string[] k_sCachedEffects = { "PropDebris", "DamageSmokeLow", "DamageSmokeMedium", "DamageSmokeHigh", "VehicleExplosion", "SplashLarge" };
	static readonly string[] k_sOneShotEffects = { "ImpactSparks", "RamTrail", "CarExplosion", "WheelSparks" };
	static readonly string[] k_sLoopingEffects = { "EngineSmoke", "EngineFire", "SkidSmoke", "HedgeLeaves", "Nitro", "ElectrifiedChassisCharged", "ElectrifiedChassisCharging" };

	static void RegisterProps()
	{
		foreach (string sEffect in k_sCachedEffects)
		{
			string sName = sEffect;
			UnityPlayer.RegisterResource(sName, () => EffectPrefab(sName, false, true));
		}
		foreach (string sEffect in k_sOneShotEffects)
		{
			string sName = sEffect;
			UnityPlayer.RegisterResource(sName, () => EffectPrefab(sName, false, false));
		}
		foreach (string sEffect in k_sLoopingEffects)
		{
			string sName = sEffect;
			UnityPlayer.RegisterResource(sName, () => EffectPrefab(sName, true, false));
		}
		// The trail stays at the water's height under what it follows; the stun has a ring wave that
		// CarVFX turns on; the impact ring is an old-style emitter.
		UnityPlayer.RegisterResource("SplashTrail", () =>
		{
			GameObject trail = EffectPrefab("SplashTrail", false, true);
			trail.AddComponent<WaterSplashTrail>();
			return trail;
		});
		UnityPlayer.RegisterResource("StunEffect", () =>
		{
			GameObject stun = EffectPrefab("StunEffect", false, false);
			ParticleSystem ring = Node(stun, "RingWave").AddComponent<ParticleSystem>();
			ring.playOnAwake = ring.loop = false;
			return stun;
		});
		UnityPlayer.RegisterResource("ImpactRingWave", () =>
		{
			GameObject ring = new GameObject("ImpactRingWave");
			ring.AddComponent<ParticleEmitter>();
			ring.AddComponent<ParticleAnimator>();
			return ring;
		});

		UnityPlayer.RegisterResource("Cone", Cone);
		UnityPlayer.RegisterResource("UtilityPole", UtilityPole);
		UnityPlayer.RegisterResource("Portaloo", Portaloo);
		UnityPlayer.RegisterResource("GasCylinder", GasCylinder);
		UnityPlayer.RegisterResource("ParkedCar", ParkedCar);
		UnityPlayer.RegisterResource("Hedge", Hedge);
	}

	static GameObject Load(string sName)
	{
		return Resources.Load(sName) as GameObject;
	}

	static GameObject EffectPrefab(string sName, bool bLoop, bool bSeen)
	{
		GameObject effect = new GameObject(sName);
		ParticleSystem particles = effect.AddComponent<ParticleSystem>();
		particles.playOnAwake = false;
		particles.loop = bLoop;
		particles.duration = particles.startLifetime = 1f;
		if (bSeen)
		{
			Art(effect, new Vector3(2f, 2f, 2f));
		}
		return effect;
	}

	// A breakable prop on the prop layer: its whole look a child that hides when it breaks and its
	// pieces a hidden child that shows then, flung by the hit; debris plays where it breaks.
	static PropDamageController Prop(string sName, int nStrength, PropDamageController.EPropCategory eCategory, Vector3 vSize, bool bTrigger)
	{
		GameObject prop = new GameObject(sName);
		prop.layer = CollisionLayers.k_nProp;
		BoxCollider box = prop.AddComponent<BoxCollider>();
		box.size = vSize;
		box.center = new Vector3(0f, vSize.y * 0.5f, 0f);
		box.isTrigger = bTrigger;
		PropDamageController damage = prop.AddComponent<PropDamageController>();
		damage.m_nStrength = nStrength;
		damage.m_propCategory = eCategory;
		damage.m_pParticlesToPlay = new GameObject[] { Load("PropDebris") };
		damage.m_vParticleOffset = box.center;

		GameObject whole = Node(prop, sName);
		whole.AddComponent<PropDamageStateMaster>();
		whole.transform.localPosition = box.center;
		Art(whole, vSize);
		Pieces(prop, sName + "Pieces", box.center, vSize * 0.5f);
		return damage;
	}

	static GameObject Pieces(GameObject prop, string sName, Vector3 vPosition, Vector3 vSize)
	{
		GameObject pieces = Node(prop, sName);
		pieces.AddComponent<PropDamageStateDamaged>();
		pieces.AddComponent<Rigidbody>().mass = 10f;
		pieces.transform.localPosition = vPosition;
		Art(pieces, vSize);
		pieces.SetActive(false);
		return pieces;
	}

	static GameObject Cone()
	{
		return Prop("Cone", 0, PropDamageController.EPropCategory.k_eRoadDelineator, new Vector3(0.6f, 1f, 0.6f), true).gameObject;
	}

	// Held up until broken, and too strong for the weaker cars; its top is knocked up and away.
	static GameObject UtilityPole()
	{
		PropDamageController pole = Prop("UtilityPole", 4, PropDamageController.EPropCategory.k_eUtilityPole, new Vector3(1f, 8f, 1f), false);
		pole.m_bFixedUntilBroken = true;
		pole.m_nPointsValue = 100;
		pole.gameObject.AddComponent<Rigidbody>().mass = 50f;
		GameObject top = pole.transform.Find("UtilityPolePieces").gameObject;
		top.transform.localPosition = new Vector3(0f, 6f, 0f);
		top.AddComponent<AddForce>().ForceVector = new Vector3(0f, 50f, 0f);
		top.GetComponent<AddForce>().UseSmoothing = false;
		return pole.gameObject;
	}

	// Free standing: a hit hard enough breaks it.
	static GameObject Portaloo()
	{
		PropDamageController portaloo = Prop("Portaloo", 1, PropDamageController.EPropCategory.k_ePortaloo, new Vector3(1.5f, 2.5f, 1.5f), false);
		portaloo.m_nPointsValue = 50;
		portaloo.m_eSoundType = AudioManager.SoundType.k_eImpactMedium;
		portaloo.gameObject.AddComponent<Rigidbody>().mass = 150f;
		return portaloo.gameObject;
	}

	// Explodes when broken and stuns the police cars near it.
	static GameObject GasCylinder()
	{
		PropDamageController gas = Prop("GasCylinder", 0, PropDamageController.EPropCategory.k_eGasCylinder, new Vector3(0.6f, 1.2f, 0.6f), true);
		gas.m_eSoundType = AudioManager.SoundType.k_eExplode;
		gas.m_pParticlesToPlay = new GameObject[] { Load("PropDebris"), Load("VehicleExplosion") };
		gas.gameObject.AddComponent<PropStunner>();
		return gas.gameObject;
	}

	// A car left by the road: a hard hit sets it smoking until it blows up.
	static GameObject ParkedCar()
	{
		GameObject car = new GameObject("ParkedCar");
		car.layer = CollisionLayers.k_nProp;
		car.AddComponent<Rigidbody>().mass = 1200f;
		BoxCollider box = car.AddComponent<BoxCollider>();
		box.size = new Vector3(2f, 1.5f, 4f);
		box.center = new Vector3(0f, 0.75f, 0f);
		Art(car, box.size);
		VehicleDamage(car.AddComponent<VehicleDamageController>());
		return car;
	}

	// The effects a damaged vehicle plays through the cache; the traffic and police cars take the same.
	public static void VehicleDamage(VehicleDamageController damage)
	{
		damage.m_sImpactLowName = "DamageSmokeLow";
		damage.m_sImpactMediumName = "DamageSmokeMedium";
		damage.m_sImpactHighName = "DamageSmokeHigh";
		damage.m_sExplosionName = "VehicleExplosion";
		damage.m_vExplosionOffset = new Vector3(0f, 1f, 0f);
	}

	// A hedge to plough through: its mesh's vertex colours are where it is flattened (green up to
	// 215 is standing).
	static GameObject Hedge()
	{
		GameObject hedge = new GameObject("Hedge");
		hedge.layer = CollisionLayers.k_nProp;
		BoxCollider box = hedge.AddComponent<BoxCollider>();
		box.size = new Vector3(2f, 2f, 20f);
		box.center = new Vector3(0f, 1f, 0f);
		box.isTrigger = true;
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[11];
		Color32[] colours = new Color32[vertices.Length];
		for (int i = 0; i < vertices.Length; i++)
		{
			vertices[i] = new Vector3(0f, 1f, -10f + 2f * i);
			colours[i] = new Color32(40, 160, 40, 255);
		}
		mesh.vertices = vertices;
		mesh.colors32 = colours;
		mesh.bounds = new Bounds(box.center, box.size);
		hedge.AddComponent<MeshFilter>().sharedMesh = mesh;
		hedge.AddComponent<MeshRenderer>();
		hedge.AddComponent<HedgeDamageController>();
		return hedge;
	}

	// The tile set's prop prefabs and their pools, made as the editor makes them: each pool a child
	// of the set holding its instances, hidden and saved as new.
	static void PropPools(TileSet tileSet)
	{
		tileSet.m_propLoadType = TileSet.PropLoadType.k_eLocal;
		tileSet.m_propPrefabs = new GameObject[k_sProps.Length];
		tileSet.m_propPools = new PropPool[k_sProps.Length];
		tileSet.m_propPoolSizes = (int[])k_nPropPoolSizes.Clone();
		for (int i = 0; i < k_sProps.Length; i++)
		{
			tileSet.m_propPrefabs[i] = Load(k_sProps[i]);
			PropPool pool = Add<PropPool>(tileSet.gameObject, k_sProps[i] + "Pool");
			pool.m_nIndex = i;
			pool.Create(tileSet.m_propPrefabs[i], tileSet.m_propPoolSizes[i], pool.transform);
			tileSet.m_propPools[i] = pool;
		}
	}

	// The props a tile carries, placed on it (its prop root at its centre), all in its prop tree's
	// one leaf: cones down the middle of each road arm on land near the centre (behind a car that
	// starts on the tile), a cluster an arm under one hit-me icon; on a straight two utility poles on its right strung with a telegraph wire, and a hedge
	// on its left; on a bend a portaloo in the inside of the corner and a car parked by the first
	// arm; at a junction a gas cylinder by the middle.
	static void TileProps(TrackTile tile)
	{
		List<TrackTile.Prop> props = new List<TrackTile.Prop>();
		List<PropCluster> clusters = new List<PropCluster>();
		List<TelegraphWire> wires = new List<TelegraphWire>();
		Vector3 vFirstArm = Vector3.zero, vArms = Vector3.zero;
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			AnchorGizmo anchor = tile.m_anchors[a];
			if (anchor == null || (tile.m_eType == TrackTile.ETileType.k_eWater && !anchor.m_bTransition))
			{
				continue;
			}
			Vector3 vDir = k_vAnchorDir[a];
			vFirstArm = (vFirstArm == Vector3.zero) ? vDir : vFirstArm;
			vArms += vDir;
			PropCluster cluster = Add<PropCluster>(tile.gameObject, k_sAnchorName[a] + "Cones");
			cluster.transform.localPosition = vDir * 10f;
			cluster.m_bIsGroup = true;
			cluster.m_iconOffset = new Vector3(0f, 3f, 0f);
			cluster.m_fMaxDistanceSqr = 5f * 5f * 2f;
			cluster.m_propIndices = new int[3];
			cluster.m_props = new PropDamageController[3];
			for (int i = 0; i < 3; i++)
			{
				cluster.m_propIndices[i] = PlaceProp(props, k_nCone, vDir * (5f + 5f * i), Quaternion.identity, clusters.Count);
			}
			clusters.Add(cluster);
		}

		bool bLand = tile.m_eType == TrackTile.ETileType.k_eLand;
		if (bLand && tile.IsStraight)
		{
			Vector3 vAlong = (tile.m_nAnchorMask == 6) ? Vector3.right : Vector3.forward;
			Vector3 vSide = Vector3.Cross(Vector3.up, vAlong);
			TelegraphWire wire = Add<TelegraphWire>(tile.gameObject, "TelegraphWire");
			wire.transform.localPosition = vSide * 12f + Vector3.up * 7f;
			wire.transform.localRotation = Quaternion.LookRotation(vAlong);
			Art(wire.gameObject, new Vector3(0.1f, 0.1f, 60f));
			wire.m_connectedPropIndices = new int[] { PlaceProp(props, k_nPole, vSide * 12f + vAlong * 30f, Quaternion.identity, -1), PlaceProp(props, k_nPole, vSide * 12f - vAlong * 30f, Quaternion.identity, -1) };
			wires.Add(wire);
			PlaceProp(props, k_nHedge, -vSide * 12f, Quaternion.LookRotation(vAlong), -1);
		}
		else if (bLand && tile.m_nNumAnchors == 2)
		{
			PlaceProp(props, k_nPortaloo, vArms * 10f, Quaternion.identity, -1);
			PlaceProp(props, k_nParkedCar, vFirstArm * 25f + Vector3.Cross(Vector3.up, vFirstArm) * 10f, Quaternion.LookRotation(vFirstArm), -1);
		}
		else if (bLand)
		{
			PlaceProp(props, k_nGasCylinder, new Vector3(10f, 0f, 10f), Quaternion.identity, -1);
		}

		tile.m_propRoot = Node(tile.gameObject, "Props");
		tile.m_dynamicProps = props.ToArray();
		tile.m_props = new GameObject[props.Count];
		tile.m_propTree = PropTree(props.Count);
		tile.m_propClusters = clusters.ToArray();
		tile.m_telegraphWires = wires.ToArray();
	}

	static int PlaceProp(List<TrackTile.Prop> props, int nPrefab, Vector3 vPosition, Quaternion qOrientation, int nCluster)
	{
		props.Add(new TrackTile.Prop { m_nPrefabIndex = nPrefab, m_nClusterIndex = nCluster, m_position = vPosition, m_orientation = qOrientation });
		return props.Count - 1;
	}

	// A tile's clump of trees is one of three kinds.
	static void TreeKinds(GameObject trees)
	{
		foreach (string sKind in new[] { "Pines", "Firs", "Birches" })
		{
			Art(Node(trees, sKind), new Vector3(20f, 15f, 20f));
		}
		trees.AddComponent<ChildSetActiveRandomiser>();
	}

	// The level's effect cache (pools of the effects played most), skid marks, the prop manager (its
	// next event's swaps none), the camera's shakes (and its debug shake, key F) and the hit-me icons
	// that LevelManager hands to props.
	static void LevelEffects(GameObject rig, GameObject camera)
	{
		ParticleSystemCache cache = new GameObject("ParticleSystemCache").AddComponent<ParticleSystemCache>();
		cache.m_oParticleSystemPoolDefs = new ParticleSystemCache.ParticleSystemPoolDef[k_sCachedEffects.Length];
		for (int i = 0; i < k_sCachedEffects.Length; i++)
		{
			cache.m_oParticleSystemPoolDefs[i] = new ParticleSystemCache.ParticleSystemPoolDef { m_nPoolSize = (i == 0) ? 8 : 2, m_sDefaultPrefabName = k_sCachedEffects[i] };
		}
		new GameObject("SkidmarksManager").AddComponent<SkidmarksManager>();
		PropManager propManager = new GameObject("PropManager").AddComponent<PropManager>();
		propManager.m_swaps = new PropManager.PropSwap[0];
		propManager.m_nextEvent = "";
		camera.AddComponent<SimpleShakePosition>();
		camera.AddComponent<SimpleShakeRotation>();
		CameraShake shake = camera.AddComponent<CameraShake>();
		shake.vShakePositionAmount = shake.vShakeRotationAmount = new Vector3(0.3f, 0.3f, 0.3f);
		shake.fShakePositionDuration = shake.fShakeRotationDuration = 0.5f;
		LevelManager levelManager = rig.GetComponent<LevelManager>();
		levelManager.m_hitMeIconPrefab = Icon("HitMeIcon");
		levelManager.m_hitMeLaterIconPrefab = Icon("HitMeLaterIcon");
	}

	// What a player's car needs to smash and be smashed: its weight (a prop's break force is the
	// force a car of that weight deals), its effects and the leaves it kicks up in hedges.
	static void CarSmashing(GameObject car)
	{
		car.GetComponent<Rigidbody>().mass = 1500f;
		CarEffects(car);
		car.AddComponent<HedgeListener>().m_oParticlesToPlay = new GameObject[] { Load("HedgeLeaves") };
	}

	// The effects CarVFX plays on a car, by the prefab names it loads; the traffic and police cars
	// take the same.
	public static CarVFX CarEffects(GameObject car)
	{
		CarVFX vfx = car.AddComponent<CarVFX>();
		vfx.m_impactEffect = CarParticles("ImpactSparks");
		vfx.m_impactRingWave = new CarVFX.CarEffect { m_bUse = true, m_oPrefab = Load("ImpactRingWave") };
		vfx.m_ramEffect = CarParticles("RamTrail");
		vfx.m_engineSmoke = CarParticles("EngineSmoke");
		vfx.m_engineFire = CarParticles("EngineFire");
		vfx.m_explosion = CarParticles("CarExplosion");
		vfx.m_stunner = CarParticles("StunEffect");
		vfx.m_wheelSparks = new CarVFX.CarParticleSystem[4];
		for (int i = 0; i < vfx.m_wheelSparks.Length; i++)
		{
			vfx.m_wheelSparks[i] = CarParticles("WheelSparks");
		}
		vfx.m_electrifiedChassisCharged = CarParticles("ElectrifiedChassisCharged");
		vfx.m_electrifiedChassisCharging = CarParticles("ElectrifiedChassisCharging");
		vfx.m_sDefaultSkidSmokePrefabName = "SkidSmoke";
		return vfx;
	}

	static CarVFX.CarParticleSystem CarParticles(string sPrefab)
	{
		return new CarVFX.CarParticleSystem { m_bUse = true, m_sDefaultPrefabName = sPrefab };
	}
}

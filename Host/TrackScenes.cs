// The track: the scenes that the level's TileSetStreamer and TileSets load by name, built in code in
// their plainest form. "<set>_Lightmaps" sets the base lightmaps; "<set>" holds the TileSet;
// "<set>NN" holds tile NN, inactive until the randomiser places it, with the TileWrapper that
// registers it; "<set>NN_00" is the tile's scenery part, merged in through a SplitWrapper.
// A tile is a 100 m square: an anchor at the middle of each open side, and from each anchor to the
// centre a drivable ground strip and a road section, joined by the centre junction. Land tiles stand
// at drive height over a drop; lake tiles are water at the water mesh height, and the shores lead
// from a land anchor (their transition anchor) to the water. Tiles carry the points that the police,
// obstacles, swaps and camera read, and their props (PropsScene.cs). Art is blank.
using System;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
	public const string k_sLandSet = "ForestMountain";
	public const string k_sLakeSet = "ForestMountainLake";
	public const float k_fTileSize = 100f;
	const float k_fRoadWidth = 30f;
	const float k_fWaterHeight = -1f;

	// Anchor masks (north 1, east 2, west 4, south 8) by tile index. The first three of each set have a
	// north and a south anchor, for the quick start's first three tiles. The tutorial's tiles 0, 1, 8
	// and 11 join as its tile lists ask (forward through a south or east exit, back through a north
	// or west one), and tile 0 has the east anchor its checkpoint step aims at. The rest are
	// straights, bends, a junction and a crossroads.
	static readonly int[] k_nLandTiles = { 11, 9, 9, 6, 6, 3, 5, 10, 13, 12, 15, 9, 7 };
	// The lake: water tiles, then four shores whose transition (land) anchor is north, east, west, south.
	static readonly int[] k_nLakeTiles = { 9, 9, 9, 6, 6, 3, 5, 10, 12, 9, 6, 6, 9 };
	static readonly int[] k_nLakeTransitions = { 0, 0, 0, 0, 0, 0, 0, 0, 0, 1, 2, 4, 8 };
	static readonly Vector3[] k_vAnchorDir = { Vector3.forward, Vector3.right, -Vector3.right, -Vector3.forward };
	static readonly string[] k_sAnchorName = { "North", "East", "West", "South" };

	static void RegisterTrack()
	{
		UnityPlayer.RegisterScene(k_sLandSet + "_Lightmaps", () => LightmapSettings.lightmaps = new LightmapData[] { new LightmapData(), new LightmapData(), new LightmapData(), new LightmapData() });
		RegisterTileSet(k_sLandSet, TrackTile.ETileType.k_eLand, k_nLandTiles, new int[k_nLandTiles.Length]);
		RegisterTileSet(k_sLakeSet, TrackTile.ETileType.k_eWater, k_nLakeTiles, k_nLakeTransitions);
		UnityPlayer.RegisterResource("Blocker", () =>
		{
			GameObject blocker = new GameObject("Blocker");
			blocker.layer = CollisionLayers.k_nCollision;
			blocker.AddComponent<Blocker>();
			blocker.AddComponent<BoxCollider>().size = new Vector3(k_fRoadWidth, 4f, 2f);
			Art(blocker, new Vector3(k_fRoadWidth, 4f, 2f));
			return blocker;
		});
	}

	static void RegisterTileSet(string sSet, TrackTile.ETileType eType, int[] nMasks, int[] nTransitionMasks)
	{
		UnityPlayer.RegisterScene(sSet, () =>
		{
			TileSet tileSet = new GameObject(sSet).AddComponent<TileSet>();
			tileSet.m_type = eType;
			tileSet.m_tiles = new TrackTile[nMasks.Length];
			tileSet.m_nNumDynamicTiles = nMasks.Length;
			tileSet.m_tileSceneIndices = new int[nMasks.Length];
			for (int i = 0; i < nMasks.Length; i++)
			{
				tileSet.m_tileSceneIndices[i] = i;
			}
			PropPools(tileSet);
			TrafficPools(tileSet);
		});
		for (int i = 0; i < nMasks.Length; i++)
		{
			int nIndex = i;
			UnityPlayer.RegisterScene(sSet + nIndex.ToString("D2"), () => BuildTile(sSet, nIndex, nMasks[nIndex], nTransitionMasks[nIndex], eType));
			UnityPlayer.RegisterScene(sSet + nIndex.ToString("D2") + "_00", () =>
			{
				TileSplitter part = new GameObject("TileScenery").AddComponent<TileSplitter>();
				part.m_nIndex = 0;
				GameObject trees = Node(part.gameObject, "Trees");
				trees.transform.localPosition = new Vector3(35f, 0f, 35f);
				TreeKinds(trees);
				new GameObject("SplitWrapper").AddComponent<SplitWrapper>().m_splitter = part;
			});
		}
	}

	static void BuildTile(string sSet, int nIndex, int nMask, int nTransitionMask, TrackTile.ETileType eType)
	{
		bool bWater = eType == TrackTile.ETileType.k_eWater;
		GameObject go = new GameObject(TileName(nMask, bWater, nTransitionMask != 0));
		go.layer = CollisionLayers.k_nTile;
		BoxCollider box = go.AddComponent<BoxCollider>();
		box.size = new Vector3(k_fTileSize, 20f, k_fTileSize);
		box.isTrigger = true;
		Art(go, new Vector3(k_fTileSize, 1f, k_fTileSize));

		TrackTile tile = go.AddComponent<TrackTile>();
		tile.m_nIndex = nIndex;
		tile.m_sTileSetID = sSet;
		tile.m_eType = eType;
		tile.m_fWidth = tile.m_fHeight = k_fTileSize;
		tile.m_bTransition = nTransitionMask != 0;
		tile.m_nTransitionMask = nTransitionMask;
		tile.m_nAnchorMask = nMask;
		tile.m_nXCells = tile.m_nZCells = 1;
		tile.m_fCellXSize = tile.m_fCellZSize = k_fTileSize;

		// One anchor, road section and exit slot a side, in anchor order, then the centre junction.
		int nAnchors = 0;
		tile.m_anchors = new AnchorGizmo[TrackTile.k_nMaxAnchors];
		tile.m_nExitJunctionOffsets = new int[TrackTile.k_nMaxAnchors + 1];
		tile.m_nExitSectionOffsets = new int[TrackTile.k_nMaxAnchors + 1];
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			tile.m_nExitJunctionOffsets[a] = tile.m_nExitSectionOffsets[a] = nAnchors;
			if ((nMask & (1 << a)) != 0)
			{
				nAnchors++;
			}
		}
		tile.m_nExitJunctionOffsets[TrackTile.k_nMaxAnchors] = tile.m_nExitSectionOffsets[TrackTile.k_nMaxAnchors] = nAnchors;
		tile.m_nNumAnchors = nAnchors;
		tile.m_roadSections = new RoadAISection[nAnchors];
		tile.m_roadJunctions = new RoadAIJunction[nAnchors + 1];
		tile.m_nNumStaticJunctions = 1;

		RoadAIJunction centre = Add<RoadAIJunction>(go, "Junction");
		centre.GetComponent<BoxCollider>().size = new Vector3(k_fRoadWidth, 2f, k_fRoadWidth);
		centre.m_tile = tile;
		centre.m_nIndex = nAnchors;
		centre.m_linkedRoadSections = tile.m_roadSections;
		centre.m_bLinkedRoadEnds = new bool[nAnchors];
		centre.m_nJunctionRouteIndex = new int[nAnchors + 1];
		centre.m_fJunctionRouteDistances = new float[nAnchors + 1];
		centre.m_nJunctionRouteIndex[nAnchors] = -1;
		centre.m_bHasTrafficLights = nAnchors > 2;
		tile.m_roadJunctions[nAnchors] = centre;

		GameObject[] ground = new GameObject[nAnchors + 1];
		int nGround = 0;
		for (int a = 0, n = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			if ((nMask & (1 << a)) == 0)
			{
				continue;
			}
			Vector3 vDir = k_vAnchorDir[a];
			AnchorGizmo anchor = tile.m_anchors[a] = Add<AnchorGizmo>(go, k_sAnchorName[a] + "Anchor");
			anchor.transform.localPosition = vDir * (k_fTileSize * 0.5f);
			anchor.m_bTransition = (nTransitionMask & (1 << a)) != 0;
			anchor.m_blockerPositions = new Vector3[] { Vector3.zero };
			anchor.m_blockerRotations = new Quaternion[] { Quaternion.LookRotation(vDir) };
			anchor.m_blockers = new GameObject[1];

			// The section runs from the anchor to the centre junction's box: its positive end is the
			// centre junction and its negative end waits for the exit junction that joins the next
			// tile. No traffic drives on water.
			RoadAISection section = tile.m_roadSections[n] = Add<RoadAISection>(go, k_sAnchorName[a] + "Road");
			section.transform.localPosition = vDir * ((k_fTileSize + k_fRoadWidth) * 0.25f);
			section.transform.localRotation = Quaternion.LookRotation(-vDir);
			BoxCollider road = section.gameObject.AddComponent<BoxCollider>();
			road.size = new Vector3(k_fRoadWidth, 2f, (k_fTileSize - k_fRoadWidth) * 0.5f);
			section.m_nTrafficGenDensity = bWater && !anchor.m_bTransition ? 0 : -1;
			section.CalcDimensions();
			road.isTrigger = true;
			section.gameObject.AddComponent<MeshRenderer>();
			section.CalcDimensions();
			section.m_tile = tile;
			section.m_exitType = (TrackTile.EAnchorType)a;
			section.m_nIndex = n;
			section.m_exitID = 1;
			section.m_positiveEndJunctions = new RoadAIJunction[] { centre };
			section.m_negativeEndJunctions = new RoadAIJunction[1];
			centre.m_bLinkedRoadEnds[n] = true;
			centre.m_nJunctionRouteIndex[n] = n;
			centre.m_fJunctionRouteDistances[n] = k_fTileSize * 0.5f;

			// Ground from the centre to the edge on land: a lake is water, a shore has land on its
			// transition side only.
			if (!bWater || anchor.m_bTransition)
			{
				GameObject strip = ground[nGround++] = Node(go, k_sAnchorName[a] + "Ground");
				strip.layer = CollisionLayers.k_nCollision;
				strip.tag = GroundDetector.k_sCompletelyDrivableTag;
				strip.transform.localPosition = vDir * (k_fTileSize * 0.5f - 32.5f) + new Vector3(0f, -0.5f, 0f);
				BoxCollider stripBox = strip.AddComponent<BoxCollider>();
				stripBox.size = a == 0 || a == 3 ? new Vector3(k_fRoadWidth, 1f, 65f) : new Vector3(65f, 1f, k_fRoadWidth);
				stripBox.isTrigger = true;
			}

			AttackAISpawnPoint spawn = Add<AttackAISpawnPoint>(go, k_sAnchorName[a] + "SpawnPoint");
			spawn.transform.localPosition = vDir * (k_fTileSize * 0.4f) + Vector3.Cross(Vector3.up, vDir) * (k_fRoadWidth * 0.25f);
			spawn.transform.localRotation = Quaternion.LookRotation(-vDir);
			spawn.m_isOnLand = !bWater || anchor.m_bTransition;
			n++;
		}
		tile.m_collision = new GameObject[nGround];
		Array.Copy(ground, tile.m_collision, nGround);
		tile.m_nNumGroundCollisions = nGround;
		tile.m_attackAISpawnPoints = go.GetComponentsInChildren<AttackAISpawnPoint>(true);

		if (bWater)
		{
			GameObject water = Node(go, "Water");
			water.layer = CollisionLayers.k_nWaterObstacle;
			water.transform.localPosition = new Vector3(0f, k_fWaterHeight - 5f, 0f);
			BoxCollider waterBox = water.AddComponent<BoxCollider>();
			waterBox.size = new Vector3(k_fTileSize, 10f, k_fTileSize);
			waterBox.isTrigger = true;
			water.AddComponent<WaterSplashController>().m_fWaterHeight = k_fWaterHeight;
		}

		// Straight land roads take roadblocks and spike strips; bends shift the camera; shores have
		// a boat waiting at the water's edge and crossroads a bonus drop.
		bool bStraight = nMask == 9 || nMask == 6;
		Quaternion qAlong = Quaternion.LookRotation(nMask == 6 ? Vector3.right : Vector3.forward);
		tile.m_roadblockPoints = new RoadblockPoint[0];
		tile.m_spikeStripPoints = new SpikeStripPoint[0];
		if (bStraight && !bWater)
		{
			RoadblockPoint roadblock = Add<RoadblockPoint>(go, "RoadblockPoint");
			roadblock.transform.localRotation = qAlong;
			roadblock.m_roadblockBarrierPoint = Node(roadblock.gameObject, "BarrierPoint");
			roadblock.m_roadblockVehiclePoints = new GameObject[] { Node(roadblock.gameObject, "VehiclePointLeft"), Node(roadblock.gameObject, "VehiclePointRight") };
			roadblock.m_roadblockVehiclePoints[0].transform.localPosition = new Vector3(-8f, 0f, 4f);
			roadblock.m_roadblockVehiclePoints[1].transform.localPosition = new Vector3(8f, 0f, 4f);
			roadblock.m_noTrafficTrigger = Node(roadblock.gameObject, "NoTrafficTrigger");
			BoxCollider noTraffic = roadblock.m_noTrafficTrigger.AddComponent<BoxCollider>();
			noTraffic.size = new Vector3(k_fRoadWidth, 10f, 40f);
			noTraffic.isTrigger = true;
			roadblock.m_noTrafficTrigger.SetActive(false);
			tile.m_roadblockPoints = new RoadblockPoint[] { roadblock };
			SpikeStripPoint spikes = Add<SpikeStripPoint>(go, "SpikeStripPoint");
			spikes.transform.localRotation = qAlong * Quaternion.Euler(0f, 90f, 0f);
			spikes.transform.localPosition = qAlong * new Vector3(0f, 0f, -25f);
			tile.m_spikeStripPoints = new SpikeStripPoint[] { spikes };
		}
		if (nAnchors == 2 && !bStraight)
		{
			Add<CameraOffsetMarker>(go, "CameraOffsetMarker");
		}
		tile.m_vehicleSwapPoints = new VehicleSwapPoint[0];
		if (nTransitionMask != 0 || nAnchors == 4)
		{
			VehicleSwapPoint swap = Add<VehicleSwapPoint>(go, "VehicleSwapPoint");
			swap.transform.localRotation = qAlong;
			swap.m_eVehicleType = nTransitionMask != 0 ? VehicleSwapManager.EVehicleType.k_eBoat : VehicleSwapManager.EVehicleType.k_eBonus;
			tile.m_vehicleSwapPoints = new VehicleSwapPoint[] { swap };
		}

		TileCell cell = Add<TileCell>(go, "TileCell");
		cell.m_tile = tile;
		BoxCollider cellBox = cell.gameObject.AddComponent<BoxCollider>();
		cellBox.size = box.size;
		cellBox.isTrigger = true;
		TileProps(tile);
		tile.m_introCutscenes = new Cutscene[0];
		tile.m_splitters = new TileSplitter[] { Add<TileSplitter>(go, "SceneryPart") };
		tile.m_splitters[0].m_nIndex = 0;
		go.SetActive(false);

		TileWrapper wrapper = new GameObject("TileWrapper").AddComponent<TileWrapper>();
		wrapper.m_tile = tile;
		wrapper.m_nIndex = nIndex;
	}

	static string TileName(int nMask, bool bWater, bool bTransition)
	{
		if (bTransition)
		{
			return "Shore";
		}
		int nAnchors = (nMask & 1) + (nMask >> 1 & 1) + (nMask >> 2 & 1) + (nMask >> 3 & 1);
		string sShape = nAnchors == 4 ? "Crossroads" : nAnchors == 3 ? "Junction" : (nMask == 9 || nMask == 6) ? "Straight" : "Bend";
		return (bWater ? "Lake" : "Tile") + sShape;
	}

	// A blank renderer whose box is the given size, so that the camera can be said to see it.
	static void Art(GameObject go, Vector3 vSize)
	{
		go.AddComponent<MeshRenderer>();
		Mesh mesh = new Mesh();
		mesh.bounds = new Bounds(Vector3.zero, vSize);
		go.AddComponent<MeshFilter>().sharedMesh = mesh;
	}

	// The prop tree that the editor bakes into each tile: here a single leaf, the whole tile, holding
	// nProps props. Its fields are serialised private ones, set as the engine's loader sets them.
	static AABBTree PropTree(int nProps)
	{
		AABBTree tree = new AABBTree();
		Type nodeType = typeof(AABBTree).GetNestedType("Node", BindingFlags.NonPublic);
		object node = Activator.CreateInstance(nodeType);
		nodeType.GetField("m_max").SetValue(node, new Vector2(k_fTileSize, k_fTileSize));
		nodeType.GetField("m_child0").SetValue(node, -1);
		nodeType.GetField("m_child1").SetValue(node, -1);
		Array nodes = Array.CreateInstance(nodeType, 1);
		nodes.SetValue(node, 0);
		typeof(AABBTree).GetField("m_nodes", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tree, nodes);
		AABBTree.Data leaf = new AABBTree.Data { m_objectsCount = nProps };
		typeof(AABBTree).GetField("m_data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tree, new AABBTree.Data[] { leaf });
		return tree;
	}
}

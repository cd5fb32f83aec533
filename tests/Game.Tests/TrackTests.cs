// The level's track through the host's level and tile-set scenes: tile sets streamed in, tiles joined
// anchor to anchor ahead of the car and dropped behind it, blockers on the exits not taken, the swap
// to the lake's set through a shore, and a run that ends with the car falling off the road.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TrackTests
{
	// A run in the level as the front end's Play starts it; with the tutorial runs done it is the
	// escape run's quick start.
	static GameObject StartLevel(bool bTutorialRunsDone)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		// GameManager loads the tutorial flags from the save as it wakes; they are set after that.
		GameManager.Get.CurrentVehicle = 0;
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = bTutorialRunsDone;
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		return LevelManager.GetPlayer1();
	}

	// The car put on a tile, as driving there would: the randomiser sees it enter.
	static void Enter(TrackTile tile)
	{
		LevelManager.GetPlayer1().transform.position = tile.transform.position;
		UnityPlayer.Run(10);
		Assert.Same(tile, TileRandomiser.Get.CurrentTile);
	}

	static void Drive(int nFrames)
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(nFrames);
	}

	static List<TrackTile> PlacedTiles()
	{
		List<TrackTile> tiles = new List<TrackTile>();
		foreach (TileSet tileSet in TileSetStreamer.Get.TileSets)
		{
			if (tileSet != null)
			{
				foreach (TrackTile tile in tileSet.Tiles)
				{
					if (tile != null && tile.IsActive)
					{
						tiles.Add(tile);
					}
				}
			}
		}
		return tiles;
	}

	// Each placed tile's attached neighbours meet it anchor to anchor, and their roads share the
	// junction at that anchor.
	static void AssertJoined(TrackTile tile)
	{
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			TrackTile.EAnchorType exit = (TrackTile.EAnchorType)a;
			if (!tile.HasAnchor(exit) || !tile.HasAttachedTile(exit))
			{
				continue;
			}
			TrackTile other = tile.GetAttachedTile(exit);
			TrackTile.EAnchorType entry = TrackTile.OppositeAnchor(exit);
			Assert.Same(tile, other.GetAttachedTile(entry));
			Assert.True((tile.GetAnchorTransform(exit).position - other.GetAnchorTransform(entry).position).magnitude < 0.01f);
			RoadAIJunction junction = tile.GetExitJunction(exit);
			Assert.NotNull(junction);
			Assert.Same(junction, other.GetExitJunction(entry));
			Assert.Same(junction, tile.GetExitSection(exit).m_negativeEndJunctions[0]);
			Assert.Same(junction, other.GetExitSection(entry).m_negativeEndJunctions[0]);
		}
	}

	[Fact]
	public void TheTrackGrowsAheadOfADrivingCarAndDropsTheTilesBehindIt()
	{
		GameObject player = StartLevel(true);
		TileRandomiser randomiser = TileRandomiser.Get;
		Assert.False(TileSetStreamer.Get.TutorialMode);
		Assert.True(randomiser.IsInitialised);
		TrackTile startTile = randomiser.CurrentTile;
		Assert.True(startTile.TileCollider.bounds.Contains(player.transform.position));

		Drive(200);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		Assert.True(LevelManager.IsPlayer1Alive());
		Assert.True(player.transform.position.z > 150f);
		// The car is on the tile the randomiser calls current, which has every exit joined, and the
		// tiles behind it have gone: none is placed where it started.
		TrackTile current = randomiser.CurrentTile;
		Assert.NotSame(startTile, current);
		Assert.True(current.TileCollider.bounds.Contains(player.transform.position));
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			Assert.Equal(current.HasAnchor((TrackTile.EAnchorType)a), current.HasAttachedTile((TrackTile.EAnchorType)a));
		}
		List<TrackTile> placed = PlacedTiles();
		Assert.InRange(placed.Count, 2, 5);
		foreach (TrackTile tile in placed)
		{
			AssertJoined(tile);
			Assert.False(tile.TileCollider.bounds.Contains(Vector3.zero));
		}
	}

	[Fact]
	public void ARunEndsWhenTheCarFallsOffTheRoadAndItsRatingIsBanked()
	{
		GameObject player = StartLevel(true);
		Drive(30);
		// A checkpoint under the car scores it.
		LevelManager.Get.GetComponent<EscapeMode>().ForceCheckpoint(player.transform.position + player.transform.forward * 5f);
		UnityPlayer.Run(5);
		Assert.Equal(1000, LevelManager.GetTVRating());
		int nRuns = ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalRuns", 0);

		// Steering hard to the right leaves the road and the car drops.
		UnityPlayer.QueueTouch(0, 900f, 300f, TouchPhase.Moved);
		UnityPlayer.Run(150);
		CarPhysics carPhysics = player.GetComponent<CarPhysics>();
		Assert.False(carPhysics.IsAlive);
		Assert.True(carPhysics.FellToDeath);
		Assert.True(LevelManager.Get.IsGameOver());
		Assert.Equal(nRuns + 1, ZalnoviaSingleton<StatsManager>.Get.GetInt("TotalRuns", 0));
		// Whatever else the car hit on its way out counts too: a smash buck for every 10 points.
		int nRating = LevelManager.GetTVRating();
		Assert.True(nRating >= 1000);

		// The car upgrade's tutorial, whose upgrade the front end would give, is done.
		Tutorial.CompletedCarUpgradeTutorial = true;
		UnityPlayer.Run(200);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
		Assert.Equal(nRating / 10, ZalnoviaStore.Get.GetBalance("SmashBucks"));
	}

	[Fact]
	public void TheTutorialStartsOnItsOwnTilesWithTheExitsItDoesNotTakeBlocked()
	{
		StartLevel(false);
		// Once the tutorial's intro cutscene lets the car go, the tutorial is taken off so that the
		// car goes where it is put.
		UnityPlayer.Run(150);
		Object.DestroyImmediate(LevelManager.Tutorial);
		TileSetStreamer streamer = TileSetStreamer.Get;
		Assert.True(streamer.TutorialMode);
		TileSet landSet = streamer.TileSets[0];
		Assert.Equal(Scenes.k_sLandSet, landSet.ID);
		// The tutorial path loads its four tiles of set 0 first, then the rest.
		foreach (int nTile in new[] { 0, 8, 1, 11 })
		{
			Assert.True(landSet.IsTileLoaded(nTile));
		}

		// As the tutorial sets it: its tiles in order, the start tile blocked towards the next.
		TileRandomiser randomiser = TileRandomiser.Get;
		randomiser.Mode = TileRandomiser.EMode.k_eTutorial;
		randomiser.SetTutorialTiles(new int[] { 1, 0, 8, 11 }, false);
		UnityPlayer.Run(1);
		TrackTile start = randomiser.CurrentTile;
		Assert.Same(landSet.Tiles[1], start);
		Assert.Same(landSet.Tiles[0], start.GetAttachedTile(TrackTile.EAnchorType.k_eNorth));
		Assert.True(start.HasBlockers(TrackTile.EAnchorType.k_eNorth));
		Transform anchor = start.GetAnchorTransform(TrackTile.EAnchorType.k_eNorth);
		Blocker blocker = anchor.GetComponentInChildren<Blocker>();
		Assert.True(blocker.gameObject.activeInHierarchy);
		Assert.Equal(anchor.position, blocker.transform.position);

		// Entering the next tile drops the start tile, whose blocker goes back, and joins the tiles
		// either side of it in the list's order.
		Enter(landSet.Tiles[0]);
		Assert.False(start.HasBlockers(TrackTile.EAnchorType.k_eNorth));
		Assert.False(blocker.gameObject.activeSelf);
		TrackTile next = landSet.Tiles[0].GetAttachedTile(TrackTile.EAnchorType.k_eSouth);
		Assert.Same(landSet.Tiles[8], next);
		// The exit towards the list's last tile is blocked.
		Enter(next);
		Assert.Same(landSet.Tiles[11], next.GetAttachedTile(TrackTile.EAnchorType.k_eSouth));
		Assert.True(next.HasBlockers(TrackTile.EAnchorType.k_eSouth));
		Assert.False(next.HasBlockers(TrackTile.EAnchorType.k_eNorth));

		// From the list's last tile, stepping back counts back to the tile before it.
		Enter(landSet.Tiles[11]);
		Enter(next);
		Assert.Same(landSet.Tiles[0], next.GetAttachedTile(TrackTile.EAnchorType.k_eNorth));
	}

	[Fact]
	public void AShoreLeadsFromTheLandSetIntoTheLakesSet()
	{
		StartLevel(true);
		TileSetStreamer streamer = TileSetStreamer.Get;
		TileRandomiser randomiser = TileRandomiser.Get;
		// Once the land set is in, the streamer brings the lake's set in beside it.
		UnityPlayer.Run(60);
		Assert.Equal(2, streamer.NumTileSetsLoaded);
		Assert.Equal(Scenes.k_sLakeSet, streamer.TileSets[1].ID);
		Assert.Equal(1, streamer.TileSets[1].SourceIndex);

		// Entering tile after tile, a shore is joined once the countdown to a transition runs out.
		TrackTile shore = null;
		for (int i = 0; i < 12 && shore == null; i++)
		{
			TrackTile current = randomiser.CurrentTile;
			for (int a = 0; a < TrackTile.k_nMaxAnchors && shore == null; a++)
			{
				TrackTile next = current.GetAttachedTile((TrackTile.EAnchorType)a);
				if (next != null && next != randomiser.PreviousTile)
				{
					Enter(next);
					if (next.IsTransition)
						shore = next;
					break;
				}
			}
		}
		Assert.NotNull(shore);
		Assert.Same(streamer.TileSets[1], shore.TileSet);
		AssertJoined(shore);

		// Past the shore the track is the lake's: water tiles joined to water tiles.
		TrackTile.EAnchorType landSide = shore.EntryAnchor;
		TrackTile lake = shore.GetAttachedTile(TrackTile.OppositeAnchor(landSide));
		Assert.Equal(TrackTile.ETileType.k_eWater, lake.Type);
		Assert.False(lake.IsTransition);
		Enter(lake);
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			TrackTile next = lake.GetAttachedTile((TrackTile.EAnchorType)a);
			if (next != null && next != shore)
			{
				Assert.Same(streamer.TileSets[1], next.TileSet);
			}
		}
	}
}

// Traffic through the host's level and tile-set scenes: cars from the tile set's pool spawned on the
// road sections the player's approach reaches, driven along their lanes by TrafficAI, waiting at a
// junction's lights and taking its least busy road, on the manager's side of the road, back in the
// pool when their tile goes, and scoring when the player hits one.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class TrafficTests
{
	static GameObject StartLevel()
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		GameManager.Get.CurrentVehicle = 0;
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		return LevelManager.GetPlayer1();
	}

	static void Drive(int nFrames)
	{
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(nFrames);
	}

	static TileSet LandSet { get { return TileSetStreamer.Get.TileSets[0]; } }

	static RoadAISection SectionAt(TrackTile tile, Vector3 vPos)
	{
		foreach (RoadAISection section in tile.RoadSections)
		{
			if (section.collider.bounds.Contains(vPos))
			{
				return section;
			}
		}
		return null;
	}

	// Across the section: the car's offset from its middle line, to the right.
	static float Across(RoadAISection section, Transform car)
	{
		return Vector3.Dot(car.position - section.transform.position, section.GetRightNormal());
	}

	// An unplaced tile of the land set put beside the start tile (near enough to the car for its
	// traffic to live, with no traffic of its own), its traffic driven as on an approached tile.
	static TrackTile JunctionTile(int nIndex)
	{
		RunUntil(() => LandSet.IsTileLoaded(nIndex));
		TrackTile tile = LandSet.Tiles[nIndex];
		tile.transform.position = new Vector3(120f, 0f, -20f);
		tile.TrafficEnabled = false;
		tile.gameObject.SetActive(true);
		tile.OnApproachEnter();
		return tile;
	}

	static void RunUntil(System.Func<bool> done)
	{
		for (int i = 0; i < 1000 && !done(); i++)
		{
			UnityPlayer.Run(1);
		}
		Assert.True(done());
	}

	[Fact]
	public void TrafficSpawnsOnAPlacedTileAndDrivesAlongItsLane()
	{
		StartLevel();
		Drive(5);
		TrackTile tile = TileRandomiser.Get.CurrentTile;
		// The car with the longest way ahead of it on its section.
		TrafficAI car = null;
		float fRoom = 0f;
		foreach (TrafficAI traffic in tile.TrafficList)
		{
			RoadAISection on = SectionAt(tile, traffic.transform.position);
			float fAlong = Vector3.Dot(traffic.transform.position - on.transform.position, traffic.transform.forward);
			if (on.GetLength() * 0.5f - fAlong > fRoom)
			{
				car = traffic;
				fRoom = on.GetLength() * 0.5f - fAlong;
			}
		}
		Assert.True(fRoom > 15f);
		Assert.Contains(car.gameObject, LandSet.m_trafficPools[0].m_objects);
		Assert.True(car.gameObject.activeInHierarchy);

		// In a lane of the section it is on, heading along the road, and still in it further on.
		RoadAISection section = SectionAt(tile, car.transform.position);
		Assert.NotNull(section);
		float fAcross = Across(section, car.transform);
		Assert.Equal(3.75f, Mathf.Abs(Mathf.Abs(fAcross) - 7.5f), 2);
		Vector3 vStart = car.transform.position;
		Assert.Equal(1f, Mathf.Abs(Vector3.Dot(car.transform.forward, section.GetForwardNormal())), 3);
		UnityPlayer.Run(90);
		Vector3 vMoved = car.transform.position - vStart;
		Assert.True(Vector3.Dot(vMoved, car.transform.forward) > 5f);
		Assert.Equal(fAcross, Across(section, car.transform), 2);
	}

	[Fact]
	public void AtAJunctionCarsWaitForTheirLightThenTakeTheLeastBusyRoad()
	{
		StartLevel();
		TrackTile crossroads = JunctionTile(10);
		RoadAISection north = crossroads.m_roadSections[0], east = crossroads.m_roadSections[1], west = crossroads.m_roadSections[2], south = crossroads.m_roadSections[3];
		// The lights give each road of the junction its turn; the south road's is the fourth.
		System.Func<int> light = () => (int)(Time.time / TrafficManager.Get.m_fTrafficLightWaitTime) % 4;
		RunUntil(() => light() == 0);
		north.AddTrafficVehicle(null, false);
		north.AddTrafficVehicle(null, false);
		east.AddTrafficVehicle(null, true);

		// A car at the end of the south road, in its right-hand lane towards the junction, stops
		// there while its light is red.
		Vector3 vEnd = south.transform.position + south.GetForwardNormal() * (south.GetLength() * 0.5f + 0.5f);
		GameObject car = south.GenerateVehicle(LandSet.TrafficFactory, 0, vEnd, 2, 1f);
		UnityPlayer.Run(5);
		Vector3 vStopped = car.transform.position;
		while (light() != 3)
		{
			UnityPlayer.Run(1);
			Assert.Equal(vStopped, car.transform.position);
		}

		// On green it turns into the road with the fewest cars stopped, then the fewest cars: west,
		// heading away from the junction on its right-hand side.
		RunUntil(() => SectionAt(crossroads, car.transform.position) == west);
		UnityPlayer.Run(30);
		Assert.Same(west, SectionAt(crossroads, car.transform.position));
		Assert.True(Vector3.Dot(car.transform.forward, -west.GetForwardNormal()) > 0.95f);
		Assert.True(Vector3.Dot(car.transform.position - west.transform.position, car.transform.right) > 0f);
	}

	[Fact]
	public void CarsKeepToTheManagersSideOfTheRoad()
	{
		StartLevel();
		TrackTile crossroads = JunctionTile(10);
		foreach (TrafficManager.EDriveSide eSide in new[] { TrafficManager.EDriveSide.k_eRightHandDrive, TrafficManager.EDriveSide.k_eLeftHandDrive })
		{
			TrafficManager.Get.m_eDriveSide = eSide;
			float fSide = eSide == TrafficManager.EDriveSide.k_eRightHandDrive ? 1f : -1f;
			foreach (RoadAISection section in crossroads.RoadSections)
			{
				section.GenerateTraffic();
			}
			List<TrafficAI> traffic = new List<TrafficAI>(crossroads.TrafficList);
			Assert.Equal(4, traffic.Count);
			for (int i = 0; i < 2; i++)
			{
				foreach (TrafficAI car in traffic)
				{
					RoadAISection section = SectionAt(crossroads, car.transform.position);
					if (section != null)
					{
						Assert.True(Vector3.Dot(car.transform.position - section.transform.position, car.transform.right) * fSide > 1f);
					}
				}
				UnityPlayer.Run(60);
			}
			// The tile going takes its traffic with it.
			crossroads.gameObject.SetActive(false);
			crossroads.gameObject.SetActive(true);
		}
	}

	[Fact]
	public void TrafficGoesBackToItsPoolWhenItsTileGoes()
	{
		GameObject player = StartLevel();
		Drive(5);
		TrackTile start = TileRandomiser.Get.CurrentTile;
		TrackTile next = start.GetAttachedTile(TrackTile.EAnchorType.k_eNorth);
		player.transform.position = next.transform.position;
		UnityPlayer.Run(10);
		List<TrafficAI> onStart = new List<TrafficAI>(start.TrafficList);
		Assert.NotEmpty(onStart);

		// Into the tile after the next: the start tile, out of the car's approach, goes, with cars
		// on it not yet far enough from the car to go back for their distance.
		TrackTile.EAnchorType exit = TrackTile.EAnchorType.k_eNone;
		for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
		{
			if (next.HasAnchor((TrackTile.EAnchorType)a) && next.GetAttachedTile((TrackTile.EAnchorType)a) != start)
			{
				exit = (TrackTile.EAnchorType)a;
			}
		}
		player.transform.position = next.GetAttachedTile(exit).transform.position - TrackTile.AnchorDir(exit) * 24f;
		UnityPlayer.Run(1);
		Assert.False(start.gameObject.activeSelf);
		Assert.Contains(onStart, car => (car.transform.position - player.transform.position).magnitude < 150f);
		Assert.Empty(start.TrafficList);
		foreach (RoadAISection section in start.RoadSections)
		{
			Assert.Equal(0, section.GetTrafficCount());
			Assert.Equal(0, section.GetTrafficDisabledCount());
		}
		foreach (TrafficAI car in onStart)
		{
			Assert.False(car.gameObject.activeSelf);
		}
		// The factory hands them out again.
		HashSet<GameObject> created = new HashSet<GameObject>();
		for (GameObject car = LandSet.TrafficFactory.Create(0); car != null && created.Add(car); car = LandSet.TrafficFactory.Create(0))
		{
		}
		foreach (TrafficAI car in onStart)
		{
			Assert.Contains(car.gameObject, created);
		}
	}

	[Fact]
	public void HittingACarScoresAndWrecksIt()
	{
		GameObject player = StartLevel();
		Drive(30);
		TrafficAI car = null;
		foreach (TrafficAI traffic in TileRandomiser.Get.CurrentTile.TrafficList)
		{
			car = traffic;
		}
		Assert.NotNull(car);
		int nRating = LevelManager.GetTVRating();

		// The car driving north into it.
		player.transform.position = car.transform.position - Vector3.forward * 3f;
		UnityPlayer.Run(2);
		Assert.Equal(nRating + LevelManager.Get.m_nSourcePoints[(int)LevelManager.EPointsSource.k_eHitTrafficCar], LevelManager.GetTVRating());
		Assert.True(car.GetComponent<VehicleDamageController>().HitByPlayer);
		Assert.Equal(RigidbodyConstraints.None, car.rigidbody.constraints);
		Assert.Contains("Commentary/Smash", Fabric.EventManager.Instance.postedEvents);
	}
}

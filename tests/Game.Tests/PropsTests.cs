// Props, hedges and damage in the level as the host builds it: the tiles' props broken by a car
// strong enough and scoring (and hurting a car too weak), the hits reaching the HUD's damage bar
// until the car is wrecked, then the rules: props back to their pools as tiles go, a broken prop's
// pieces, debris and icon, hedges flattened where the car went, and a parked car that is hit.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class PropsTests
{
	// A run's quick start in the given vehicle, set going (no touch held).
	static GameObject StartLevel(int nVehicle)
	{
		UnityPlayer.Reset();
		Prefs.Get.Clear();
		GameManager.Get.CurrentVehicle = nVehicle;
		Tutorial.CompletedRun1 = Tutorial.CompletedRun2 = true;
		Scenes.Register();
		Application.LoadLevel("ForestMountainMaster");
		UnityPlayer.Run(15);
		UnityPlayer.Tap(480f, 60f);
		UnityPlayer.Run(3);
		Assert.Equal(LevelManager.ELevelState.k_ePlaying, LevelManager.State);
		return LevelManager.GetPlayer1();
	}

	static T PlacedProp<T>(TrackTile tile, string sName) where T : Component
	{
		foreach (GameObject prop in tile.m_props)
		{
			if (prop != null && prop.name.StartsWith(sName))
			{
				return prop.GetComponent<T>();
			}
		}
		return null;
	}

	// The car sent at the object from a few metres short of it, at a speed that hurts.
	static void Ram(GameObject car, Component target, Vector3 vDir)
	{
		car.transform.position = target.transform.position - vDir * 6f;
		car.transform.rotation = Quaternion.LookRotation(vDir);
		car.GetComponent<Rigidbody>().velocity = vDir * 30f;
		UnityPlayer.Run(10);
	}

	// The hit-me icon LevelManager has handed out that stands over the prop, if any.
	static GameObject IconOver(Component prop)
	{
		foreach (GameObject icon in UnityPlayer.SceneObjects())
		{
			Vector3 vOffset = icon.transform.position - prop.transform.position;
			if (icon.name.StartsWith("HitMe") && icon.activeInHierarchy && Mathf.Abs(vOffset.x) + Mathf.Abs(vOffset.z) < 0.01f)
			{
				return icon;
			}
		}
		return null;
	}

	[Fact]
	public void APoleTooStrongForTheCarStaysWholeAndHurtsItAndAStrongerCarBreaksItAndScores()
	{
		// The sedan (strength 2) against a utility pole (4): the pole is held fast, shows the
		// hit-me-later icon, and the head-on hit costs the car a health chunk.
		GameObject car = StartLevel(0);
		PropDamageController pole = PlacedProp<PropDamageController>(TileRandomiser.Get.CurrentTile, "UtilityPole");
		Assert.True(pole.Unbreakable);
		Assert.StartsWith("HitMeLaterIcon", IconOver(pole).name);
		Ram(car, pole, Vector3.forward);
		Assert.False(pole.Broken);
		Assert.Equal(0, LevelManager.GetTVRating());
		Assert.Equal(75, car.GetComponent<CarPhysics>().GetHealth());

		// The monster truck (8) breaks it, scores its points and is not hurt.
		car = StartLevel(2);
		pole = PlacedProp<PropDamageController>(TileRandomiser.Get.CurrentTile, "UtilityPole");
		Assert.False(pole.Unbreakable);
		Assert.StartsWith("HitMeIcon", IconOver(pole).name);
		Ram(car, pole, Vector3.forward);
		Assert.True(pole.Broken);
		Assert.Equal(100, LevelManager.GetTVRating());
		Assert.Equal(100, car.GetComponent<CarPhysics>().GetHealth());
		Assert.Null(IconOver(pole));
	}

	[Fact]
	public void HitsFillTheDamageBarAndTheFourthWrecksTheCarAndEndsTheRun()
	{
		GameObject car = StartLevel(0);
		CarPhysics carPhysics = car.GetComponent<CarPhysics>();
		PropDamageController pole = PlacedProp<PropDamageController>(TileRandomiser.Get.CurrentTile, "UtilityPole");
		UISprite fill = UnityPlayer.FindObject("DamageBarFill").GetComponent<UISprite>();
		Assert.Equal(0f, fill.fillAmount);

		// A chunk a hit; the bar is full with one chunk left, and the engine smokes from half.
		float[] fFills = { 1f / 3f, 2f / 3f, 1f };
		for (int i = 0; i < 3; i++)
		{
			Ram(car, pole, Vector3.forward);
			UnityPlayer.Run(20);
			Assert.Equal(fFills[i], fill.fillAmount, 3);
			Assert.Equal(i > 0, CarEffect(car, "EngineSmoke").isPlaying);
		}
		Assert.True(carPhysics.IsAlive);
		Assert.False(CarEffect(car, "CarExplosion").isPlaying);

		Ram(car, pole, Vector3.forward);
		Assert.False(carPhysics.IsAlive);
		Assert.True(CarEffect(car, "CarExplosion").isPlaying);
		Assert.True(CarEffect(car, "EngineFire").isPlaying);
		Assert.Equal(LevelManager.ELevelState.k_eGameOver, LevelManager.State);
		UnityPlayer.Run(160);
		Assert.Equal("FrontEnd", Application.loadedLevelName);
	}

	static ParticleSystem CarEffect(GameObject car, string sEffect)
	{
		foreach (ParticleSystem particles in car.GetComponentsInChildren<ParticleSystem>())
		{
			if (particles.name.StartsWith(sEffect))
			{
				return particles;
			}
		}
		return null;
	}

	[Fact]
	public void PropsGoBackToTheirSetsPoolsWhenTheirTileGoesAndComeBackWholeOnAnother()
	{
		GameObject car = StartLevel(0);
		TrackTile start = TileRandomiser.Get.CurrentTile;
		List<GameObject> props = new List<GameObject>(start.m_props);
		Assert.All(props, prop => Assert.Same(start.m_propRoot.transform, prop.transform.parent));

		// A cone smashed, then up the road and off the tile.
		PropDamageController cone = props[0].GetComponent<PropDamageController>();
		Ram(car, cone, Vector3.forward);
		Assert.True(cone.Broken);
		car.transform.position = new Vector3(0f, 0f, 10f);
		UnityPlayer.QueueTouch(0, 480f, 60f, TouchPhase.Began);
		UnityPlayer.Run(200);
		Assert.False(start.IsActive);
		Assert.All(start.m_props, prop => Assert.Null(prop));

		// Each is back in its pool, or placed whole on a tile ahead at that tile's place for it: the
		// cones, freed last, are the first taken again.
		foreach (GameObject prop in props)
		{
			TrackTile tile = prop.GetComponentInParent<TrackTile>();
			if (tile == null)
			{
				Assert.False(prop.activeSelf);
				Assert.NotNull(prop.transform.parent.GetComponent<PropPool>());
				continue;
			}
			Assert.True(tile.IsActive);
			int nIndex = System.Array.IndexOf(tile.m_props, prop);
			Assert.Equal(tile.m_propRoot.transform.TransformPoint(tile.m_dynamicProps[nIndex].m_position), prop.transform.position);
		}
		Assert.NotNull(cone.GetComponentInParent<TrackTile>());
		Assert.False(cone.Broken);
		Assert.True(cone.transform.Find("Cone").gameObject.activeSelf);
		Assert.False(cone.transform.Find("ConePieces").gameObject.activeSelf);
	}

	[Fact]
	public void ABrokenPropShowsItsPiecesFlungPlaysItsDebrisDropsItsWireAndIsWholeWhenRestored()
	{
		GameObject car = StartLevel(2);
		TrackTile tile = TileRandomiser.Get.CurrentTile;
		PropDamageController pole = PlacedProp<PropDamageController>(tile, "UtilityPole");
		GameObject whole = pole.transform.Find("UtilityPole").gameObject;
		GameObject pieces = pole.transform.Find("UtilityPolePieces").gameObject;
		Renderer wire = tile.m_telegraphWires[0].renderer;
		Assert.True(whole.activeSelf);
		Assert.False(pieces.activeSelf);
		Assert.True(wire.enabled);

		Ram(car, pole, Vector3.forward);
		Assert.True(pole.Broken);
		Assert.False(whole.activeSelf);
		Assert.True(pieces.activeSelf);
		// Flung along the hit and knocked up.
		Rigidbody piecesBody = pieces.rigidbody;
		Assert.True(piecesBody.velocity.z > 0f);
		Assert.True(pieces.transform.position.y > pole.transform.position.y + 6f);
		Assert.False(wire.enabled);
		ParticleSystem debris = System.Array.Find(Object.FindObjectsOfType<ParticleSystem>(), p => p.name.StartsWith("PropDebris") && p.isPlaying);
		Assert.NotNull(debris);

		// Restored as a pool's prop is when it is placed again: whole, held fast, its wire up.
		GameObjectRestoreBehaviour.RestoreObjectState(pole.gameObject);
		UnityPlayer.Run(1);
		Assert.False(pole.Broken);
		Assert.True(whole.activeSelf);
		Assert.False(pieces.activeSelf);
		Assert.NotNull(pole.GetComponent<FixedJoint>());
		Assert.True(wire.enabled);
	}

	[Fact]
	public void DrivingThroughAHedgeFlattensItWhereTheCarWentShakesTheCameraAndKicksUpLeaves()
	{
		GameObject car = StartLevel(0);
		HedgeDamageController hedge = PlacedProp<HedgeDamageController>(TileRandomiser.Get.CurrentTile, "Hedge");
		HedgeListener leaves = car.GetComponent<HedgeListener>();
		Color32[] before = (Color32[])hedge.GetComponent<MeshFilter>().sharedMesh.colors32.Clone();

		// Into its near end, along it: in it, the leaves fly and the camera shakes.
		car.transform.position = hedge.transform.position - Vector3.forward * 13f;
		car.GetComponent<Rigidbody>().velocity = Vector3.forward * 10f;
		UnityPlayer.Run(12);
		Assert.True(leaves.EmitHedgeParticles);
		Assert.True(LevelManager.GetCameraShakePosition().Shaking);
		// Out to the side: the leaves stop.
		car.transform.position += Vector3.right * 5f;
		UnityPlayer.Run(2);
		Assert.False(leaves.EmitHedgeParticles);

		// Flattened (green past 215) at the end the car went through, standing at the other.
		Color32[] after = hedge.GetComponent<MeshFilter>().mesh.colors32;
		Assert.True(after[0].g > 215 && after[1].g > 215);
		Assert.Equal(before[before.Length - 1], after[after.Length - 1]);
		Assert.Equal(160, before[0].g);
	}

	[Fact]
	public void AParkedCarHitHardSmokesScoresOnceAndBlowsUp()
	{
		// Enter tiles until a bend, whose first arm has a car parked by it.
		GameObject car = StartLevel(0);
		TileRandomiser randomiser = TileRandomiser.Get;
		VehicleDamageController parked = null;
		for (int i = 0; i < 12 && parked == null; i++)
		{
			TrackTile current = randomiser.CurrentTile;
			for (int a = 0; a < TrackTile.k_nMaxAnchors; a++)
			{
				TrackTile next = current.GetAttachedTile((TrackTile.EAnchorType)a);
				if (next != null && next != randomiser.PreviousTile)
				{
					car.transform.position = next.transform.position;
					UnityPlayer.Run(10);
					parked = PlacedProp<VehicleDamageController>(next, "ParkedCar");
					break;
				}
			}
		}
		Assert.NotNull(parked);

		int nRating = LevelManager.GetTVRating();
		Ram(car, parked, parked.transform.forward);
		Assert.True(parked.HitByPlayer);
		Assert.Equal(nRating + 50, LevelManager.GetTVRating());
		Assert.True(LevelManager.GetCameraShakePosition().Shaking);
		Assert.NotNull(System.Array.Find(parked.GetComponentsInChildren<ParticleSystem>(), p => p.name.StartsWith("DamageSmokeHigh") && p.isPlaying));
		// The player's car is not hurt hitting it.
		Assert.Equal(100, car.GetComponent<CarPhysics>().GetHealth());

		Ram(car, parked, parked.transform.forward);
		Assert.Equal(nRating + 50, LevelManager.GetTVRating());
		UnityPlayer.Run(150);
		Assert.True(parked.Exploded);
	}
}

// The powers: the prefabs that the powerups load by name (the oil slicks and their effect, the sonic
// boom's effect, the sonic repulser), the powerup target and hit icons that LevelManager hands out,
// and what the player's car carries for its controls and powers. Art is blank.
using UnityEngine;

public static partial class Scenes
{
	static void RegisterPowers()
	{
		// The oil slick: a trigger on the layer and with the tag the attackers spin out on, growing
		// from a spot into a strip across the road (OilSlickController sizes it).
		UnityPlayer.RegisterResource("OilSlickA", () =>
		{
			GameObject slick = new GameObject("OilSlickA");
			slick.layer = CollisionLayers.k_nNonPlayerVehicles;
			slick.tag = "Oil Slick";
			CapsuleCollider trigger = slick.AddComponent<CapsuleCollider>();
			trigger.isTrigger = true;
			trigger.direction = 0;
			trigger.radius = 0.25f;
			trigger.height = 0.5f;
			slick.AddComponent<OilSlickController>();
			Art(slick, new Vector3(11.5f, 0.1f, 1.5f));
			return slick;
		});
		UnityPlayer.RegisterResource("OilSlick", () => Effect("OilSlick"));
		UnityPlayer.RegisterResource("SonicBoom", () => Effect("SonicBoom"));
		// The sonic repulser rides with the car: a trigger body on the powerups' layer.
		UnityPlayer.RegisterResource("SonicRepulser", () =>
		{
			GameObject repulser = new GameObject("SonicRepulser");
			repulser.layer = CollisionLayers.k_nDamageablesOnly;
			SphereCollider trigger = repulser.AddComponent<SphereCollider>();
			trigger.isTrigger = true;
			trigger.radius = 8f;
			Rigidbody body = repulser.AddComponent<Rigidbody>();
			body.isKinematic = true;
			body.useGravity = false;
			repulser.AddComponent<CarPowerupRepulser>();
			return repulser;
		});
	}

	// The icons over the powerups' targets: ready to pick, picked, and in range.
	static void PowerupIcons(LevelManager levelManager)
	{
		levelManager.m_powerupTargetReadyIconPrefab = Icon("PowerupTargetReadyIcon");
		levelManager.m_powerupTargetPickedIconPrefab = Icon("PowerupTargetPickedIcon");
		levelManager.m_powerupHitIconPrefab = Icon("PowerupHitIcon");
	}

	static GameObject Icon(string sName)
	{
		return UnityPlayer.BuildAsset(() =>
		{
			GameObject icon = new GameObject(sName);
			Art(icon, Vector3.one);
			return icon;
		});
	}

	// Every control ControlManager switches between (it brings the follow and joypad ones itself),
	// the powerup control that gives the car the vehicle's powers, and the ram's sound.
	static void PowersCar(GameObject car)
	{
		car.AddComponent<TouchDPadControl>();
		car.AddComponent<TouchSliderBarControl>();
		car.AddComponent<TouchDrawControl>();
		car.AddComponent<TouchPowerupControl>();
		car.GetComponent<CarSound>().m_ramClip = new AudioClip { name = "Ram" };
		car.GetComponent<TrajectoryPath>().m_fSteeringScale = 1f;
	}
}

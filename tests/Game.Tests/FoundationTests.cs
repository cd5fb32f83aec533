// Foundation: saved settings, and the first game classes run through the engine stand-in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Checks saved settings and the first game classes, with each test resetting UnityPlayer first
/// because the tests share engine state and the saved file; the assembly attribute turns off
/// parallel test runs. The tests cover saving to user.dat and reading it back, rejecting an altered
/// file, CircularQueue wrapping around its buffer, DampedSpring settling, ChildSetActiveRandomiser,
/// SmoothFollowTarget and HedgeListener.
/// </summary>
public class FoundationTests
{
	static string UserFile { get { return Path.Combine(Application.persistentDataPath, "user.dat"); } }

	[Fact]
	public void SavedSettingsAreWrittenToUserDatAndReadBack()
	{
		UnityPlayer.Reset();
		// The File.Exists check right after this shows that SetInt writes the file at once.
		ZalnoviaPlayerPrefs.SetInt("coins", 42);
		ZalnoviaPlayerPrefs.SetString("player", "Ann");
		Assert.True(File.Exists(UserFile));

		// Clearing before Load proves that the values come back from the file and not from memory.
		Prefs.Get.Clear();
		Prefs.Get.Load();
		Assert.Equal(42, ZalnoviaPlayerPrefs.GetInt("coins"));
		Assert.Equal("Ann", ZalnoviaPlayerPrefs.GetString("player"));
	}

	[Fact]
	public void SavedFileWithWrongCheckValueIsRejected()
	{
		UnityPlayer.Reset();
		ZalnoviaPlayerPrefs.SetInt("coins", 42);
		// Only the stored value is changed, so the check value no longer matches: Load drops every
		// entry, Count is 0, and GetInt returns the -1 default.
		File.WriteAllText(UserFile, File.ReadAllText(UserFile).Replace(",i42", ",i9999"));

		Prefs.Get.Load();
		Assert.Equal(0, Prefs.Get.Count);
		Assert.Equal(-1, ZalnoviaPlayerPrefs.GetInt("coins", -1));
	}

	[Fact]
	public void CircularQueueWrapsAroundItsBuffer()
	{
		UnityPlayer.Reset();
		// With capacity 3, after 1, 2 and 3 TryEnqueue returns false instead of throwing. Dequeue
		// frees a slot, 4 fills it, and ToArray lists front to back as 2, 3, 4.
		CircularQueue<int> queue = new CircularQueue<int>(3);
		queue.Enqueue(1);
		queue.Enqueue(2);
		queue.Enqueue(3);
		Assert.False(queue.TryEnqueue(9));
		Assert.Equal(1, queue.Dequeue());
		queue.Enqueue(4);

		Assert.True(queue.Full);
		Assert.Equal(new[] { 2, 3, 4 }, queue.ToArray());
		Assert.Contains(4, queue);
		Assert.Throws<InvalidOperationException>(() => queue.Enqueue(5));
	}

	[Fact]
	public void DampedSpringSettlesOnItsTarget()
	{
		UnityPlayer.Reset();
		// DampedSpring is reached by reflection through the assembly that holds CircularQueue.
		Type type = typeof(CircularQueue<>).Assembly.GetType("DampedSpring");
		object spring = Activator.CreateInstance(type, 0f, 10f, 4f, 0f, Mathf.Infinity, 1f);
		MethodInfo update = type.GetMethod("Update");
		float fValue = 0f;
		// 300 steps of 1/30 s simulate 10 s; no value may pass 10.001, and the last must equal 10
		// to two decimal places.
		for (int i = 0; i < 300; i++)
		{
			fValue = (float)update.Invoke(spring, new object[] { 1f / 30f });
			Assert.True(fValue <= 10.001f);   // critically damped: no overshoot
		}
		Assert.Equal(10f, fValue, 2);
	}

	[Fact]
	public void ChildSetActiveRandomiserKeepsOneChild()
	{
		UnityPlayer.Reset();
		GameObject root = null;
		UnityPlayer.Build(() =>
		{
			root = new GameObject("root");
			for (int i = 0; i < 3; i++) new GameObject("child" + i).transform.parent = root.transform;
			root.AddComponent<ChildSetActiveRandomiser>();
		});
		// By the time Build returns, the randomiser has left exactly one of the three children
		// active.
		Assert.Equal(1, root.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf));

		// Cloning mode: a clone of a random child is made while enabled and destroyed when disabled.
		GameObject cloner = null;
		UnityPlayer.Build(() =>
		{
			cloner = new GameObject("cloner");
			new GameObject("only").transform.parent = cloner.transform;
			cloner.AddComponent<ChildSetActiveRandomiser>().m_bCloneRandomChild = true;
		});
		// There are two children: the original plus its clone at index 1.
		Assert.Equal(2, cloner.transform.childCount);
		Transform clone = cloner.transform.GetChild(1);
		Assert.Equal("only(Clone)", clone.name);
		Assert.True(clone.gameObject.activeSelf);

		cloner.SetActive(false);
		// One step after deactivation lets the clone's destruction take effect, and the destroyed
		// clone then compares equal to null.
		UnityPlayer.Step();
		Assert.True(clone == null);
		Assert.Equal(1, cloner.transform.childCount);
	}

	[Fact]
	public void SmoothFollowTargetKeepsItsOffsetFromTheTarget()
	{
		UnityPlayer.Reset();
		GameObject target = new GameObject("target");
		target.transform.position = new Vector3(1f, 0f, 10f);
		target.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
		SmoothFollowTarget follow = null;
		UnityPlayer.Build(() =>
		{
			follow = new GameObject("camera").AddComponent<SmoothFollowTarget>();
			follow.m_vTargetPos = target.transform;
			follow.Offset = new Vector3(0f, 2f, 0f);
			follow.UseLookAt = false;
		});

		// Between the two steps the target moves from x 1 to x 5. The follower ends exactly at
		// target plus offset, (5, 2, 10), and with UseLookAt off it takes the target's 90° yaw.
		UnityPlayer.Step();
		target.transform.position = new Vector3(5f, 0f, 10f);
		UnityPlayer.Step();
		Assert.Equal(new Vector3(5f, 2f, 10f), follow.transform.position);
		Assert.Equal(90f, follow.transform.eulerAngles.y, 3);
	}

	[Fact]
	public void HedgeListenerReplaysItsEffectOnceItHasEnded()
	{
		UnityPlayer.Reset();
		HedgeListener listener = null;
		UnityPlayer.Build(() =>
		{
			listener = new GameObject("car").AddComponent<HedgeListener>();
			listener.m_oParticlesToPlay = new GameObject[] { UnityPlayer.BuildAsset(() =>
			{
				ParticleSystem leaves = new GameObject("Leaves").AddComponent<ParticleSystem>();
				leaves.loop = false;
				// Duration and start lifetime are both 0.5 s, which makes the one-second effect.
				// It does not loop, so isPlaying at the end shows it was played again.
				leaves.duration = leaves.startLifetime = 0.5f;
				return leaves.gameObject;
			}) };
		});
		// This is set only after Build, so emitting begins with the frames run below.
		listener.EmitHedgeParticles = true;

		UnityPlayer.Run(90);	// three seconds in the hedge: the one-second effect has ended and been played again
		Assert.True(listener.GetComponentInChildren<ParticleSystem>().isPlaying);
	}
}

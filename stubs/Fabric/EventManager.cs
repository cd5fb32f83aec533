// Stand-in for Fabric (audio middleware): EventManager, which takes the named audio events the game
// posts. No sound: each event is recorded in postedEvents and logged.
using System.Collections.Generic;
using UnityEngine;

namespace Fabric
{
	public class EventManager : MonoBehaviour
	{
		public static EventManager Instance { get; private set; }

		public readonly List<string> postedEvents = new List<string>();

		void Awake()
		{
			Instance = this;
		}

		public bool PostEvent(string sEventName, GameObject parent)
		{
			postedEvents.Add(sEventName);
			Debug.Log("Fabric event: " + sEventName + (parent != null ? " on " + parent.name : ""));
			return true;
		}
	}
}

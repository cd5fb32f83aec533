// Stand-in for Fabric (audio middleware): FabricManager, the component of the "Audio" prefab whose
// presence says Fabric is initialised.
using UnityEngine;

namespace Fabric
{
	public class FabricManager : MonoBehaviour
	{
		public static FabricManager Instance { get; private set; }

		public static bool IsInitialised()
		{
			return Instance != null;
		}

		void Awake()
		{
			Instance = this;
		}
	}
}

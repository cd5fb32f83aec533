using UnityEngine;

//Subscribe to our VehicleFinished passed event in order to track and set the position of our finishing vehicles.

public class FinishLine : MonoBehaviour
{
	public event System.EventHandler<FinishEventArgs> VehicleFinished;

	public class FinishEventArgs : System.EventArgs
	{
		private Collider m_collider;

		public FinishEventArgs(Collider coll) : base()
		{
			m_collider = coll;
		}
		public Collider Collider{ get{ return m_collider; } }
	}

	//---------------------------------------------------
	// MonoBehaviour Funcs

	void OnTriggerEnter(Collider coll)
	{
		if(VehicleFinished != null)
		{
			VehicleFinished(this, new FinishEventArgs(coll));
		}
	}
}

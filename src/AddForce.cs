using UnityEngine;

public class AddForce : MonoBehaviour 
{
	public Vector3 ForceVector = Vector3.zero;
	public bool UseSmoothing = true;
	
	// Use this for initialization
	void Start () 
	{
		// Set up the position vectors (do it now rather than initialising in C#,
		// so we make sure to pick up the position reset by the level manager
		SecondLastFrame = rigidbody.position;
		LastFrame = rigidbody.position;
		ThisFrame = rigidbody.position;
		AveragedPosition = rigidbody.position; // just in case we use this...
		Vector3 f = ForceVector;
		rigidbody.AddForce(f, ForceMode.Impulse);
	}
	
	void LateUpdate()
	{
		if (UseSmoothing)
		{
			ThisFrame = rigidbody.position;
			AveragedPosition = (SecondLastFrame + LastFrame + ThisFrame)/3;
			rigidbody.MovePosition(AveragedPosition);
			SecondLastFrame = LastFrame;
			LastFrame = ThisFrame;
		}		
	}

	Vector3 SecondLastFrame;
	Vector3 LastFrame;
	Vector3 ThisFrame;
	Vector3 AveragedPosition;
}

/*
 * Holds a jointed part in a closed, kinematic pose until breaking is enabled, then lets physics
 * swing it and break it off, and can rebuild it afterwards. Awake records the joint, hinge and
 * transform settings and scales the body mass by m_fMassScale. EnableBreak swaps between the
 * closed and physical states, OnJointBreak detaches the part and starts a timeout after which
 * Update deactivates it, and Reset recreates a missing joint and restores the saved state.
 * SetObjectActive hides or shows the renderers while keeping the requested break state.
 */
using UnityEngine;

public class JointController : MonoBehaviour
{
	public bool m_bBreakEnabled = false;
	private FlashController m_flashController;
	private Renderer[] m_renderers;

	//Joint codes
	private Joint m_joint;
	private System.Type m_originalJointType;
	private HingeJoint m_hingeJoint;
	private float m_fDeactivateTimer;

	private bool m_bOriginalBreakEnabled;
	private Transform m_tOriginalParent;
	private Vector3 m_vClosedLocalPos;
	private Quaternion m_qClosedLocalRot;
	private Rigidbody m_connectedRigidbody;
	private Vector3 m_vOriginalAxis;
	private Vector3 m_vOriginalAnchor;
	private float m_fOriginalBreakTorque;
	
	private bool m_bIsAHinge = false;
	private JointMotor m_originalMotor;
	private JointLimits m_originalLimits;
	private JointSpring m_originalSpring;
	private bool m_bOriginalUseMotor;
	private bool m_bOriginalUseLimits;
	private bool m_bOriginalUseSpring;
	
	public int m_nHealthToEnableBreak = 100;
	public float m_fDisappearTimeout = 10.0f;
	
	private const float m_fMassScale = 0.01f;
	private bool m_bObjectActive = true;

	private float m_fRigidbodyMass = 1.0f;
	private float m_fOriginalBreakForce = 60.0f;

	void Awake()
	{
		m_flashController = GetComponent<FlashController>();
		m_renderers = GetComponentsInChildren<Renderer>();

		//Joint codes
		m_joint = GetComponent<Joint>();

		if (m_joint == null)
			return;

		m_originalJointType = m_joint.GetType();
		m_hingeJoint = GetComponent<HingeJoint>();
		m_fRigidbodyMass = rigidbody.mass;
		m_tOriginalParent = transform.parent;
		m_vClosedLocalPos = transform.localPosition;
		m_qClosedLocalRot = transform.localRotation;
		m_connectedRigidbody = m_joint.connectedBody;
		m_vOriginalAxis = m_joint.axis;
		m_vOriginalAnchor = m_joint.anchor;
		m_fOriginalBreakForce = m_joint.breakForce;
		m_fOriginalBreakTorque = m_joint.breakTorque;

		if (m_hingeJoint != null)
		{
			m_bIsAHinge = true;
			m_originalMotor = m_hingeJoint.motor;
			m_originalLimits = m_hingeJoint.limits;
			m_originalSpring = m_hingeJoint.spring;
			m_bOriginalUseMotor = m_hingeJoint.useMotor;
			m_bOriginalUseLimits = m_hingeJoint.useLimits;
			m_bOriginalUseSpring = m_hingeJoint.useSpring;
		}
		
		// Mass is cut to 1% while attached, e.g. 50 becomes 0.5; OnJointBreak restores the full
		// value and Reset cuts it again.
		rigidbody.mass = m_fRigidbodyMass * m_fMassScale;
		SetIgnoreCollisionWithConnectedColliders(true);

		m_bOriginalBreakEnabled = m_bBreakEnabled;
		EnableBreak(m_bBreakEnabled, false);
	}

	void Update()
	{
		if (m_fDeactivateTimer > 0f && Time.time > m_fDeactivateTimer)
		{
			gameObject.SetActive(false);
		}
	}

	void OnJointBreak(float fBreakForce)
	{
		// This must run before connectedBody is cleared, because the chain walk starts from it.
		SetIgnoreCollisionWithConnectedColliders(false);

		//Disable joint and parent it to the world.
		m_joint.connectedBody = null;
		transform.parent = null;
		rigidbody.mass = m_fRigidbodyMass;

		//Now set up the deactivate timer.
		m_fDeactivateTimer = Time.time + m_fDisappearTimeout;

		if (m_flashController != null)
			m_flashController.IsEnabled = false;
	}

	//Joint helpers
	/////////////////////////////////////////////////////////
	public void EnableBreak(bool bEnableBreak = true, bool bImmediateBreak = false)
	{
		if (m_joint == null)
			return;

		m_bBreakEnabled = bEnableBreak;

		if (m_bBreakEnabled)
		{
			// Break force is scaled like the mass, so the default 60 becomes 0.6.
			m_joint.breakForce = m_fOriginalBreakForce * m_fMassScale;
			
			if (m_hingeJoint != null)
				m_hingeJoint.useSpring = false;
			
			collider.enabled = true;
			rigidbody.isKinematic = false;
			rigidbody.detectCollisions = true;
			m_joint.connectedBody = m_connectedRigidbody;
			SetIgnoreCollisionWithConnectedColliders(true);

			// A direct call detaches the part at once instead of waiting for physics to break the
			// joint.
			if (bImmediateBreak)
				OnJointBreak(0f);
		}
		else
		{
			//Set original transform.
			transform.localPosition = m_vClosedLocalPos;
			transform.localRotation = m_qClosedLocalRot;

			m_joint.breakForce = Mathf.Infinity;

			
			if (m_hingeJoint != null)
				m_hingeJoint.useSpring = true;
		
			collider.enabled = false;
			rigidbody.isKinematic = true;
			rigidbody.detectCollisions = false;
			m_joint.connectedBody = null;
		}
	}
	
	public void Reset()
	{
		// Unity destroys a joint after it breaks, so a missing joint is rebuilt: a hinge gets its
		// saved motor, limits and spring, and any other type is added by its recorded type.
		if (m_joint == null)
		{
			if (m_bIsAHinge)
			{
				m_joint = m_hingeJoint = gameObject.AddComponent<HingeJoint>();
				m_hingeJoint.motor = m_originalMotor;
				m_hingeJoint.limits = m_originalLimits;
				m_hingeJoint.spring = m_originalSpring;
				m_hingeJoint.useMotor = m_bOriginalUseMotor;
				m_hingeJoint.useLimits = m_bOriginalUseLimits;
				m_hingeJoint.useSpring = m_bOriginalUseSpring;
			}
			else
			{
				m_joint = gameObject.AddComponent(m_originalJointType) as Joint;
			}

			m_joint.connectedBody = m_connectedRigidbody;
			m_joint.axis = m_vOriginalAxis;
			m_joint.anchor = m_vOriginalAnchor;
			m_joint.breakForce = m_fOriginalBreakForce;
			m_joint.breakTorque = m_fOriginalBreakTorque;
		}

		transform.parent = m_tOriginalParent;
		rigidbody.mass = m_fRigidbodyMass * m_fMassScale;
		
		EnableBreak(m_bOriginalBreakEnabled, false);
		
		if (m_flashController != null)
			m_flashController.IsEnabled = true;
		
		m_fDeactivateTimer = 0f;
		
		gameObject.SetActive(true);
		SetObjectActive(true);
	}
	
	private void SetIgnoreCollisionWithConnectedColliders(bool bIgnore)
	{
		// Walks the chain of connected bodies, following the first Joint on each object, and
		// toggles collision between this collider and each collider found.
		Rigidbody rb = m_joint.connectedBody;

		while (rb != null)
		{
			GameObject go = rb.gameObject;
			
			if (go.collider)
				Physics.IgnoreCollision(collider, go.collider, bIgnore);
			
			Joint connectedJoint = go.GetComponent<Joint>();
			
			if (connectedJoint)
				rb = connectedJoint.connectedBody;
			else
				rb = null;
		}
	}
	
	public void SetObjectActive(bool bActive)
	{
		// Once the disappear timeout has passed, the object is deactivated whatever bActive asks.
		if (m_fDeactivateTimer > 0f 
		&& Time.time > m_fDeactivateTimer)
		{
			gameObject.SetActive(false);
		}
		else
		{
			if (m_bObjectActive != bActive)
			{
				if (m_renderers != null)
				{
					int nRenders = m_renderers.Length;

					for (int i = 0; i < nRenders; i++)
					{
						Renderer r = m_renderers[i];

						if (r != null)
							r.enabled = bActive;
					}
				}

				if (bActive)
					EnableBreak(m_bBreakEnabled);
				else
				{
					// Hiding runs EnableBreak(false) but puts the flag back, so showing again
					// restores the earlier break state.
					bool bBreakEnabled = m_bBreakEnabled;
					EnableBreak(false);
					m_bBreakEnabled = bBreakEnabled;
				}

				m_bObjectActive = bActive;
			}
		}
	}
}

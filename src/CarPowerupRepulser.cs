/*
 * Passive powerup that pushes nearby rigidbodies away from itself while they touch its trigger,
 * both on entry and on every stay, and keeps its own transform unrotated.
 */
using UnityEngine;

public class CarPowerupRepulser : CarPowerupPassive
{
    public float m_fRepulseForceScale = 50.0f;

    // --------------------------------------------------------------------------------
    // Inherited from CarPowerupPassive.

    protected override string GetABTestNameString()
    {
        return "SonicRepulser";
    }

    protected override void DoUpdate()
    {
        base.DoUpdate();
        m_transform.rotation = Quaternion.identity;
    }
    
    // --------------------------------------------------------------------------------
    // Trigger detection methods.
    
    void OnTriggerEnter(Collider coll)
    {
        Repulse(coll);
    }

    void OnTriggerStay(Collider coll)
    {
        Repulse(coll);
    }

    void Repulse(Collider coll)
    {
        if (coll.gameObject.layer == 18)
        {
            return;
        }

        Rigidbody rb = coll.attachedRigidbody;
        if (rb != null)
        {
            Vector3 dir = (coll.transform.position - m_transform.position);
            // The push is horizontal only. A collider directly above or below gives a zero vector
            // after Normalize, so no force is applied.
            dir.y = 0.0f;
            dir.Normalize();

            // Scaling by mass gives every body the same acceleration; for example, mass 2 with
            // scale 50 gives a force of 100.
            rb.AddForce(dir * rb.mass * m_fRepulseForceScale);
        }
    }

    public Vector3 Velocity
    {
        get { return m_carPhysics.rigidbody.velocity; }
    }
}

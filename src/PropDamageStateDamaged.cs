/*
 * Marks a child piece that PropDamageController keeps hidden until the prop breaks; the two flags
 * decide whether it is ever shown.
 */
using UnityEngine;

public class PropDamageStateDamaged : MonoBehaviour
{
    public bool m_bUnhideOnLowPowerDevices = false;
    public bool m_bUnhideWhenDamaged = true;

    public bool UnhideWhenDamaged
    { get { return m_bUnhideWhenDamaged; } }

    public bool UnhideOnLowPowerDevices
    { get { return m_bUnhideOnLowPowerDevices; } }
}

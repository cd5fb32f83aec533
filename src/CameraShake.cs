/*
 * Pressing F starts iTween position and rotation shakes on this object in local space. Each shake
 * takes its amount and duration from the public fields, and both start again on every press.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public Vector3 vShakePositionAmount;
    public Vector3 vShakeRotationAmount;
    public float fShakePositionDuration;
    public float fShakeRotationDuration;

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.F))
        {
            iTween.ShakePosition(gameObject, iTween.Hash("amount", vShakePositionAmount, "islocal", true, "time", fShakePositionDuration));
            iTween.ShakeRotation(gameObject, iTween.Hash("amount", vShakeRotationAmount, "islocal", true, "time", fShakeRotationDuration));
        }
    }
}

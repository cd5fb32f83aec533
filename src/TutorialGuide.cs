/*
 * Moves a steering guide around the vehicle. While the primary mouse button is held, it projects
 * the pointer onto the vehicle's height and places a dot on a circle ahead of the vehicle in that
 * direction. It also places a target ring at a set angle and passes both angles to the guide
 * material as thresholds. Every frame, with or without input, it scrolls the material's main
 * texture.
 */
using UnityEngine;

public class TutorialGuide : MonoBehaviour
{
    public Material mGuideMaterial = null;
    public GameObject oTouchPoint = null;
    private Transform TouchPointTransform;
    public GameObject oTargetRing = null;
    private Transform TargetRingTransform;

    private float fTouchPointDistFromCentre = 14f;
    public float fTargetPositionAngle = 270f;
    public float fTextureScrollSpeed = 1f;

    private void Awake()
    {
        TouchPointTransform = oTouchPoint.transform;
        TargetRingTransform = oTargetRing.transform;
        // The high threshold starts at 1 until the first held input sets it from the pointer
        // angle.
        mGuideMaterial.SetFloat("_ThresholdHigh", 1);
    }

    private void LateUpdate()
    {
        if (Input.GetMouseButton(0))
        {
            Vector2 v2MousePos = Input.mousePosition;
            Vector3 v3InputPositionWorld = LevelManager.GetCamera().ScreenToWorldPoint(new Vector3(v2MousePos.x, v2MousePos.y, LevelManager.GetCamera().nearClipPlane));
            //Find point on vehicle plane
            Vector3 v3Direction = v3InputPositionWorld - LevelManager.GetCameraTransform().position;
            Vector3 v3Normal = v3Direction.normalized;
            // This is the distance along the ray down to the vehicle's height. For example, a
            // point 10 units above the vehicle with a ray y of -0.5 gives 20.
            float fDist = (v3InputPositionWorld.y - transform.position.y) / Mathf.Abs(v3Normal.y);
            v3Normal *= fDist;
            v3InputPositionWorld += v3Normal;
            //Position Touch Point dot
            Vector3 v3VehicleCentre = transform.position + (transform.forward * 6.8f);
            Vector3 v3TouchPointVector = v3InputPositionWorld - v3VehicleCentre;
            // The dot always sits at the fixed radius, whatever the pointer's distance from the
            // centre.
            TouchPointTransform.position = v3VehicleCentre + (v3TouchPointVector.normalized * fTouchPointDistFromCentre);

            //Position target ring
            TargetRingTransform.position = v3VehicleCentre + (transform.forward * fTouchPointDistFromCentre);
            // RotateAround turns the ring about world up around the centre. With a level vehicle,
            // the default of 270 puts the ring on the left.
            TargetRingTransform.RotateAround(v3VehicleCentre, Vector3.up, fTargetPositionAngle);

            //Find input angle from target point
            Vector3 v3DistFromCentre = TouchPointTransform.position - v3VehicleCentre;
            float fInputAngle = Vector3.Angle(transform.forward, v3DistFromCentre);
            float fTargetAngle = 360 - fTargetPositionAngle;
            // Vector3.Angle returns only 0 to 180, so points on the left side are mirrored to give
            // a 0 to 360 angle. A dot straight left gives 90, which becomes 270.
            if (Vector3.Dot(transform.right, v3DistFromCentre) < 0)
            {
                fInputAngle = 360 - fInputAngle;
            }

            mGuideMaterial.SetFloat("_ThresholdHigh", fInputAngle / 360);
            // Both angles become fractions of a full turn. The default target of 270 gives 90, so
            // the low threshold is 0.25.
            mGuideMaterial.SetFloat("_ThresholdLow", fTargetAngle / 360);
        }

        Vector2 v2TextureOffset = mGuideMaterial.GetTextureOffset("_MainTex");
        float fOffset = fTextureScrollSpeed * Time.deltaTime;
        // With a speed of 1, the x offset grows by one unit per second.
        v2TextureOffset.x += fOffset;
        mGuideMaterial.SetTextureOffset("_MainTex", v2TextureOffset);
    }
}

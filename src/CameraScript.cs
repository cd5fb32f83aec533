using UnityEngine;

public class CameraScript : MonoBehaviour
{
    private const float k_fPushBackDotThreshold = 0.9f;
    private const float k_fPushBackSkewAngle = 10.0f;

    //------------------------
    // VARIABLES

    public bool m_bFixedAngle = false;
    public bool m_bSmoothFollow = true;
    public float m_fRotationDamping = 1.5f;
    public float m_fDesiredDistBehindTarget = 2.0f;
    public float m_fDesiredHeightAboveTarget = 2.0f;
    public float m_fMaxHeightAboveLandTarget = 35.0f;
    public float m_fMaxHeightAboveWaterTarget = 65.0f;
    [HideInInspector]
    public float m_fMaxDistance = 20.0f;
    [HideInInspector]
    public float m_fMinDistance = 15.0f;
    public float m_fTargetFOV = 25.0f;
    public Vector3 m_vLocalTargetOffset = Vector3.zero;
    public float m_fMaxSpeed = 30;
    [HideInInspector]
    public float m_fMaxRotationSpeed = 90;
    public float m_fFOVSpeed = 10.0f;
    [System.NonSerialized]
    public float m_fDefaultFOV = 25.0f;

    // Components
    public Transform m_tTarget;
    [System.NonSerialized]
    public bool m_bIgnoreTimeScale = false;
    public bool m_bUseCameraSmoothing = false;

    private Vector3 m_vCameraLocalPos = new Vector3();
    private Quaternion m_qCameraLocalRot = new Quaternion();
    private Vector3 m_vCameraLocalScale = new Vector3();
    private Matrix4x4 m_cameraLocalMatrix = new Matrix4x4();
    private Matrix4x4 m_inverseCameraLocalMatrix = new Matrix4x4();

    //------------------------
    // MEMBERS

    private Transform m_transform;

    // CameraOffsetMarker.
    private CameraOffsetMarker m_cameraOffsetMarker;
    
    private Vector3[] m_vTargetPosArray;
    public int m_iSmoothAmount = 10;
    private int m_iArrayIndex = 0;

    private CarPhysics m_oTargetCarPhysics = null;

    public CameraOffsetMarker OffsetMarker
    {
        get
        {
            return m_cameraOffsetMarker;
        }
        set
        {
            m_cameraOffsetMarker = value;
        }
    }

    public Transform Target
    {
        get
        {
            return m_tTarget;
        }
        set
        {
            m_tTarget = value;

            if (m_tTarget != null)
            {
                m_oTargetCarPhysics = m_tTarget.GetComponent<CarPhysics>();
            }
            else
            {
                m_oTargetCarPhysics = null;
            }
        }
    }

    void Awake()
    {
        m_transform = transform;

        m_fDefaultFOV = LevelManager.GetCamera().fieldOfView;
        m_fTargetFOV = m_fDefaultFOV;

        m_vTargetPosArray = new Vector3[m_iSmoothAmount];
    }

    void Start()
    {
        m_vCameraLocalPos = LevelManager.GetCameraTransform().localPosition;
        m_qCameraLocalRot = LevelManager.GetCameraTransform().localRotation;
        m_vCameraLocalScale = LevelManager.GetCameraTransform().localScale;

        m_cameraLocalMatrix = Matrix4x4.TRS(m_vCameraLocalPos, m_qCameraLocalRot, m_vCameraLocalScale);
        m_inverseCameraLocalMatrix = m_cameraLocalMatrix.inverse;

        if (m_tTarget != null)
        {
            m_oTargetCarPhysics = m_tTarget.GetComponent<CarPhysics>();
        }
    }

    public void GetWantedTransform(out Vector3 pos, out Quaternion rot, Transform target = null)
    {
        if (target == null)
        {
            target = m_tTarget;
        }

        Vector3 vTargetPos = target.position;
        vTargetPos += m_vLocalTargetOffset.x * target.right + m_vLocalTargetOffset.y * target.up + m_vLocalTargetOffset.z * target.forward;

        pos = vTargetPos + Vector3.up * m_fDesiredHeightAboveTarget;
        pos = pos - target.forward * m_fDesiredDistBehindTarget;

        Vector3 v = vTargetPos - pos;
        rot = Quaternion.LookRotation(v.normalized);
    }

    public void LateUpdate()
    {
        //Adaptive time step.
        float deltaTime = Time.deltaTime;
        if (m_bIgnoreTimeScale)
        {
            deltaTime = LevelManager.DeltaRealTime;
        }

        Transform cameraTransform = LevelManager.GetCameraTransform();

        if (LevelManager.Get.IsCutsceneControlling(LevelManager.GetCamera().gameObject) && LevelManager.GetCamera().gameObject.transform.parent == m_transform)
        {
            Matrix4x4 localToWorldMatrix = cameraTransform.localToWorldMatrix;

            Matrix4x4 finalWorldMatrix = localToWorldMatrix * m_inverseCameraLocalMatrix;

            Vector4 finalWorldMatrixPosition = finalWorldMatrix.GetColumn(3);

            Vector3 forward = new Vector3(finalWorldMatrix.GetColumn(2).x, finalWorldMatrix.GetColumn(2).y, finalWorldMatrix.GetColumn(2).z);
            Vector3 upward = new Vector3(finalWorldMatrix.GetColumn(1).x, finalWorldMatrix.GetColumn(1).y, finalWorldMatrix.GetColumn(1).z);
            Quaternion lookRotation = Quaternion.LookRotation(forward, upward);

            m_transform.position = new Vector3(finalWorldMatrixPosition.x, finalWorldMatrixPosition.y, finalWorldMatrixPosition.z);
            m_transform.rotation = lookRotation;

            cameraTransform.localPosition = m_vCameraLocalPos;
            cameraTransform.localRotation = m_qCameraLocalRot;
            cameraTransform.localScale = m_vCameraLocalScale;
            return;
        }

        if (//Don't perform any calculations if no target is set.
            !m_tTarget ||
            //Don't perform any calculations if time.deltaTime is zero.
            deltaTime == 0 ||
#if UNITY_EDITOR
            //Let the developer take control of the camera.
            LevelManager.Get.IsCutsceneControlling(gameObject)
#else
            //Let the designers take control of the camera.
            LevelManager.Get.IsCutsceneControlling(gameObject)
#endif
        )
        {
            return;
        }

        Vector3 targetPos = m_tTarget.position;
        targetPos += m_vLocalTargetOffset.x * m_tTarget.right + m_vLocalTargetOffset.y * m_tTarget.up + m_vLocalTargetOffset.z * m_tTarget.forward;

        // Camera smoothing.
        if (m_bUseCameraSmoothing)
        {
            Vector3 averagePos = Vector3.zero;

            if (m_iArrayIndex == (m_vTargetPosArray.Length - 1))
            {
                m_iArrayIndex = 0;
            }
            else
            {
                ++m_iArrayIndex;
            }

            m_vTargetPosArray[m_iArrayIndex] = targetPos;

            for (int i = 0; i < m_vTargetPosArray.Length; ++i)
            {
                if (m_vTargetPosArray[i] == Vector3.zero)
                {
                    averagePos += targetPos;
                }
                else
                {
                    averagePos += m_vTargetPosArray[i];
                }
            }

            averagePos /= m_vTargetPosArray.Length;

            targetPos = averagePos;
        }

        Vector3 wantedPosition;
        float distBehindTarget;
        if (GameManager.Get.IsCameraBehindPlayerOn == true)
        {
            wantedPosition = targetPos + Vector3.up * m_fDesiredHeightAboveTarget - m_tTarget.forward * m_fDesiredDistBehindTarget;
            distBehindTarget = 0f;
        }
        else
        {
            wantedPosition = targetPos + Vector3.up * m_fDesiredHeightAboveTarget;
            distBehindTarget = m_fDesiredDistBehindTarget;
        }

        if (m_bFixedAngle)
        {
            m_transform.position = wantedPosition - Vector3.forward * distBehindTarget;
            m_transform.LookAt(targetPos);
        }
        else if (m_bSmoothFollow)
        {
            float wantedRotationAngle = m_tTarget.eulerAngles.y;
            float currentRotationAngle = m_transform.eulerAngles.y;

            currentRotationAngle = Mathf.LerpAngle(currentRotationAngle, wantedRotationAngle, m_fRotationDamping * deltaTime);

            float heightOffset;
            float forwardOffset;

            Quaternion currentRotation = Quaternion.Euler(0, currentRotationAngle, 0);

            //Buttcrack logic!
            if (m_cameraOffsetMarker != null)
            {
                //Position isn't altered by the y component of this length.
                Vector3 wantedLength = m_transform.position - m_cameraOffsetMarker.transform.position;
                wantedLength.y = 0.0f;
                float magnitude = wantedLength.magnitude;
                if (magnitude <= m_cameraOffsetMarker.Range)
                {
                    //Get a value between 1 and 0 depending on how far away we are from that mothafuhen buttcrack!
                    float offsetModifier = 1.0f - (magnitude / m_cameraOffsetMarker.Range);

                    //Set up the smooth-step polynomial.
                    offsetModifier = offsetModifier * offsetModifier * (3.0f - (2.0f * offsetModifier));

                    float multiplier = 1.0f;
                    if (m_cameraOffsetMarker.UseFacingBias)
                    {
                        //Get the "this is a front-end game" bias... :P
                        Vector3 forwardRange = m_transform.forward;
                        forwardRange.y = 0.0f;
                        float dotProductRange = (float)Vector3.Dot(forwardRange.normalized, wantedLength.normalized);
                        //Converts a [-1, 1] dot product range to [0.5, 1.5] by dividing by 2, and adding 1.
                        multiplier = (dotProductRange / 2) + 1;
                    }

                    heightOffset = m_fDesiredHeightAboveTarget + (offsetModifier * multiplier * m_cameraOffsetMarker.HeightOffset);
                    forwardOffset = m_fDesiredDistBehindTarget + (offsetModifier * multiplier * m_cameraOffsetMarker.ForwardOffset);
                }
                else
                {
                    heightOffset = m_fDesiredHeightAboveTarget;
                    forwardOffset = m_fDesiredDistBehindTarget;
                }
            }
            else
            {
                heightOffset = m_fDesiredHeightAboveTarget;
                forwardOffset = m_fDesiredDistBehindTarget;
            }

            if (m_oTargetCarPhysics != null && m_oTargetCarPhysics.FellToDeath)
            {
                float driveHeight = LevelManager.GetDriveHeight(m_oTargetCarPhysics.IsLandVehicle);

                if (targetPos.y < driveHeight)
                {
                    heightOffset += (driveHeight - targetPos.y);
                }
            }

            m_transform.position = targetPos + Vector3.up * heightOffset;
            m_transform.position -= currentRotation * Vector3.forward * forwardOffset;

            m_transform.LookAt(targetPos);
        }
        else
        {
            m_transform.position = new Vector3(m_transform.position.x, wantedPosition.y, m_transform.position.z);

            Vector3 v = m_transform.position - wantedPosition;
            Vector3 v2 = v.normalized;
            if ((v.magnitude != m_fDesiredDistBehindTarget) && (v.magnitude > 0))
                m_transform.position = wantedPosition + v2 * m_fDesiredDistBehindTarget;

            m_transform.LookAt(targetPos);
        }

        Camera camera = LevelManager.GetCamera();

        // FOV.
        float fov = m_fTargetFOV - camera.fieldOfView;
        if (fov != 0)
        {
            float maxStep = m_fFOVSpeed * deltaTime;
            float fovStep = Mathf.Clamp(fov, -maxStep, maxStep);
            camera.fieldOfView += fovStep;

            Vector3 cameraLocalEulerAngles = cameraTransform.localEulerAngles;
            cameraLocalEulerAngles.x -= fovStep / 3.5f;
            if (cameraLocalEulerAngles.x < 0.01f)
            {
                cameraLocalEulerAngles.x = 0.0f;
            }
            cameraTransform.localEulerAngles = cameraLocalEulerAngles;
        }
        else
        {
            Vector3 cameraLocalEulerAngles = cameraTransform.localEulerAngles;
            if (cameraLocalEulerAngles.x > 0.0f)
            {
                SimpleShakePosition simpleShakePosition = LevelManager.GetCameraShakePosition();
                SimpleShakeRotation simpleShakeRotation = LevelManager.GetCameraShakeRotation();

                bool bShakePositionActive = simpleShakePosition != null ? simpleShakePosition.Shaking : false;
                bool bShakeRotationActive = simpleShakeRotation != null ? simpleShakeRotation.Shaking : false;

                if (bShakePositionActive == false && bShakeRotationActive == false)
                {
                    cameraLocalEulerAngles.x = Mathf.LerpAngle(cameraLocalEulerAngles.x, 0.0f, m_fRotationDamping * deltaTime);
                    if (cameraLocalEulerAngles.x < 0.01f)
                    {
                        cameraLocalEulerAngles.x = 0.0f;
                    }

                    cameraTransform.localEulerAngles = cameraLocalEulerAngles;
                }
            }
        }
    }
}

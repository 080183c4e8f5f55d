/*
 * Places a perspective camera so that the renderer bounds of a chosen target either fit entirely
 * on screen or fill it. Start forces perspective, an 18-degree field of view and fit mode, and
 * records the screen size. Update re-runs the placement when that size changes, and
 * SetPerspectiveLevel re-runs it after changing the field of view. UpdateViewPort(target, mode)
 * sets the target and mode that all later calls reuse.
 */
using UnityEngine;

namespace ZendaNix
{
    public class RLCameraControl : MonoBehaviour
    {
        // Setting variable
        private GameObject m_kViewTarget = null;
        private int m_nScreenWidth = 0;
        private int m_nScreenHeight = 0;
        /// <summary>
        /// Holds FIT_MODE_FIT or FIT_MODE_FILL; the two-argument UpdateViewPort stores it
        /// unchecked, and each placement treats any other value as fit.
        /// </summary>
        private int m_nFitMode = 0;
        /// <summary>
        /// Cube created on the first placement that reaches it and reused afterwards.
        /// </summary>
        private GameObject m_kViewMarker = null;

        public static readonly int FIT_MODE_FIT = 0;
        public static readonly int FIT_MODE_FILL = 1;

        public static readonly float PERSPECTIVE_LIGHT = 1.0f;
        public static readonly float PERSPECTIVE_MEDIUM = 9.0f;
        public static readonly float PERSPECTIVE_CT7 = 18.0f;

        void Start()
        {
            // Set to perspective
            GetComponent<Camera>().fieldOfView = PERSPECTIVE_CT7;
            m_nFitMode = FIT_MODE_FIT;
            InitialCamera();
        }

        public void ChangeActor()
        {
            // With the target cleared, later resize or perspective updates return false without
            // moving the camera.
            m_kViewTarget = null;
        }

        void Update()
        {
            // Solve screen size change issue
            if (m_nScreenWidth != Screen.width || m_nScreenHeight != Screen.height)
            {
                UpdateViewPort(m_nFitMode);
            }
        }

        private void InitialCamera()
        {
            if (GetComponent<Camera>().orthographic)
                GetComponent<Camera>().orthographic = false;

            m_nScreenWidth = Screen.width;
            m_nScreenHeight = Screen.height;
        }

        public void SetPerspectiveLevel(float fLevel)
        {
            GetComponent<Camera>().fieldOfView = fLevel;
            UpdateViewPort(m_nFitMode);
        }

        #region UpdateViewPort
        /// <summary>
        /// FitMode == Fit, object will fully show on the screen.
        /// FitMode==Fill, object will full fill the screen 
        /// </summary>
        /// <param name="kTarget">Object to view</param>
        /// <param name="nMode">Fit mode</param>
        public bool UpdateViewPort(GameObject kTarget, int nMode)
        {
            if (!kTarget)
                return false;
            m_kViewTarget = kTarget;
            m_nFitMode = nMode;
            return (UpdateViewPort(m_nFitMode));
        }

        public bool UpdateViewPort(int nMode)
        {
            if (!m_kViewTarget)
                return false;
            InitialCamera();
            if (!m_kViewTarget.GetComponent<Renderer>())
                return false;

            if (nMode != FIT_MODE_FIT && nMode != FIT_MODE_FILL)
                nMode = FIT_MODE_FIT;
            // The distance is computed with the field of view enlarged by 0.05 degrees and
            // restored afterwards, so only this calculation sees the change.
            GetComponent<Camera>().fov += 0.05f;
            float fWidth, fHeight, fRWH, fYMin, fRSC, fdistance;	// RSC: Ratio Screen to Camera
            fWidth = m_kViewTarget.GetComponent<Renderer>().bounds.max.x - m_kViewTarget.GetComponent<Renderer>().bounds.min.x;
            fHeight = m_kViewTarget.GetComponent<Renderer>().bounds.max.y - m_kViewTarget.GetComponent<Renderer>().bounds.min.y;

            // Original one
            fRWH = fWidth / fHeight;
            fYMin = GetComponent<Camera>().rect.yMin;
            // fRSC is the aspect ratio of the screen area above the viewport's lower edge; with
            // 1920x1080 and yMin 0 it is about 1.778.
            fRSC = Screen.width / (Screen.height*(1 - fYMin));
            fdistance = 0.0f;

            // use different FOV checker
            if ((nMode == FIT_MODE_FIT && fRWH > fRSC) || (nMode == FIT_MODE_FILL && fRWH < fRSC))
            {
                //Set the position of the camera based on the current FOV
                fdistance = fWidth / (2 * Mathf.Tan(GetComponent<Camera>().fov * 0.5f * Mathf.Deg2Rad) * fRSC);
            }
            else    // Default checker
            {
                //Set the position of the camera based on the current FOV
                fdistance = fHeight / (2 * Mathf.Tan(GetComponent<Camera>().fov * 0.5f * Mathf.Deg2Rad));
            }
            GetComponent<Camera>().fov -= 0.05f;

            // Create a view marker for best view point in screen
            if (m_kViewMarker == null)
            {
                m_kViewMarker = GameObject.CreatePrimitive(PrimitiveType.Cube);
            }
            m_kViewMarker.transform.localScale = new Vector3(0.2f, 0.2f, 0.2f);
            m_kViewMarker.transform.position = m_kViewTarget.GetComponent<Renderer>().bounds.center;

            // The camera sits on the bounds center in X and Y, offset by the distance along +Z,
            // then turns back toward that center.
            transform.position = new Vector3(
               m_kViewTarget.GetComponent<Renderer>().bounds.center.x,
               m_kViewTarget.GetComponent<Renderer>().bounds.center.y,
               fdistance + m_kViewTarget.GetComponent<Renderer>().bounds.center.z);
            transform.LookAt(m_kViewTarget.GetComponent<Renderer>().bounds.center);

            return true;
        }
        #endregion
    }
}

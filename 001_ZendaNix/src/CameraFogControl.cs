/*
 * Turns off the global RenderSettings.fog just before the camera holding this component renders,
 * then restores the saved setting afterward, so other cameras keep fog.
 */
using UnityEngine;

[ExecuteInEditMode]
public class CameraFogControl : MonoBehaviour
{
    // Copy of the internal, not accessible clip planes near value
    float fCopyNearPlane = 10.0f;
    bool revertFogState = false;
    enum EFogCtrlStatus
    {
        NONE=0,
        PRE_RENDER,
        POST_RENDER
    };

    EFogCtrlStatus m_eCurrentStatus;

    void OnPreRender()
    {
        // A second pre-render with no post-render in between restores the saved fog state and
        // returns, leaving fog on for that render.
        if ( m_eCurrentStatus == EFogCtrlStatus.PRE_RENDER )
        {
            OnPostRender();
            return;
        }

        revertFogState = RenderSettings.fog;

        RenderSettings.fog = false;

        m_eCurrentStatus = EFogCtrlStatus.PRE_RENDER;
    }

    void OnPostRender()
    {
        RenderSettings.fog = revertFogState;

        m_eCurrentStatus = EFogCtrlStatus.POST_RENDER;
    }

}

/*
 * Serialized, inspector-hidden values for a background object: base scale, position and two view
 * corners, each defaulting to all ones rather than zero.
 */
using UnityEngine;

public class CTBackgroundProperty : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    public Vector3 m_kBaseScale = Vector3.one;

    [SerializeField]
    [HideInInspector]
    public Vector3 m_kPos = Vector3.one;

    [SerializeField]
    [HideInInspector]
    public Vector2 m_kViewPosLeftTop = Vector2.one;

    [SerializeField]
    [HideInInspector]
    public Vector2 m_kViewPosRightBottom = Vector2.one;
}

/*
 * Declares callback signatures for scene, DX, undo/redo, look-at preview and loading events, plus
 * two enums tracking download and connection progress.
 */
#region using
using System;
#endregion

public delegate void SceneChangedDelegate();
public delegate void DXChangedDelegate();
public delegate void UnDoReDoDelegate(string sCommsnd);
public delegate void LookAtPreviewDelegate(bool bIsOn);
/// <summary>
/// Handlers receive the selected object and camera by ref, so they can replace the caller's
/// references.
/// </summary>
public delegate void Loadingdelegate(ref UnityEngine.GameObject kSelectGameObj, ref UnityEngine.Camera kCTCam, UnityEngine.Object kActorObj, int iLayer);
enum DownloadStatus
{
    None, Downloading, EndDownload,
}
enum ConnectStatus
{
    None, Connecting, EndConnecting, ConnectTimeout,
}

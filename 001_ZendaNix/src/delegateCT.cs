/*
 * Declares eight delegate types used as callbacks for play, gaze, look-at, transition and show
 * state changes, actor alpha fading, progress-bar drawing and a parameterless call.
 */
#region Using


#endregion

public delegate void CTRefereeCall();
public delegate void PlayStateChangedDelegate(PlayState state, string animation, float sec);
public delegate void GazeStateChangedDelegate(CTLookAtControl.GazeState state);
public delegate void LookAtStateChangedDelegate(CTLookAtControl.LookatState state, UnityEngine.GameObject target);
public delegate void TranStateChangedDelegate(CTKeyframeControl.TranState state);
public delegate void ShowStateChangedDelegate(CTMaterialControl.ShowState state);
public delegate void FadingAlphaListenerDelegate(UnityEngine.GameObject kActor, float fAlpha);
public delegate void DrawProgressBar(string sInfo, float fProgress);

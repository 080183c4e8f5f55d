/// <summary>
/// State of a motion reported by CTPluginAPI.playStateChanged.
/// </summary>
public enum PlayState { Start, Playing, Pause, Stop, Eof }

/// <summary>
/// What CTMouseLookAt follows: nothing, the mouse in the game view or on the full screen, or a target.
/// </summary>
public enum LookAtMode { Off = 0, GameView = 1, FullScreen = 2, TargetTracking = 3 }

/// <summary>
/// States and keys of RLKeyframeControl.
/// </summary>
public class CTKeyframeControl
{
	public enum TranState { Start, Transforming, End }

	public class CTKey
	{
		public float RLTime;
	}
}

/// <summary>
/// Fade modes and states of RLMeshEffectControl.
/// </summary>
public class CTMaterialControl
{
	public const int MODE_FADE_OUT = 0;
	public const int MODE_FADE_IN = 1;

	public enum ShowState { StartShow, Showing, EndShow, StartHide, Hiding, EndHide }
}

/// <summary>
/// States of CTMouseLookAt's look-at and gaze.
/// </summary>
public class CTLookAtControl
{
	public enum LookatState { Start, Looking, End }
	public enum GazeState { Start, Gazing, End }
}

public class CTDefine
{
	/// <summary>
	/// Slots of the actor's global key arrays read from a motion's SpriteRTS block.
	/// </summary>
	public enum SPRITE_SRT { KEY_TIME = 0, KEY_T = 1, KEY_S = 2, KEY_R = 3, NONE = 4 }
}

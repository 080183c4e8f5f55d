using UnityEngine;

namespace ZendaNix
{
	/// <summary>
	/// The editor's preview: the look-at of the model alone, or an animation with the look-at.
	/// </summary>
	public enum PreviewMode
	{
		MODE_PREVIEW_MODEL = 0, GameView = MODE_PREVIEW_MODEL,
		MODE_PREVIEW_ANIMATION = 1, Animation = MODE_PREVIEW_ANIMATION, certainAnim = MODE_PREVIEW_ANIMATION
	}

	/// <summary>
	/// Lower and upper bound, in degrees, of each axis.
	/// </summary>
	public struct ConstraintValue
	{
		public Vector2 X;
		public Vector2 Y;
		public Vector2 Z;
	}

	/// <summary>
	/// Size of the screen the actors look at: the game view's in the editor, the Screen's in play mode.
	/// </summary>
	public static class PlugINScreen
	{
		public static float width;
		public static float height;
	}
}

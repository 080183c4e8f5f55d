/*
 * Records which of two editor first-frame previews is active. SetPreviewDataInfo sets exactly one
 * flag: look preview only for MODE_PREVIEW_MODEL, and animation preview for any other mode. Both
 * flags stay false until it is called.
 */
namespace ZendaNix
{
	/// <summary>
	/// 编辑器模式显示首帧的辅助信息
	/// </summary>
	public class EditorPreviewInitialInfo
	{
		private bool bLookPreview;
		private bool bAnimationPreview;

		public void SetPreviewDataInfo( PreviewMode ePreviewMode )
		{
			bLookPreview = ( PreviewMode.MODE_PREVIEW_MODEL != ePreviewMode ) ? false : true;
			bAnimationPreview = ( bLookPreview == true ) ? false : true;
		}

		public bool IsLookPreview()
		{
			return bLookPreview;
		}

		public bool IsAnimationPreview()
		{
			return bAnimationPreview;
		}
	}
}

/*
 * Fades every material on a mesh toward a target alpha over a set time and reports the progress
 * through two delegates. ShowHideMesh checks the request: it clamps the target, caps it at the
 * opacity default from RLMeshPropertyControl, reads the current alpha, picks the fade mode and
 * time, then runs one Update at once. Each Update writes a blended alpha into every material,
 * advances the elapsed time, and ends the fade once the fade time is passed. ListenShowState turns
 * changes in the fading state into start, ongoing and end events. The start alpha, target, mode
 * and elapsed time are shared fields, so a new ShowHideMesh call restarts whatever fade is
 * running.
 */
using UnityEngine;

using CT = CTMaterialControl;

namespace ZendaNix
{
	public class RLMeshEffectControl : MonoBehaviour 
	{
		private ShowStateChangedDelegate m_kShowDelegate = null;
		private FadingAlphaListenerDelegate m_kFadingAlphaDelegate = null;

		#region Properties
		public ShowStateChangedDelegate showDelegate
		{
			get { return m_kShowDelegate; }
			set { m_kShowDelegate = value; }
		}
		public FadingAlphaListenerDelegate FadingAlphaDelegate
		{
			get { return m_kFadingAlphaDelegate; }
			set { m_kFadingAlphaDelegate = value; }
		}
		public float TimeOfFadeIn
		{
			get { return m_fFadeInTime; }
		}
		public float TimeOfFadeOut
		{
			get { return m_fFadeOutTime; }
		}
		public float HasBeenPlayedTime
		{
			set { m_HasBeenPlayedTime = value; }
		}
		public bool IsFading
		{
			get {return m_bIsFading;}
		}
		public float AlphaRoof	//	Alpha roof is set for data retarget, 
								//	it affects the FadeIn graph. Default value is m_fAlphaRoof, which is 4.0f.
		{
			get { return m_fAlphaRoof; }
			set { m_fAlphaRoof = value; }
		}
		#endregion
		[HideInInspector][SerializeField]
		public static int MODE_FADE_IN = CT.MODE_FADE_IN;
		[HideInInspector][SerializeField]
		public static int MODE_FADE_OUT = CT.MODE_FADE_OUT;
		
		/// <summary>
		/// -1 means no fade is running; Update then skips all alpha writing.
		/// </summary>
		[SerializeField][HideInInspector]
		private int m_nFadeMode = -1;
		
		[SerializeField][HideInInspector]
		private bool m_bFadeInProcess;
		
		[SerializeField][HideInInspector]
		private bool m_bFadeOutProcess;
		
		[SerializeField]
		private float m_fFadeElapsedTime = 0.0f;
		
		/// <summary>
		/// Alpha at the moment ShowHideMesh was called. It is the fixed start point of the blend
		/// and is not updated each frame.
		/// </summary>
		[SerializeField][HideInInspector]
		private float m_fCurrentAlpha = 1.0f;
		
		[SerializeField][HideInInspector]
		private float m_fFadeInTime = 0.0f;
		
		[HideInInspector][SerializeField]
		private float m_fFadeOutTime = 0.0f;
		
		[SerializeField][HideInInspector]
		private float m_HasBeenPlayedTime;

		/// <summary>
		/// Mode as it stood before this frame ended the fade, so ListenShowState can name the fade
		/// that just ended even after m_nFadeMode has gone back to -1.
		/// </summary>
		private int m_nModeForEof = -1;

		private float m_fTargetOpacity = 1.0f;
		
		[SerializeField]
		private float m_fAlphaRoof = 4.0f;			//data retarget設定，即fadeIn圖形會不同。
		
		[SerializeField][HideInInspector]
		private Material[] m_aMaterials;
		
		/// <summary>
		/// -1 marks "not yet captured"; ShowHideMesh fills it in once from the default opacity and
		/// keeps it.
		/// </summary>
		private float m_fDefaultAlpha = -1.0f;

		private RLMeshPropertyControl m_kMPC;
		private bool m_bIsFading = false;
		private bool m_bFadeListener = false;

		private Shader m_kThisShader;
		private bool m_bDecreaseAlpha = false;

		private Renderer m_kRenderer;
		
		#region Functions
		/// <summary>
		/// Renderer.materials gives this renderer its own material instances, so the alpha writes
		/// below do not change shared materials.
		/// </summary>
		void Awake()
		{
			if (this.GetComponent<Renderer>().sharedMaterials.Length != 0) {
				m_aMaterials = GetComponent<Renderer>().materials;
			}
		}
		
		public void EditorUpdate()
		{
			Update();
		}

		/// <summary>
		/// Fires StartShow or StartHide on the frame fading begins and EndShow or EndHide on the
		/// frame it stops, based on nMode. On frames with no change it fires Showing or Hiding
		/// while nMode is a fade mode. With nMode at -1 nothing is sent.
		/// </summary>
		private void ListenShowState( int nMode )
		{
			if (m_bFadeListener ^ m_bIsFading) 
			{
				//	該秒收到訊號
				m_bFadeListener = m_bIsFading;
				
				if(m_kShowDelegate!=null)
				{
					if (m_bFadeListener == true) 
					{
						//show or hide開始
						if(nMode == CT.MODE_FADE_IN)
							m_kShowDelegate(CTMaterialControl.ShowState.StartShow);
						if(nMode == CT.MODE_FADE_OUT)
							m_kShowDelegate(CTMaterialControl.ShowState.StartHide);
					}
					if (m_bFadeListener == false) 
					{
						//show or hide結束
						if(nMode == CT.MODE_FADE_IN)
							m_kShowDelegate(CTMaterialControl.ShowState.EndShow);
						if(nMode == CT.MODE_FADE_OUT)
							m_kShowDelegate(CTMaterialControl.ShowState.EndHide);
					}
					
				}
			}
			else if (m_kShowDelegate != null)
			{
				//showing
				if(nMode == CT.MODE_FADE_IN)
					m_kShowDelegate(CTMaterialControl.ShowState.Showing);
				if(nMode == CT.MODE_FADE_OUT)
					m_kShowDelegate(CTMaterialControl.ShowState.Hiding);
			}
		}
		
		private void Update()
		{
			if (m_aMaterials == null)
				return;

			//---UI fading---
			if(m_nFadeMode!=-1)
			{
				float fAlpha = 0.0f,fPercent=0.0f;

				switch(m_nFadeMode)
				{

				case CT.MODE_FADE_IN:
					if (m_fFadeInTime!=0) 
					{
						// Linear blend from the start alpha: start 0.2, target 1, fade time 2 s,
						// elapsed 1 s gives 0.2 + 0.8 × 0.5 = 0.6. A target below the start holds
						// the start alpha.
						float fDistance = m_fTargetOpacity - m_fCurrentAlpha;

						fPercent = m_fFadeElapsedTime / m_fFadeInTime;

						fAlpha = fDistance<0? m_fCurrentAlpha:m_fCurrentAlpha + fDistance * fPercent;
						// In decrease mode the curve is start alpha × percent^AlphaRoof instead.
						// With roof 4 at the halfway point this is start × 0.0625; the fade-out
						// branch uses (1 − percent) the same way.
						if (m_bDecreaseAlpha)
							fAlpha = m_fCurrentAlpha * Mathf.Pow(fPercent,m_fAlphaRoof);	//m_fAlphaRoof,2.2f
					}
					else
					{
						// A zero fade time writes the target alpha straight away.
						fAlpha = m_fTargetOpacity;	//防止沒交
					}
					break;
				case CT.MODE_FADE_OUT:
					if(m_fFadeOutTime != 0)
					{
						float fDistance = m_fCurrentAlpha - m_fTargetOpacity;

						fPercent = m_fFadeElapsedTime / m_fFadeOutTime;

						fAlpha = fDistance<0? m_fCurrentAlpha:m_fCurrentAlpha - fDistance * fPercent;
						if (m_bDecreaseAlpha)
							fAlpha = m_fCurrentAlpha * Mathf.Pow(1 - fPercent,m_fAlphaRoof);
					}
					else
					{
						fAlpha = m_fTargetOpacity;	//防止沒交
					}
					break;
				}
					
				
				//output the color calculated
				for(int i=0;i<m_aMaterials.Length;i++)
				{
					if(m_aMaterials[i])
					{
						Color kColor = m_aMaterials[i].color;
						kColor.a = fAlpha;
						m_aMaterials[i].color = kColor;
					}
				}
				// Time is advanced after writing, so each frame shows the alpha for the time
				// before the step.
				m_fFadeElapsedTime += Time.deltaTime;

				if(!Application.isPlaying)
					m_fFadeElapsedTime = m_HasBeenPlayedTime;		// 與編輯器歸零同步
				

				switch(m_nFadeMode)
				{
				case CT.MODE_FADE_IN:
					// Ending resets the elapsed time to 0, which also makes m_bIsFading false
					// below and so triggers the end event this frame.
					if (m_fFadeElapsedTime > m_fFadeInTime) 	//	fade結束
					{
						m_fFadeElapsedTime = 0.0f;
						m_nModeForEof = m_nFadeMode;
						m_nFadeMode = -1;
						
						for(int i=0;i<m_aMaterials.Length;i++)
						{
							if(m_aMaterials[i])
							{
								// Only exact 0 or 1 targets are written again at the end. Other
								// targets keep the last blended value.
								if (m_fTargetOpacity == 1.0f || m_fTargetOpacity == 0.0f) 
								{	//可能浮點數誤差，最後給一次0或1的值
									Color kColor = m_aMaterials[i].color;
									kColor.a = m_fTargetOpacity;
									m_aMaterials[i].color = kColor;
								}
							}
						}
					}
					break;

				case CT.MODE_FADE_OUT:
					if (m_fFadeElapsedTime > m_fFadeOutTime) 	//	fade結束
					{
						m_fFadeElapsedTime = 0.0f;
						m_nModeForEof = m_nFadeMode;
						m_nFadeMode = -1;
						
						for(int i=0;i<m_aMaterials.Length;i++)
						{
							if(m_aMaterials[i])
							{
								if (m_fTargetOpacity == 1.0f || m_fTargetOpacity == 0.0f) 
								{	//可能浮點數誤差，最後給一次0或1的值
									Color kColor = m_aMaterials[i].color;
									kColor.a = m_fTargetOpacity;
									m_aMaterials[i].color = kColor;
								}
							}
						}
					}
					break;
				}
				
				// Reports the first material's alpha as the fade's value.
				if (m_kFadingAlphaDelegate != null)
					m_kFadingAlphaDelegate(this.gameObject,m_aMaterials[0].color.a);
				
			}
			
			if (m_fFadeElapsedTime > 0)		//	更新fading的狀態
				m_bIsFading = true;
			else
				m_bIsFading = false;

			// This must run before m_nModeForEof is overwritten, or the end event would see -1 and
			// send nothing.
			ListenShowState (m_nModeForEof);
			
			m_nModeForEof = m_nFadeMode;
		}

		/// <summary>
		/// Needs m_aMaterials to be set, which Awake does only when the renderer has materials.
		/// With an empty array the start alpha falls back to 1.
		/// </summary>
		public bool FindCurrentAlpha()
		{
			if (m_aMaterials.Length == 0) 
			{
				m_fCurrentAlpha = 1.0f;
				return false;
			}
			
			m_fCurrentAlpha = m_aMaterials[0].color.a;
			
			return true;
		}
		/// <summary>
		/// Returns false when the request is out of range, or when the fade would be a no-op or go
		/// above the default alpha; in those cases the mode is cleared and both fade times are
		/// zeroed. Otherwise it starts the fade and applies the first frame at once.
		/// </summary>
		public bool ShowHideMesh(int nShowHide, float? fFadeTime, bool bSmartFade, float fTargetOpacity = 1.0f)
		{
			//--ajust--
			if (fTargetOpacity > 1.0f)
				fTargetOpacity = 1.0f;
			
			if(fTargetOpacity < 0.0f)
				fTargetOpacity = 0.0f;
			
			FindCurrentAlpha ();
			
			//--smart fade
			if (bSmartFade)
				nShowHide = fTargetOpacity >= m_fCurrentAlpha ? CT.MODE_FADE_IN : CT.MODE_FADE_OUT;
			
			m_fTargetOpacity = fTargetOpacity;
			
			//--default value
			float fDefaultValue = 1.0f;
			m_kMPC = m_kMPC == null ? transform.GetComponent<RLMeshPropertyControl>() : m_kMPC;	//這一步驟在build後可避免NPE錯誤
			if (m_kMPC) 
				fDefaultValue = m_kMPC.DefaultOpacity;
			
			// The target is capped at the default opacity, which is 1 when no
			// RLMeshPropertyControl is present.
			m_fTargetOpacity = m_fTargetOpacity < fDefaultValue ? m_fTargetOpacity : fDefaultValue;
			
			//--range
			if (nShowHide < CT.MODE_FADE_OUT || nShowHide > CT.MODE_FADE_IN)
				return false;
			
			// With no fade time, the mode and time from an earlier call stay in use.
			if (fFadeTime != null) 
			{
				switch (nShowHide) 
				{
				case CT.MODE_FADE_OUT:
					m_nFadeMode = MODE_FADE_OUT;
					SetFadeTime(MODE_FADE_OUT, fFadeTime.Value);
					break;
				case CT.MODE_FADE_IN:
					m_nFadeMode = MODE_FADE_IN;
					SetFadeTime(MODE_FADE_IN, fFadeTime.Value);
					break;
				}
			}
			
			m_fFadeElapsedTime = 0.0f;						/// total: each time start fade, reset it to 0
			m_nModeForEof = m_nFadeMode;					/// for change state
			
			//防止異常值
			if (nShowHide == CT.MODE_FADE_IN && m_fCurrentAlpha > fTargetOpacity)
				m_fTargetOpacity = m_fCurrentAlpha;			//in
			if (nShowHide == CT.MODE_FADE_OUT && m_fCurrentAlpha < fTargetOpacity)
				m_fTargetOpacity = m_fCurrentAlpha;			//out
			//--確保取得正確預設值
			
			m_fDefaultAlpha = m_fDefaultAlpha == -1 ? fDefaultValue :
															m_fDefaultAlpha;
			
			//--error check
			//防止in/out動畫時，被外界改變target造成異常值
			if (m_kRenderer == null)
				m_kRenderer = this.transform.GetComponent<Renderer>();
			float fCheckAlpha = m_kRenderer.material.color.a;
			// The renderer's first material alpha is read to confirm the fade still has distance
			// to cover, in case something outside changed it during a fade.
			if( m_fTargetOpacity > m_fDefaultAlpha ||(nShowHide == CT.MODE_FADE_IN && fCheckAlpha >= m_fTargetOpacity) ||
				(nShowHide == CT.MODE_FADE_OUT && fCheckAlpha <= m_fTargetOpacity))
			{
				m_nFadeMode = -1;
				m_fFadeInTime = 0.0f;
				m_fFadeOutTime = 0.0f;
				return false;
			}
			
			// Runs one frame now so the first alpha is applied and the start event fires without
			// waiting for the next frame.
			Update ();		//使effect執行
			
			return true;
		}
		
		/// <summary>
		/// Negative times are clamped to 0, which makes the fade jump to its target. A mode other
		/// than fade-in or fade-out changes nothing.
		/// </summary>
		public void SetFadeTime(int nMode,float fTime)
		{
			if (Mathf.Sign(fTime) < 0.0f) 
			{
				fTime = 0.0f;
			}

			if (nMode == MODE_FADE_IN) 
			{
				m_fFadeInTime = fTime;
			}
			if (nMode == MODE_FADE_OUT) 
			{
				m_fFadeOutTime = fTime;
			}
		}

		/// <summary>
		/// Switches Update to the power curve that uses AlphaRoof as its exponent. Needs a
		/// SkinnedMeshRenderer on the object, and returns false when it has no materials.
		/// </summary>
		public bool DecreaseAplhaInFading(bool bAjust)
		{
			Material[] aMaterial = GetComponent<SkinnedMeshRenderer> ().materials;
			if (aMaterial.Length == 0) 
				return m_bDecreaseAlpha = false;
			
			Material kMaterial = GetComponent<SkinnedMeshRenderer> ().material;

			if (bAjust) 
			{
				m_kThisShader = m_kThisShader==null? kMaterial.shader:m_kThisShader;
				m_bDecreaseAlpha = true;
			}
			else
				m_bDecreaseAlpha = false;

			return m_bDecreaseAlpha;
		}

		#endregion
	}
}

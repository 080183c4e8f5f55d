/*
 * Inspector for AvatarShaderControl that switches an actor between lit and unlit shader paths and
 * sets a depth scale on its CtActor/CtmRoot transform. OnEnable copies the current shader choice
 * from CTActorProperty and the depth from that transform's Y scale into the target. It also flags
 * the first draw to reapply the shader. OnInspectorGUI then reads the target's values, draws the
 * controls, applies changes to the actor, and writes the values back to the target.
 */
using UnityEngine;
using System.Xml.Serialization;
using UnityEditor;
using Bootstrap;

[CustomEditor(typeof(AvatarShaderControl))]
public class AvatarShaderControlerEditor : Editor {
	
	bool m_bIsPreview = false;
	bool m_bIsOldVersion = false;
		
	float m_fMyFloat = 0f;

	SerializedProperty m_kIsIlluminatedShder;
	SerializedProperty m_kZDepth;

	bool m_bIsIlluminatedShder;
	float m_fZDepth = 0.05f;
	
	bool m_bDragDepthSlider = false;
	float m_fZDepthDragStart = 0.05f;
	float m_fZDepthDragEnd = 0.05f;
	
	AvatarShaderControl kMyTarget;
	bool m_bEnableDone = false;
	CTActorProperty m_kCTProperty = null;
	

	void OnEnable(){
		
		kMyTarget = (AvatarShaderControl)target;
			
		CTActorProperty kCTProperty = kMyTarget.GetComponent<CTActorProperty>();	
		if (kCTProperty)
		{
			m_kCTProperty = kCTProperty;
			
			if (m_kCTProperty.m_bIlluminatedShader == true)
				kMyTarget.IsIlluminatedShder = true;
			else
				kMyTarget.IsIlluminatedShder = false;
		}
		Transform kTransCtpRoot = kMyTarget.gameObject.transform.Find("CtActor/CtmRoot");
		if (kTransCtpRoot != null)
		{
			kMyTarget.ZDepth = kTransCtpRoot.localScale.y;
		}
		
		// Forces the next OnInspectorGUI to reapply the shader path even if the toggle did not
		// change.
		m_bEnableDone = true;
	}
	
	public override void OnInspectorGUI () 
	{
	  	bool bLastIsIlluminated = m_bIsIlluminatedShder;
    	float fLastZDepth = m_fZDepth;
		bool bLastGUIEnabled = GUI.enabled;
		
		m_bIsIlluminatedShder = kMyTarget.IsIlluminatedShder;
		m_fZDepth = kMyTarget.ZDepth;
		m_bIsPreview = kMyTarget.IsPreview;
		m_bIsOldVersion = kMyTarget.IsOldVersion;
		EditorGUILayout.Space();
		
		if( m_bIsOldVersion == true )
		{
			Texture2D warningSign = CTPluginResource.GetResourceTexture("Alert");
			GUIStyle textStyle = new GUIStyle("textfield");
			textStyle.wordWrap = true;
			GUILayout.Space(10f);
			GUILayout.BeginHorizontal();
			if (warningSign != null)
				GUILayout.Label(warningSign);
			GUILayout.Label("The version of this actor is not latest. Please parse it again.",textStyle);
			GUILayout.EndHorizontal();
		}
		
		// Both controls are locked in play mode, during preview, and for an actor flagged as old;
		// GUI.enabled is restored at the end.
		if ( (Application.isPlaying == true) || (m_bIsPreview == true) || (m_bIsOldVersion == true) )
		   GUI.enabled = false;
				
		GUILayout.BeginHorizontal();
		m_bIsIlluminatedShder = EditorGUILayout.Toggle(m_bIsIlluminatedShder, GUILayout.Width(20), GUILayout.Height(20));
        EditorGUILayout.LabelField("Lighted Shader:");
		GUILayout.EndHorizontal();
		
		// Records an undo step and keeps CTActorProperty in step with the toggle. It then swaps
		// the shader paths for the current DirectX 11 setting.
		if ((m_bIsIlluminatedShder) != (bLastIsIlluminated) || m_bEnableDone)
		{
			Undo.RecordObject(target, "RLShaderControler");			
			m_bEnableDone = false;
		
			if (m_kCTProperty == null)
				m_kCTProperty = kMyTarget.gameObject.transform.GetComponent<CTActorProperty>();

			if (m_bIsIlluminatedShder == true)
			{
				if (m_kCTProperty != null)
					m_kCTProperty.m_bIlluminatedShader = true;
				IdentifyCTObjectMono.ChangeToLightShaderPath(kMyTarget.gameObject, PlayerSettings.useDirect3D11);
			}
			else
			{
				if (m_kCTProperty != null)
					m_kCTProperty.m_bIlluminatedShader = false;
				IdentifyCTObjectMono.ChangeToUnLightShaderPath(kMyTarget.gameObject, PlayerSettings.useDirect3D11);
			}
		}
		
		// The depth slider is only editable with the lighted shader.
		if (m_bIsIlluminatedShder == false)
		   GUI.enabled = false;
		
		bool bShouldUpdate = false;
			
		// A drag records the start value and defers the rescale until MouseUp or Ignore ends it;
		// the mesh is rescaled then only if the value moved.
		if (Event.current.type == EventType.MouseDrag && !m_bDragDepthSlider)
		{
			m_bDragDepthSlider = true;
			m_fZDepthDragStart = m_fZDepth;
		}
		
		if ((Event.current.type == EventType.MouseUp) ||
			(Event.current.type == EventType.Ignore))
		{
			if (m_bDragDepthSlider == true)
			{
				m_bDragDepthSlider = false;
				m_fZDepthDragEnd = m_fZDepth;
				
				if (m_fZDepthDragStart != m_fZDepthDragEnd)
				{
					bShouldUpdate = true;
				}
			}
		}

		GUILayout.BeginHorizontal();
		Undo.RecordObject(target, "RLShaderControler");	
		m_fZDepth = EditorGUILayout.Slider ("Scale Depth:", m_fZDepth, 0.01f, 10f);
		GUILayout.EndHorizontal();
		// The lower clamp bound is above the slider's own minimum, so a slider value of 0.03 is
		// stored as 0.05.
		if (m_fZDepth > 10.0f)
			m_fZDepth = 10.0f;
		if (m_fZDepth < 0.05f)
			m_fZDepth = 0.05f;
		// Changes made without a drag, such as typing a value, rescale at once.
		if (fLastZDepth != m_fZDepth && m_bDragDepthSlider == false)
		{
			bShouldUpdate = true;
		}
		
		if (bShouldUpdate)
		{
            Transform kTransPoseRoot = kMyTarget.gameObject.transform.Find("CtActor/CtmRoot");
			if (kTransPoseRoot != null)
			{
            // Example: a depth of 2 sets the root's Y scale to 2 and scales the mesh by (1, 1,
            // 0.5) before normals are recalculated.
            Vector3 vSale = new Vector3(1, 1, m_fZDepth / 4);
            kTransPoseRoot.localScale = new Vector3(kTransPoseRoot.localScale.x, m_fZDepth, kTransPoseRoot.localScale.z);
            CUnityGUIFunction.ScaleMeshAndRecalculateNormal(kMyTarget.gameObject, vSale);
			}
			bShouldUpdate = false;
		}

		kMyTarget.IsIlluminatedShder = m_bIsIlluminatedShder;
        kMyTarget.ZDepth = m_fZDepth;
		GUI.enabled = bLastGUIEnabled;
    }

	void OnSceneGUI () 
	{		
	}
	
	private void ProgressBar (float value, string label) 
	{
        // Get a rect for the progress bar using the same margins as a textfield:
        Rect rect = GUILayoutUtility.GetRect (18, 18, "TextField");
        EditorGUI.ProgressBar (rect, value, label);
        EditorGUILayout.Space ();
    }
}

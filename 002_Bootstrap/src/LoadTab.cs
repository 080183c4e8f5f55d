using UnityEngine;
using UnityEditor;
using UnityEditorInternal;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using System;
using ZendaNix;

[System.Serializable]
public partial class LoadTab
{
	/// <summary>
	/// Constructor of LoadTab
	/// </summary>
	public LoadTab()
	{
		// Set the member
		m_kCamEditor.MotherWindow = this;
	}
	
	/// <summary>
	/// Creating the Tag of Loading process
	/// </summary>																					
	public void CreatLoadingTag( Rect kRect )
	{
		// Set the editor view good															
		EditorGUILayout.LabelField( "" , GUILayout.Width(420) );
		
		// Check whether select gameobject is empty
		CheckSelectGameObjNull( m_kSelectGameObj );
		
		// Get the selected gameobject in the hierarchy
		m_kSelectObj = Selection.activeGameObject;
		
		// If select object changed	
		if( !object.Equals( m_kSelectObj, m_kPreSelectGameObj2 ) )
		{
			m_kPreSelectGameObj2 = m_kSelectObj;
			
			// If look preview checkbox is down , turn it off
			if( m_bLookPreview ){ m_bLookPreview = false; RemoveLookPreview( this ); }
		}
		
		// if choose a gameobject that haven't actor component 														
		float fOffest = 0.0f;	
		// Set the width in the GUI
		float fBoarder = kRect.width < 400.0f ? 400.0f : kRect.width;
		
		// If the game is playing, the disable item can't edit the member
		if( Application.isPlaying || m_bLookPreview ){ GUI.enabled = false; }
		
		// If the GameObject Selected is not a Actor and the layer are not selected.
		SetiLayeriNowLayerNum();
		// The warning box is shown only when no actor is selected and no layer is chosen. Its
		// 65-pixel offset then pushes every later section down.
		if( m_kSelectGameObj == null && m_iLayer == -1 )
		{
			// Load the texture of warning
			Texture2D kAlert = CTPluginResource.GetResourceTexture( "Alert" );
			if( kAlert != null )
			{
				// Set the label style
				GUIStyle kLabelStyle = new GUIStyle( ( GUIStyle )"textfield" );
				kLabelStyle.wordWrap = true;
				// The left padding leaves room for the alert icon drawn at x 40: 15 pixels of
				// margin, plus the icon width, plus 5 pixels of gap.
				kLabelStyle.padding = new RectOffset( 15 + kAlert.width + 5, 15, 15, 15 );
				
				// Draw the GUI element
				GUI.Label( new Rect( 25, 0, fBoarder - 50, 58 ) , 
				"Please select a layer to new Actor or Please choose a created Actor in Hierarchy.", kLabelStyle );
			
				GUI.Label( new Rect( 40, 15, kAlert.width, kAlert.height ), kAlert );
				
				fOffest = 65;
			}
		}
		
		// Draw the actor selection section
		if( !SelectLayer( new Rect( 25, 15 + fOffest, fBoarder - 0, 400 ) ) ){ GUI.enabled = false; }
		
		// Draw the loading section
		BeginLoadingArea( new Rect( 25, 40 + fOffest, fBoarder, 600 ) );
		
		GUILayout.BeginArea( m_kPresetRec );
		if( m_kSelectGameObj == null )
		{
			// disable the hide or show function
			m_bLookPreview = false;
			
			GUI.enabled = false;
		}
		
		GUILayout.Label( " 3. Visibility (Open Game view):" , GUILayout.Width( 400 ), GUILayout.Height( 20 ) );
		GUILayout.EndArea();
		
		// Draw the layout of Show/Hide
		DoShowHideSection( m_kShowHideRec );
		
		// Draw the layout of Look at
		DoLookAtSection( m_kLookATRec );
		
		// Restore the enable
		bool bTemp = GUI.enabled;
		// These lines leave GUI.enabled as it was whenever an actor is selected, and force it off
		// only when there is no actor and the preview is running.
		if( m_kSelectGameObj != null ){ GUI.enabled = true; }
		if( m_bLookPreview ){ GUI.enabled = false; }
		if( m_kSelectGameObj != null ){ GUI.enabled = bTemp; }
		
		GUILayout.EndArea();
		
		//if the actor haven't finish Loading Process, disable the 4. Edit Actor Position section
		if( m_kOurCam == null ){ GUI.enabled = false; }
		
		// PositionSection
		GUILayout.BeginArea( new Rect( 25, 360 + fOffest, fBoarder - 80, 20 ) );
		GUILayout.Label( " 4. Edit Actor Position:" );		
		GUILayout.EndArea();
		
		// Moving Position						
		// If not select a game object and create a actor , the 4. Edit Actor Position must disable.
		if( m_kSelectGameObj )
		{
			if( m_kOurCam )
			{
				m_kCamEditor.Set3By3GridFramework( m_kSelectGameObj, m_kOurCam , new Rect( 25, 290 + fOffest, 450, 400 ) );
			}
			else
			{
				m_kCamEditor.Set3By3FakeGridFramework( new Rect( 25, 290 + fOffest, 450, 400 ) );
			}
		}
		else
		{
			m_kCamEditor.Set3By3FakeGridFramework( new Rect( 25, 290 + fOffest, 450, 400 ) );
		}
		
		//  create actor depth
		GUILayout.BeginArea( new Rect( 205, 485 + fOffest, fBoarder - 100, 50 ) );
		GUILayout.Label( "Actor Depth:", GUILayout.Width( 80 ) );
		
		// if select camera exist
		if( m_kOurCam != null )
		{
			// IF Select GameObject Change , reload the Slider value
			if( !object.Equals( m_kPreSelectGameObj , m_kSelectGameObj ) )
			{
				m_fDepth = m_kOurCam.depth;
				m_kPreSelectGameObj = m_kSelectGameObj;
				
				// Get the Camera Scale Y, because the selectGameObj(prefab) has this camera.
				if( m_kSelectGameObj != null )
				{
					Transform kScaleTran = m_kSelectGameObj.transform.FindChild( "CtActor/CtmRoot" );
					if( kScaleTran != null ){ m_fzDepth = kScaleTran.localScale.y; }
				}
			}
			
			// Depth Slider
			float fOldDepth = m_fDepth;
			// The slider and the number field both edit m_fDepth, and the result is then clamped
			// to 0 through 100.
			m_fDepth = GUILayout.HorizontalSlider( m_fDepth, 0, 100, GUILayout.Width( 165 ) );
			m_fDepth = EditorGUI.FloatField( new Rect( 170, 17, 50, 17 ) , m_fDepth );
			
			// MinMax
			if( m_fDepth < 0.0f ){ m_fDepth = 0.0f; }
			if( m_fDepth > 100.0f ){ m_fDepth = 100.0f; }
			
			// An undo entry is recorded only when the value actually changes, so idle repaints
			// leave the undo history untouched.
			if( fOldDepth != m_fDepth )
			{
				Undo.RecordObject( m_kOurCam , "LoadTab" );
				m_kOurCam.depth = m_fDepth;
			}
		}
		else
		{
			// IF Select GameObject Change , reload the Slider value
			if( !object.Equals( m_kPreSelectGameObj , m_kSelectGameObj ) )
			{
				m_kPreSelectGameObj = m_kSelectGameObj;
				
				// Is the selection camera is exist , claer out to -1, disable depth slider value
				if( m_kSelectGameObj == null ) m_iLayer = -1;
				
				// Get the Camera Scale Y, because the selectGameObj(prefab) has this camera.
				if( m_kSelectGameObj != null )
				{
					Transform kScaleTran = m_kSelectGameObj.transform.Find( "CtActor/CtmRoot" );
					if( kScaleTran != null ){ m_fzDepth = kScaleTran.localScale.y; }
				}
			}
			
			// Depth Slider
			// With no camera, a dummy slider and field are drawn so the layout keeps its place.
			// Their values are discarded.
			GUILayout.HorizontalSlider( 0, 0, 2.0f, GUILayout.Width( 165 ) );
			
			EditorGUI.FloatField( new Rect( 170, 20, 50, 17 ) , 0.0f );
		}
		GUILayout.EndArea();
		
		// These blank spaces extend the layout height, so the window can scroll past the
		// absolutely placed areas.
		for( int i =  0 ; i < 100 ; i++ ) EditorGUILayout.Space();
		
		// Get out UnDo or ReDo process
		m_bDoUnDoReDo = false;
	}
	
	/// <summary>
	/// Loading process ( Creat Actor )
	/// </summary>																					
	public void Loading( ref GameObject kSelectGameObj, ref Camera kCTCam ,
						 UnityEngine.Object kActorObj , int iNowLayerNum )
	{
		int iResult = -1;
		CTActorProperty kProp = null;
		
		// Get the Path of actor
		string sPath = AssetDatabase.GetAssetPath( kActorObj );
	
		// Check if extension is CrazyTalk extension.
		if( string.Compare( Path.GetExtension( sPath ), ".uctProject", true ) != 0 &&
			string.Compare( Path.GetExtension( sPath ), ".uctModel", true ) != 0 )
		{
			// Only files ending in .uctProject or .uctModel, in any letter case, are loaded.
			// Anything else returns before the replace question, with nothing created.
			return;
		}		
		
		// If have a gameobject , copy the gameobject component to new gameobject
		if( kSelectGameObj != null )
		{
			// Result 0 means replace, 1 means load without replacing, and 2 means cancel. When
			// nothing is selected, iResult stays -1 and a plain load follows.
			iResult = EditorUtility.DisplayDialogComplex( "CrazyTalk" , " Do you want to replace this Actor? ", 
														" Replace" , " Do Not Replace ", "Cancel" );
			//0:Replace~1:Do Not Replace.~2:Cancel
		}
		// Cancel load project
		if( iResult == 2 ) return;
		
		// for replace actor project 
		GameObject kOrigSelectGameObj = kSelectGameObj;
		
		// load actor process
		CheckModelAndLoad( kActorObj , m_kRootObj , ref kSelectGameObj );
		
		// if load project fail
		if( kSelectGameObj == null ) return;

		// Add box collider must do here
		kSelectGameObj.transform.FindChild( "CtActor/CtmRoot/Face" ).gameObject.AddComponent<BoxCollider>();
		
		// Get the ctactor prop 								
		kProp = kSelectGameObj.GetComponent<CTActorProperty>();
		
		// Set member
		// for replace material
		m_kProperty = kProp;
		
		if( kProp )
		{
			// Set the project path
			kProp.m_sProjectPath = sPath;
		
			// Is the actor is light shader ( the unlit shaders are named "...UnLit..." )
			if( !kSelectGameObj.transform.FindChild( "CtActor/CtmRoot/Face" ).gameObject.GetComponent<SkinnedMeshRenderer>().sharedMaterial.shader.name.Contains( "UnLit" ) )
			{
				kProp.m_bIsLightShader = true;
			}
			else
			{
				kProp.m_bIsLightShader = false;
			}
		
			// Load the state from EditorPrefs
			if( EditorPrefs.HasKey( "StateRegister" ) ){ kProp.m_bStateRegister = 
													 EditorPrefs.GetBool( "StateRegister" ); 
			}
	
			if( EditorPrefs.HasKey( "StateExtension" ) ){ kProp.m_bStateExtension = 
													   EditorPrefs.GetBool( "StateExtension" ); 
			}
	
			if( EditorPrefs.HasKey( "StatePlugin" ) ){ kProp.m_bStatePlugin = 
													EditorPrefs.GetBool( "StatePlugin" ); 
			}
	
			if( EditorPrefs.HasKey( "StateMachine" ) ){ kProp.m_bStateMachine = 
													 EditorPrefs.GetBool( "StateMachine" ); 
			}
		}
		
		// Reset the checkbox of show actor
		m_bShowActor = true;
		
		// Set the name of this actor
		m_sActorName = kSelectGameObj.name;
		
		// Get the most height gameobject. Lest the new gameobject overwrite the old gameobject
		float fMostHeightPos = 0.0f;
		// The lowest y among the selected objects is used, starting from 0, and the new actor's
		// parent is placed 50 units below it. For example, objects at y 10 and -20 put the parent
		// at y -70.
		GameObject[] aSelection = Selection.gameObjects;
		foreach( GameObject kTemp in aSelection )
		{
			if( kTemp.transform.position.y < fMostHeightPos )
			{
				fMostHeightPos = kTemp.transform.position.y;
			}
		}
		
		// Set the new actor's position
		Transform kTran = kSelectGameObj.transform.parent;
		kTran.position = new Vector3( 0, fMostHeightPos - 50, 0 );
		
		// Save the project in my project
		if( InternalEditorUtility.HasPro() )
		{
			SaveInProject( kSelectGameObj );
		}
		
		// Set the acotor layer
		SetActorLayer( iNowLayerNum );
		
		// Create ctmouselookat script and camera
		Camera kExitCam = IdentifyCTObjectMono.FindCTCameraFormmRoot( kSelectGameObj.transform.parent.gameObject );
		
		// A camera is created only when the actor's parent has none. BaseDistance is recorded only
		// for a newly created camera.
		if( kExitCam == null )
		{
			GameObject kCamObj = CUnityGUIFunction.CreatRLCamera( kSelectGameObj , iNowLayerNum );

			kCTCam = kCamObj.GetComponent<Camera>();

			kProp.m_BaseDistance = Vector3.Distance( kCTCam.transform.position , 
													kSelectGameObj.transform.position );
		}
		else
		{
			kCTCam = kExitCam;
		}
		
		// Add ctmouselook script to the actor
		CUnityGUIFunction.SetLayer( kSelectGameObj , iNowLayerNum );

		// Set the parent layer
		if( kSelectGameObj.transform.parent != null )
		{
			CUnityGUIFunction.SetLayer( IdentifyCTObjectMono.FindCTBackGroundGameObject( kSelectGameObj.transform.parent.gameObject ) , iNowLayerNum );
		}
		
		// Replace the original actor
		if( iResult == 0 )
		{
			ReplaceCTActorEditor( kSelectGameObj , kOrigSelectGameObj );
			// The camera made above stays under the root queued for destruction; take the one beside the actor now
			kCTCam = IdentifyCTObjectMono.FindCTCameraFormmRoot( kSelectGameObj.transform.parent.gameObject );
		}
		
		// CamEditor Set
		m_kCamEditor.NewLoad = true;
		
		// Clear the selection of editor
		Selection.activeGameObject = kSelectGameObj;
		
		// Clear the Asset resource
		EditorUtility.UnloadUnusedAssetsIgnoreManagedReferences();
		EditorUtility.UnloadUnusedAssets();
		System.GC.Collect();
	}
	
	/// <summary>
	/// Update the useless gameobject
	/// </summary>																					
	public void DestoryUselessGameObject()
	{
		foreach( GameObject kObj in m_kWaitToDestroy )
		{
			UnityEngine.Object.DestroyImmediate( kObj );
		}
		
		m_kWaitToDestroy.Clear();
	}
	
	/// <summary>
	/// WhenSelect
	/// </summary>																					
	public void TabOnSelectChange()
	{
		// Find the CTActor's gameobject and reload all the component
		FindCTActorAndSetting();
	}
	
	/// <summary>
	/// WhenHierarchy
	/// </summary>																					
	public void TabOnHierachy()
	{
		// Update the tab when the hierarchy changes ( also re-reads a destroyed camera )
		FindCTActorAndSetting();
	}
	
	/// <summary>
	/// Delete this Tab
	/// </summary>																					
	public void TabOnDestroy()
	{
		// delete camera
		if( m_kPreviewCam != null )
		{
			// Clean the Preview Camera
			UnityEngine.Object.DestroyImmediate( m_kPreviewCam.gameObject );
			Resources.UnloadUnusedAssets( );
		}
		
		RemoveLookPreview( this );
	}
	
	/// <summary>
	/// Set the layer 
	/// </summary>																					
	public void SetiLayeriNowLayerNum()
	{
		// The selection is cleared only while the look preview is off. While previewing, the
		// chosen actor is kept even if the hierarchy selection moves.
		if( !IdentifyCTObjectMono.FindCTActorGameObjectFromRoot( Selection.activeGameObject ) && !m_bLookPreview )
		{
			// Only leaving an actor clears the layer: a layer picked with no actor selected stays for the load
			if( m_kSelectGameObj != null ){ m_iLayer = -1; m_iNowLayerNum = -1; }
			// Select GameObject
			m_kSelectGameObj = null;
		}
		
	}
	
	/// <summary>				
	/// Check the resource and load it
	/// </summary>																					
	public bool CheckModelAndLoad( UnityEngine.Object kChildObj, GameObject kRootObj, ref GameObject kSelectGameObj )
	{
		float? fLoadScale = null;
		
		//Check if file type is model or project
		if( kChildObj != null )
		{
			// A .uctModel file goes through the model loader and a .uctProject file through the
			// prefab loader. A null or other asset returns false and leaves kSelectGameObj
			// unchanged.
			if( string.Compare( Path.GetExtension( AssetDatabase.GetAssetPath( kChildObj ) ), ".uctModel", true ) == 0 )
			{
				kSelectGameObj = CUnityGUIFunction.LoadActor( ref kRootObj, kChildObj );
				return true;
			}
			else if( string.Compare( Path.GetExtension( AssetDatabase.GetAssetPath( kChildObj ) ), ".uctProject", true ) == 0 )
			{
				kSelectGameObj = CUnityGUIFunction.LoadProj( ref kRootObj, ref fLoadScale, kChildObj );
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Remove the review
	/// </summary>
	public void NotShowThisTab()
	{
		if( m_kPreviewCam != null )
		{
			// Clean the Preview Camera
			UnityEngine.Object.DestroyImmediate( m_kPreviewCam.gameObject );
			Resources.UnloadUnusedAssets( );
		}
		// Disable the look at mode
		RemoveLookPreview( this );
		m_bLookPreview = false;
	}
	
	/// <summary>
	/// Mssage binding a newcta actor's parent with some other actor
	/// </summary>
	public void BindParentWithSelectGameObj()
	{
		if( m_kSelectGameObj == null || 
		    !m_bLookPreview       ) {return;}
		    
		// Do bind new inactor parent and select game object
		Transform tran = m_kSelectGameObj.transform.parent;
		// While previewing, the actor is re-parented under the transform saved when the preview
		// started, and that transform is hung under the actor's current parent.
		m_kSelectGameObj.transform.parent = m_kParentOfSelectGameTran;
		m_kSelectGameObj.transform.parent.transform.parent = tran;
	}

	/// <summary>
	/// Set back the bone , becase the look preview mode once on , bone will be transformed
	/// </summary>		
	public void SetBoneToSelectGameObj()
	{
		// Bones are restored only when all three saved arrays are present and non-empty.
		// Afterwards the arrays are cleared, so a second call does nothing.
		if( m_kSelectGameObj == null || m_aSaveBonesP == null || m_aSaveBonesR == null || m_aSaveBonesS == null ) return;
		if( m_aSaveBonesP.Length == 0 || m_aSaveBonesR.Length == 0 || m_aSaveBonesS.Length == 0 ) return;
		
		// Do Set back the transform		
		CUnityGUIFunction.ResetBones( ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS );
		
		// Clear the useless data
		m_aSaveBonesP = null;
		m_aSaveBonesR = null;
		m_aSaveBonesS = null;
		
		// Repaint the window
		CUnityGUIFunction.RepaintGameView();
		// Repaint the scene
		SceneView.RepaintAll();
	}
	
	/// <summary>
	/// Clear the tab when the selected actor was destroyed
	/// </summary>
	private void CheckSelectGameObjNull( GameObject kSelectGameObj )
	{
		// A destroyed actor is still referenced but compares equal to null
		if( kSelectGameObj != null || object.ReferenceEquals( kSelectGameObj, null ) ) return;
		
		RemoveLookPreview( this );
		m_bLookPreview = false;
		m_kSelectGameObj = null;
		m_kOurCam = null;
		m_kProperty = null;
		m_kImage = null;
		m_sActorName = "";
	}
	
	/// <summary>
	/// Begin the loading area ( the caller ends it ), then draw the actor info and the loading section in it
	/// </summary>
	private void BeginLoadingArea( Rect kRect )
	{
		// LoadActor leaves kRect open
		LoadActor( kRect );
		DoLoadingActor();
	}
	
	/// <summary>
	/// Undo what turning the look preview on did; does nothing when no preview ran
	/// </summary>
	private static void RemoveLookPreview( LoadTab kTab )
	{
		// Only a preview that ran has saved bones
		if( kTab.m_aSaveBonesP == null ) return;
		
		if( kTab.m_kSelectGameObj != null )
		{
			AvatarShaderControl kShaderControl = kTab.m_kSelectGameObj.GetComponent<AvatarShaderControl>();
			if( kShaderControl != null ) kShaderControl.IsPreview = false;
		}
		
		// Put the background back
		if( kTab.m_kSelectGameObj != null && kTab.m_kSelectGameObj.transform.parent != null )
		{
			GameObject kBackgroundParent = IdentifyCTObjectMono.FindCTBackGroundGameObject( kTab.m_kSelectGameObj.transform.parent.gameObject );
			if( kBackgroundParent != null && kBackgroundParent.GetComponent<CTBackgroundProperty>() != null )
			{
				kBackgroundParent.transform.position = kBackgroundParent.GetComponent<CTBackgroundProperty>().m_kPos;
			}
		}
		
		kTab.SetBoneToSelectGameObj();
		// A destroyed actor keeps its saved bones
		kTab.m_aSaveBonesP = null;
		
		AddLookAtPreview( kTab.m_kLookAtPreviewCallback , false );
		kTab.m_kGameview = null;
		Autorun.m_bIsPreviewing = false;
	}
	
	/// <summary>
	/// Tell the listeners ( the camera editor ) that the look preview starts or ends
	/// </summary>
	private static void AddLookAtPreview( LookAtPreviewDelegate kCallback , bool bIsOn )
	{
		if( kCallback != null ) kCallback( bIsOn );
	}
	
	/// <summary>
	/// Save the actor as a prefab in Assets/Prefabs
	/// </summary>
	private void SaveInProject( GameObject kSelectGameObj )
	{
		if( !Directory.Exists( "Assets/Prefabs" ) ) AssetDatabase.CreateFolder( "Assets", "Prefabs" );
		CUnityGUIFunction.CreatePrefab( kSelectGameObj );
	}
	
	/// <summary>
	/// Put the selected actor, its background and its camera on the layer, and hide the layer from the other cameras
	/// </summary>
	private void SetActorLayer( int iLayer )
	{
		CUnityGUIFunction.SetLayer( m_kSelectGameObj, iLayer );
		if( m_kSelectGameObj != null && m_kSelectGameObj.transform.parent != null )
		{
			CUnityGUIFunction.SetLayer( IdentifyCTObjectMono.FindCTBackGroundGameObject( m_kSelectGameObj.transform.parent.gameObject ), iLayer );
		}
		if( m_kOurCam != null ) m_kOurCam.cullingMask = 1 << iLayer;
		CUnityGUIFunction.AllCamLayerSetting( iLayer );
	}
	
	/// <summary>
	/// The Layer
	/// </summary>																				
	private void LoadActor( Rect kRect )
	{
		// Set the editor view good															
		EditorGUILayout.LabelField( "" , GUILayout.MinWidth( 400 ) );
		
		// create the preview image and some texture
		float fImageWidth = m_kImage == null ? 120 : m_kImage.width * 90 / m_kImage.height;
		
		// Begin to draw the box in LoadTab.cs
		GUILayout.BeginArea( kRect );
		GUIStyle kBoarderStyle = new GUIStyle( ( GUIStyle ) "textfield" );
		kBoarderStyle.border = new RectOffset( 2, 2, 2, 2 );
		kBoarderStyle.normal.background = CTPluginResource.GetResourceTexture( "Border" );
		GUI.Box( new Rect( 20, 85, kRect.width - 25, 110 ), "", kBoarderStyle );
		
		GUILayout.BeginArea( new Rect( 20 + fImageWidth + 25, 100, kRect.width - fImageWidth - 65, 100 ) );
		if( m_bLookPreview == true ) GUI.enabled = false;								
		GUILayout.Label( "Actor Name:" );
		EditorGUILayout.SelectableLabel( m_sActorName, EditorStyles.boldLabel,
								GUILayout.Height(EditorGUIUtility.singleLineHeight));
		GUILayout.Space( 10.0f );
		if( m_kSelectGameObj != null )
		{
			if( m_kProperty )
			{
				m_kStyle.normal.textColor = Color.black;
				m_kStyle.wordWrap = true;
				GUILayout.Label( "Folder Path:" );
				EditorGUILayout.SelectableLabel( m_kProperty.m_kMainFolderPath, EditorStyles.boldLabel,
				GUILayout.Height(EditorGUIUtility.singleLineHeight));
			}
		}
		GUILayout.EndArea();
		
		if( m_kSelectGameObj )
		{
			string sTempName = m_kSelectGameObj.name;
			if( sTempName != m_sActorName )
			{
				m_kSelectGameObj.name = m_sActorName;
			}
		}
		
		// Draw the Thumbnail Image section
		GUILayout.BeginArea( m_kThumbnailImgRec );
		if( m_bLookPreview ) GUI.enabled = false;
		GUILayout.Box( m_kImage , GUILayout.Height( 90 ), GUILayout.Width( fImageWidth ) );
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Set the title of Loading Tag popup
	/// </summary>																				
	private void SetPopupTitleofGameObject( GameObject kGameObj, Dictionary<string, int> aLayerName, string[] aLayerList )
	{
		m_iLayer = -1;
		
		//Find the chooesn layer number and the popup index
		if( m_kSelectGameObj != null )
		{
			string sLayer = LayerMask.LayerToName( m_kSelectGameObj.layer );
			// The loop stops one short of the end because the last entry is the "Add Layer..."
			// item, not a real layer.
			for( int i = 0; i < aLayerList.Length - 1; i++ )
			{
				if( string.Compare( aLayerList[i], sLayer ) == 0 )
				{
					m_iLayer = i;
					m_iNowLayerNum = aLayerName[sLayer];
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Select the layer
	/// </summary>																				
	private bool SelectLayer( Rect kRec )
	{
		GUILayout.BeginArea( kRec );
		// Set the layer
		m_aLayerName.Clear();
		for( int i = 0; i < 32; i++ )
		{
			// Only layers 8 through 31 that have names are listed; layers 0 through 7 are skipped.
			// The i <= -1 check can never be true.
			if( i <= -1 || i >= 8 )
			{
				string tempLayer = LayerMask.LayerToName( i );
				if( tempLayer != "" )
				{
					m_aLayerName.Add(tempLayer, i);
				}
			}
		}
		
		string[] aLayerList = new string[m_aLayerName.Count + 1];
		m_aLayerList = aLayerList;
		m_aLayerName.Keys.CopyTo( aLayerList, 0 );
		
		// List total layer from camera and set the default list to "Add Layer..."
		aLayerList[m_aLayerName.Count] = "Add Layer...";
		
		// Set the title of popup
		if( m_kSelectGameObj != null )
		{
			SetPopupTitleofGameObject( m_kSelectGameObj, m_aLayerName, aLayerList );
		}
		
		int iPrevLayer = m_iLayer;
		
		GUILayout.Label( " 1.Create or Select a layer for the avatar:" );
		GUILayout.BeginArea( new Rect( 17, 20, 250, 20 ) );
		m_iLayer = EditorGUILayout.Popup( "", m_iLayer, aLayerList, EditorStyles.popup, GUILayout.Width( 250 ) );
		GUILayout.EndArea();
		
		// An index past the end is clamped to the "Add Layer..." entry.
		if( m_iLayer >= aLayerList.Length ) m_iLayer = aLayerList.Length - 1;
			
		// Get the first layer name in selctLayerName totalLayerName.
		if( m_iLayer != -1 && m_iLayer != aLayerList.Length - 1 )
		{
			m_iNowLayerNum = m_aLayerName[aLayerList[m_iLayer]];
			// Change layer
			if( m_kSelectGameObj != null && iPrevLayer != m_iLayer )
			{
				m_kSelectGameObj.layer = m_iNowLayerNum;
				SetActorLayer( m_iNowLayerNum );
			}
		}
		
		// If user select Add Layer... auto pop up project's tagManager window.
		if( m_iLayer == aLayerList.Length - 1 )
		{
			// Choosing "Add Layer..." opens the Tags and Layers settings, and the popup then
			// resets to -1, so it never stays selected.
			EditorApplication.ExecuteMenuItem ("Edit/Project Settings/Tags and Layers");
		}	
		
		GUILayout.EndArea();
		
		// Set the Preview Actor and GameObject
		if( m_iLayer != aLayerList.Length - 1 && m_iLayer != -1 )
		{
			return true;
		}
		else
		{
			m_iLayer = -1;
			return false;
		}
	}

	/// <summary>									
	/// Draw the layout of Show/Hide
	/// </summary>																					
	private void DoShowHideSection( Rect kShowHideRec )
	{
		// Begin Show the layout of show/hide
		GUILayout.BeginArea( kShowHideRec );
		
		// Do Show Hide Section
		bool bOldShowActor = m_bShowActor;
		m_bShowActor = GUILayout.Toggle( m_bShowActor, "Show Actor:", GUILayout.Width( 150 ) );
		// if Show Actor change
		if( m_bShowActor ^ bOldShowActor )
		{
			if( m_kSelectGameObj != null )
			{
				// Toggling visibility without a selected actor reverts the checkbox, so the UI
				// cannot disagree with the actor.
				Undo.RecordObject( m_kProperty , "LoadTab" );
				m_kProperty.m_bShowActor = m_bShowActor;
				
				DoShowHidePreset();
			}
			else
			{
				m_bShowActor = bOldShowActor;
			}
		}
		
		// End Show the layout of show/hide
		GUILayout.EndArea();
	}
	
	/// <summary>									
	/// Draw the layout of loading 
	/// </summary>																					
	private void DoLoadingActor()
	{
		// Normal Load
		bool bIsDroped = false;
		
		// Show the layout of loading
		GUILayout.BeginArea( m_kDoLoadingActorRec );
		GUILayout.Label( " 2. Add a CrazyTalk avatar project file:" );
		
		// Get the object by drag and drop
		if( Event.current.type == EventType.DragPerform )
		{
			// A drop counts only inside the object field band, with x between 38 and 380 and y
			// between 15 and 35, matching m_kObjectRegion.
			if( Event.current.mousePosition.x > 38 && 
				Event.current.mousePosition.x < 380 && 
				Event.current.mousePosition.y > 15  )
			{
				if( Event.current.mousePosition.y < 35 )
				{
					bIsDroped = true;
				}
			}
		}
		
		// Drag Drop target
		CUnityGUIFunction.ShowRejectIcon( m_kObjectRegion , Event.current.mousePosition , 0 );
		
		// Create the section
		GUILayout.BeginArea( new Rect( 0 , 18 , 383 , 400 ) );
		
		// If is renewing a actor 						
		if( m_bLookPreview == true )
		{
			GUI.enabled = false;
		}
		
		// Get the project from computer 
		GUILayout.BeginArea( new Rect( 340 , 0 , 25 , 25 ) );
		GUILayout.BeginHorizontal();
		bool bResult = GUILayout.Button( "" , GUIStyle.none , GUILayout.Width( 25 ) , GUILayout.Height(25));
		if( bResult )
		{
			// Create the window
			CTFilterList window = (CTFilterList)EditorWindow.GetWindow( typeof( CTFilterList ) , true , "Select CrazyTalk file", true );
			if( m_bUseDefaultFilterWindowPos )
			{
				Vector2 kPos = CUnityGUIFunction.CTFilterWindowAdjust();
				window.position = new Rect( kPos.x , kPos.y , 200 , 300 );
				m_bUseDefaultFilterWindowPos = false;
			}
			window.SetLoadTab = this;
			Loadingdelegate kLoadingCallback = new Loadingdelegate(Loading);
			window.SetFilterMode = 0;
			
			// Set the call back script
			window.ConnectLoadingActorFunction( kLoadingCallback );
		}
		GUILayout.EndArea();
		
		// Create the object field
		m_kActorObj = EditorGUI.ObjectField( m_kObjectFieldRec , m_kActorObj , typeof( UnityEngine.Object ) , true );	
		
		// Set the gui style
		if( m_bLookPreview )
		{
			if( !Application.isPlaying ){ GUI.enabled = true; }
		}
		
		
		GUILayout.EndHorizontal();
		
		// Set the message
		GUILayout.Space( 20 );
		if( m_bLookPreview ) GUI.enabled = false;
		
		GUILayout.Label( "\t(Please drag and drop your CrazyTalk files here.)" );
		
		// End Show the layout of loading
		GUILayout.EndArea();
		
		GUILayout.EndArea();
		// if draging the DragAndDrop is 
		// With no layer chosen (m_iLayer -1, the section drawn disabled) a drop loads nothing.
		if( bIsDroped && m_iLayer != -1 )
		{
			m_iNowLayerNum = m_aLayerName[ m_aLayerList[ m_iLayer ] ];
			Loading( ref m_kSelectGameObj , ref m_kOurCam , m_kActorObj , m_iNowLayerNum );
			DestoryUselessGameObject();
		}
	}
	
	/// <summary>
	/// Draw the fake look at Section
	/// </summary>
	private void DrawFakeGUIOfLookAT( Rect kRect )
	{
		GUI.enabled = false;
		// Create the section
		GUILayout.BeginArea( kRect );
		
		EditorGUILayout.Popup(  "Look at Mode:",  m_iLookAtMode , m_aOptions, EditorStyles.popup, GUILayout.Width( 365 ) );
		
		// Look at Strength
		GUILayout.BeginHorizontal();
		GUILayout.Label( "Look at Strength:", GUILayout.Width( 145 ) );
		GUILayout.HorizontalSlider( m_fStrenth, 0.0f, 2, GUILayout.Width( 163 ) );
		EditorGUI.FloatField( new Rect( 318, 20, 48, 17 ), m_fStrenth );
		GUILayout.EndHorizontal();
		
		// Look at mouse
		GUILayout.BeginHorizontal();
		GUILayout.Label( "Preview mouse look at:", GUILayout.Width( 145 ) );
		GUILayout.Toggle(  m_bLookPreview , CTPluginResource.GetResourceTexture( "playBT_icon_20x20" ) , "button" , GUILayout.Width( 22 )  , GUILayout.Height(22));
		GUILayout.EndHorizontal();
		
		GUILayout.EndArea();
	}
	
	/// <summary>
	/// Do look at section
	/// </summary>
	private void DoLookAtSection( Rect kRect )
	{
		bool bTemp = GUI.enabled;
		if( m_bLookPreview )
		{
			if( !Application.isPlaying )
			{
				EditorGUIUtility.AddCursorRect( new Rect( 0, 350, 450, 400 ), MouseCursor.Arrow );
				GUI.enabled = true;
			}
		}
		// Set control
		CTMouseLookAt kMouseLookAt = null;
		
		// Look at
		if( m_kSelectGameObj != null )
		{
			if( m_kOurCam != null ) 
			{
				kMouseLookAt = m_kSelectGameObj.GetComponent<CTMouseLookAt>();
				if( kMouseLookAt != null )
				{
					// Create the section
					GUILayout.BeginArea( kRect );
					
					// Look at option
					int iTemp = m_iLookAtMode;
					// The popup shows the component's own mode. An undo entry is recorded only
					// when the user picks a different one.
					m_iLookAtMode = EditorGUILayout.Popup(  "Look at Mode:",  kMouseLookAt.m_nMode , 
															m_aOptions , EditorStyles.popup , GUILayout.Width( 365 ) );
					
					if( iTemp != m_iLookAtMode )
					{
						Undo.RecordObject( kMouseLookAt , "LoadTab" );
						kMouseLookAt.m_nMode = m_iLookAtMode;
					}
					
					// Look at Strength
					GUILayout.BeginHorizontal();
					GUILayout.Label( "Look at Strength:", GUILayout.Width( 145 ) );
					// Strength is re-read from the component each frame, and the user's edit is
					// clamped to 0 through 2.
					m_fStrenth = kMouseLookAt.GetLookStrength();
					float fStrenth = m_fStrenth;
					m_fStrenth = GUILayout.HorizontalSlider( m_fStrenth, 0.0f, 2, GUILayout.Width( 163 ) );
					m_fStrenth = EditorGUI.FloatField( new Rect( 318, 20, 48, 17 ), m_fStrenth );
					if( m_fStrenth < 0 ) m_fStrenth = 0;
					if( m_fStrenth > 2 ) m_fStrenth = 2;
					
					GUILayout.EndHorizontal();
					
					// Look at mouse
					GUILayout.BeginHorizontal();
					bool bDrawGameView = m_bLookPreview;
					GUILayout.Label( "Preview mouse look at:", GUILayout.Width( 145 ) );
					m_bLookPreview = GUILayout.Toggle(  m_bLookPreview , CTPluginResource.GetResourceTexture( ( m_bLookPreview )? "playBT_icon_20x20_click" : "playBT_icon_20x20" ) , "button" , GUILayout.Width( 22 )  , GUILayout.Height(17));
					Autorun.m_bIsPreviewing = m_bLookPreview;
					GUILayout.EndHorizontal();
					
					// Do look at process
					if( ( m_bLookPreview ^ bDrawGameView ) && m_kSelectGameObj != null )
					{
						// Turning the preview on saves the bones, the background position and the
						// parent. Turning it off restores them in the opposite direction.
						if( m_bLookPreview )
						{
							// Get the control script
							AvatarShaderControl kShaderControk = m_kSelectGameObj.GetComponent<AvatarShaderControl>();								
							if( kShaderControk )
							{
								kShaderControk.IsPreview = true;
							}
							
							Selection.activeGameObject = m_kSelectGameObj;
							m_kPreSelectGameObj2 = m_kSelectGameObj;
							
							// Get the original transform data
							CUnityGUIFunction.SaveBones( m_kSelectGameObj, ref m_kBoneTrans, 
												 ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS );
							
							// fixed bounding box side effection
							GameObject kBackgroundParent = IdentifyCTObjectMono.FindCTBackGroundGameObject( m_kSelectGameObj.transform.parent.gameObject );
							if( kBackgroundParent != null )
							{
								CTBackgroundProperty kBackgroundProp = kBackgroundParent.GetComponent<CTBackgroundProperty>();
								if( kBackgroundProp != null )
								{
									// The background position is saved so it can be put back when
									// the preview stops.
									kBackgroundProp.m_kPos = kBackgroundParent.transform.position;
								}
							}
							
							m_kParentOfSelectGameTran = m_kSelectGameObj.transform.parent;

							m_kEditorLookAt.Initial( m_kSelectGameObj , PreviewMode.GameView );
							
							// Set look at callcack script.
							AddLookAtPreview( m_kLookAtPreviewCallback , true );
						}
						else
						{
							// Get the control script
							AvatarShaderControl kShaderControk = m_kSelectGameObj.GetComponent<AvatarShaderControl>();								
							if( kShaderControk != null )
							{
								kShaderControk.IsPreview = false;
							}
							
							if( m_aSaveBonesP != null && m_aSaveBonesR != null && m_aSaveBonesS != null )
							{
								// Do Set back the transform		
								CUnityGUIFunction.ResetBones( ref m_kBoneTrans, ref m_aSaveBonesP, ref m_aSaveBonesR, ref m_aSaveBonesS );
								
								// Clear the useless data
								m_aSaveBonesP = null;
								m_aSaveBonesR = null;
								m_aSaveBonesS = null;
							
								GameObject kBackgroundParent = IdentifyCTObjectMono.FindCTBackGroundGameObject( m_kSelectGameObj.transform.parent.gameObject );
								if( kBackgroundParent != null )
								{
									CTBackgroundProperty kBackgroundProp = kBackgroundParent.GetComponent<CTBackgroundProperty>();
									if( kBackgroundProp != null )
									{
										kBackgroundParent.transform.position = kBackgroundProp.m_kPos;
									}
								}
								
	              				m_kGameview = null;
	              				// Reset the call back script.
	              				AddLookAtPreview( m_kLookAtPreviewCallback , false );
								
							}
						}
					}

					if( fStrenth != m_fStrenth )
					{
						Undo.RecordObject( kMouseLookAt , "LoadTab" );
						kMouseLookAt.SetLookStrength( m_fStrenth );
					}
					
					GUILayout.EndArea();
				}
				
				if( m_bLookPreview )
				{
					// Any playing animation is stopped during the preview, so the mouse look-at
					// drives the pose. This assumes the actor has an Animation component.
					if( m_kSelectGameObj.GetComponent<Animation>().isPlaying ) m_kSelectGameObj.GetComponent<Animation>().Stop();
					if( m_kGameview == null )
					{
						Assembly asm = Assembly.GetAssembly(typeof(EditorWindow));
						Type GameViewType = asm.GetType("UnityEditor.GameView");
						m_kGameview = EditorWindow.GetWindow( GameViewType );
					}
					// repaint
					if( Event.current.type == EventType.Repaint )
					{	
						// Get the mouse position
						Vector3 vecMousePosition = GetGameViewMousePosInEditor( ref m_kGameView );
						
						if( m_kEditorLookAt.IsDataLost() )
						{
							m_kEditorLookAt.Initial( m_kSelectGameObj , PreviewMode.GameView );
						}
						
						// Do look at process
						m_kEditorLookAt.UpdateAnimationWithLookAt( m_kOurCam.gameObject , vecMousePosition , "null" );
					}
					
					SceneView.RepaintAll();
				}
			}
		}
		
		//if the select actor haven't finish Loading Process, disable the look at section
		if( m_kSelectGameObj == null || m_kOurCam == null || kMouseLookAt == null )
		{
			DrawFakeGUIOfLookAT( kRect );
		}
		
		if( m_bLookPreview )
		{
			GUI.enabled = bTemp;
		}
	}
	
	/// <summary>
	/// Get the mouse position in game view window which in editor
	/// </summary>
	private Vector3 GetGameViewMousePosInEditor( ref EditorWindow kGameObj )
	{
		if( kGameObj == null )
		{
			Assembly asm = Assembly.GetAssembly(typeof(EditorWindow));
			Type GameViewType = asm.GetType("UnityEditor.GameView");
			kGameObj = EditorWindow.GetWindow( GameViewType );
		}
		if( kGameObj == null ) return Vector3.zero;
		
		// Get the mouse position
		Vector2 vecMousePosition = Event.current.mousePosition;
				
		//Gets the cursor position by screen.
		Vector2 screenCursorPos = GUIUtility.GUIToScreenPoint(vecMousePosition);
		
		// calculate the editor view 
		float fHeight = kGameObj.position.height;
			
		// calculate the view position of editor 
		Vector2 vecViewopPosition = Vector2.zero;
		vecViewopPosition.x = kGameObj.position.x;
		// The origin is the bottom-left of the game view, so y is measured upward. For example, a
		// cursor 30 pixels above the view's bottom edge gives y 30 after the negation below.
		vecViewopPosition.y = kGameObj.position.y + fHeight;
		
		// Set the cursor position by editor game view screen
		screenCursorPos -= vecViewopPosition;
		
		// New a vector3 for the prepare of mouse position
		Vector3 vecMousePositionInEditor = Vector3.zero;
		
		// Set the mouse position in editor
		vecMousePositionInEditor[ 0 ] = screenCursorPos.x;
		vecMousePositionInEditor[ 1 ] = -screenCursorPos.y;
		vecMousePositionInEditor[ 2 ] = 0.0f;
		
		return vecMousePositionInEditor;
	}
	
	/// <summary>
	/// Show/Hide actor process
	/// </summary>
	private void DoShowHidePreset()
	{
		if( m_kProperty )
		{
			m_kProperty.m_bShowActor = m_bShowActor;
		}

		if( m_bShowActor ) 
		{
			CUnityGUIFunction.EditorRestoreOpacity( m_kSelectGameObj );
		}
		else
		{
			CUnityGUIFunction.EditorFade( m_kSelectGameObj , 0 );
		}
	}
	
	/// <summary>
	/// Calculate the face scale between two actors
	/// </summary>
	private float FaceCalculateScale( GameObject kTarget, GameObject kSource ) 
	{
		if( kTarget == null || kSource == null ) return 1.0f;
		
		// Get the face , who has the skinmesh renderer
		GameObject kTargetFace = kTarget.transform.FindChild( "CtActor/CtmRoot/Face" ).gameObject;
		GameObject kSourceFace = kSource.transform.FindChild( "CtActor/CtmRoot/Face" ).gameObject;
		
		if( kTargetFace == null || kSourceFace == null ) return 1.0f;

		// Get the skinmesh renderer
		SkinnedMeshRenderer kTargetRender = kTargetFace.GetComponent<SkinnedMeshRenderer>();
		SkinnedMeshRenderer kSourceRender = kSourceFace.GetComponent<SkinnedMeshRenderer>();
		
		if( kTargetRender == null || kSourceRender == null ) return 1.0f;

		// Respond the scale
		float fTargetScaleY = kTargetRender.bounds.size.y;
		float fSourceScaleY = kSourceRender.bounds.size.y;
		
		// The result is target height over source height, so a 2.0 face over a 1.0 face gives 2.0.
		// A zero source height gives infinity or NaN, and the check below only catches values at
		// or below zero.
		float fScale = fTargetScaleY / fSourceScaleY;
		if( fScale <= 0 )fScale = 1;

		return fScale;
	}

	/// <summary>
	/// Resize background for new prefab
	/// </summary>
	private void ResizeBackGround( GameObject kNewBackGround, GameObject kOriBackGround )
	{
		if( kNewBackGround == null || kOriBackGround == null ) return;
		
		MeshFilter kTargetMesh = kNewBackGround.GetComponent<MeshFilter>();
		MeshFilter kSourceMesh = kOriBackGround.GetComponent<MeshFilter>();
		
		if( kTargetMesh == null || kSourceMesh == null ) return;
		if( kTargetMesh.sharedMesh == null || kSourceMesh.sharedMesh == null ) return;

		// Respond the scale
		Vector3 vecSize = new Vector3();
		
		// The source mesh bounds are divided by the target mesh bounds on each axis. A zero target
		// size on an axis zeroes that axis scale rather than dividing by zero.
		float fMeshScaleX = ( ( kSourceMesh.sharedMesh.bounds.size.x ) / ( kTargetMesh.sharedMesh.bounds.size.x ) );
		fMeshScaleX = kTargetMesh.sharedMesh.bounds.size.x == 0 ? 0 : fMeshScaleX;
		
		float fMeshScaleY = ( kSourceMesh.sharedMesh.bounds.size.y ) / ( kTargetMesh.sharedMesh.bounds.size.y );
		fMeshScaleY = kTargetMesh.sharedMesh.bounds.size.y == 0 ? 0 : fMeshScaleY;

		float fMeshScaleZ = ( kSourceMesh.sharedMesh.bounds.size.z ) / ( kTargetMesh.sharedMesh.bounds.size.z );
		fMeshScaleZ = kTargetMesh.sharedMesh.bounds.size.z == 0 ? 0 : fMeshScaleZ;
		
		// New local scale is the current local scale times the bounds ratio. For example, a local
		// x of 1 and bounds of 10 over 5 give 2.
		vecSize.x = kNewBackGround.transform.localScale.x * fMeshScaleX;
		vecSize.y = kNewBackGround.transform.localScale.y * fMeshScaleY;
		vecSize.z = kNewBackGround.transform.localScale.z * fMeshScaleZ;
		kNewBackGround.transform.localScale = vecSize;
	}
	
	/// <summary>
	/// Resize actor local scale
	/// </summary>
	private void ResizeActor( GameObject kNewActor , GameObject kOrigActor )
	{
		GameObject kTarget = kNewActor;
		
		// Get the superman
		if( kTarget != null )
		{
			// The original actor is passed as the target, so the new actor is scaled by original
			// face height over new face height. For example, an original face of 3 and a new one
			// of 1.5 multiply the new local scale by 2.
			kTarget.transform.localScale *= FaceCalculateScale( kOrigActor, kNewActor );
		}
	}
	
	/// <summary>
	/// Copy components from orignal source to target
	/// </summary>
	private void CopyComPonents( GameObject kNewActor, GameObject kOrigActor )
	{
		if( kNewActor == null || kOrigActor == null ) return;
		
		// Get Components
		Component[] kComponents = kOrigActor.GetComponents<Component>();
		
		foreach( Component kComponent in kComponents )
		{
			if( kComponent == null )continue;
			
			// Get the type name
			string sComponentText = kComponent.ToString();
			// ToString on a component yields "name (Type)"; skipping the name plus one space and
			// then trimming the first and last characters leaves the bare type name, which the
			// exclusion list below is matched against.
			string sTypeName = sComponentText.Substring( kComponent.name.Length + 1 );
			// This assumes the ToString format holds; a component whose text is shorter than the
			// name plus the parentheses would make Substring throw.
			sTypeName = sTypeName.Substring( 1, sTypeName.Length - 2 );
			
			// Not copy CTActorProperty component because is already add
			// Not copy RLKeyframe because call another Copy function do
			// Not copy CTPluginAPI because is in script memory and need remove.
			// not copy Animation because we must re-add with CTUB Animation which will be copy in CopyCTMotion
			if( string.Compare( sTypeName, "CTActorProperty" ) == 0 ||
				string.Compare( sTypeName, "ZendaNix.CTUBAnimation" ) == 0 ||
				string.Compare( sTypeName, "ZendaNix.RLKeyframeControl" ) == 0 ||
				string.Compare( sTypeName, "ZendaNix.CTMouseLookAt" ) == 0 ||
				string.Compare( sTypeName, "CTPluginAPI" ) == 0 ||
				string.Compare( sTypeName, "UnityEngine.Animation" ) == 0 ||
				string.Compare( sTypeName, "UnityEngine.AudioSource" ) == 0 || 
				string.Compare( sTypeName, "CTReferee" ) == 0 ||
				string.Compare( sTypeName, "AvatarShaderControl" ) == 0
				)
			{
				continue;
			}

			ComponentUtility.CopyComponent( kComponent );
			ComponentUtility.PasteComponentAsNew( kNewActor );
		}
		
		// Resize CTMouseLookAt Strenth
		CTMouseLookAt kNewMouseLookAt = kNewActor.GetComponent<CTMouseLookAt>();
		CTMouseLookAt kOriMouseLookAt = kOrigActor.GetComponent<CTMouseLookAt>();
		CTActorProperty kOrigProp = kOrigActor.GetComponent<CTActorProperty>();
		
		if( kNewMouseLookAt != null && kOriMouseLookAt != null )
		{
			kNewMouseLookAt.m_nMode = kOriMouseLookAt.m_nMode;
			kNewMouseLookAt.SetLookStrength( kOriMouseLookAt.GetLookStrength() );
		}

		//Respond the basedistance
		CTActorProperty kNewProp = kNewActor.GetComponent<CTActorProperty>();
		
		// set the new character's visibility
		if( kNewProp != null )
		{
			if( kOrigProp != null )
			{	
				kNewProp.m_BaseDistance = kOrigProp.m_BaseDistance;
				kNewProp.m_bShowActor = kOrigProp.m_bShowActor;
				if( !kNewProp.m_bShowActor )
				{
					CUnityGUIFunction.EditorFade( kNewActor, 0.0f );
				}else{
					CUnityGUIFunction.EditorRestoreOpacity( kNewActor );
				}
			}
		}
		
		// Get the shadercontrol
		AvatarShaderControl kOrigAvatarShaderControl = kOrigActor.GetComponent<AvatarShaderControl>();
		AvatarShaderControl kNewAvatarShaderControl = kNewActor.GetComponent<AvatarShaderControl>();
		if( kOrigAvatarShaderControl != null )
		{
			kNewAvatarShaderControl.IsIlluminatedShder = kOrigAvatarShaderControl.IsIlluminatedShder;
			// The shader path follows the editor flag copied from the original actor, and both
			// paths pass the Direct3D 11 player setting.
			if( kNewAvatarShaderControl.IsIlluminatedShder )
			{
				IdentifyCTObjectMono.ChangeToLightShaderPath( kNewActor , PlayerSettings.useDirect3D11 );
			}
			else
			{
				IdentifyCTObjectMono.ChangeToUnLightShaderPath( kNewActor , PlayerSettings.useDirect3D11 );
			}
		}
	}
	
	/// <summary>
	/// Copy components from orignal source to target
	/// </summary>
	private void ReplaceBackground( GameObject kNewActor, GameObject kOrigActor )
	{
		if( kNewActor == null || kOrigActor == null ) return;
		
		Transform kNTransform = kNewActor.transform.parent;
		
		Transform kOTransform = kOrigActor.transform.parent;
		
		// If the father or the other father's father is null , stop
		if( kNTransform == null || kOTransform == null ) return;
		
		// If the father's father is null
		GameObject kNewBackground = IdentifyCTObjectMono.FindCTBackGroundGameObject( kNTransform.gameObject );
		GameObject kOriBackGround = IdentifyCTObjectMono.FindCTBackGroundGameObject( kOTransform.gameObject );
		
		if( kOriBackGround != null && kNewBackground != null )
		{
			// Copy the position and rotation to new kgameobject from source
			kNewBackground.transform.position = kOriBackGround.transform.position;
			kNewBackground.transform.rotation = kOriBackGround.transform.rotation;
			// Change to the source partent
			kNewBackground.transform.parent = kOriBackGround.transform.parent;
			// Change the layer to soucre
			kNewBackground.layer = kOriBackGround.layer;
			kNewBackground.tag = kOriBackGround.tag;
			
			// Add to Destroy
			m_kWaitToDestroy.Add( kOriBackGround );
		}
		else if( kOriBackGround == null )
		{
			// if source must be create a gameobject but not find the gameobject
			if( kNewBackground != null ) 
			{
				// There is no old background, so the new background moves under the original
				// actor's parent while keeping its own local position and rotation.
				Vector3 vecPos = kNewBackground.transform.localPosition;
				Quaternion vecRot = kNewBackground.transform.localRotation;
				
				// Change to the source partent
				kNewBackground.transform.parent = kOTransform;
				// Copy the position and rotation to new kgameobject from source
				kNewBackground.transform.localPosition = vecPos;
				kNewBackground.transform.localRotation = vecRot;
				// Change the layer to soucre
				kNewBackground.layer = kOrigActor.layer;
			} 
		}
	}
	
	/// <summary>
	/// Copy CT Motion component
	/// </summary>
	private void ReplaceCTMotion( GameObject kNewActor, GameObject kOrigActor )
	{
		CTUBAnimation[] kMotions = kOrigActor.GetComponents<CTUBAnimation>();
		CTActorProperty kOriCTActorProperty = kOrigActor.GetComponent<CTActorProperty>();
		
		// Save the bone postion for animation undo
		Transform[] aBoneTrans = kNewActor.GetComponentsInChildren<Transform>();
		Vector3[] vecSavePositions = new Vector3[aBoneTrans.Length];
		Quaternion[] vecSaveRotations = new Quaternion[aBoneTrans.Length];
		Vector3[] vecSaveScales = new Vector3[aBoneTrans.Length];
		
		// World position, world rotation and local scale are saved for every child transform.
		// Adding and copying motions can pose the bones, and the same transforms are restored
		// afterwards.
		for( int i = 0 ; i < aBoneTrans.Length ; i++ )
		{
			vecSavePositions[ i ] = aBoneTrans[ i ].position;
			vecSaveRotations[ i ] = aBoneTrans[ i ].rotation;
			vecSaveScales[ i ] = aBoneTrans[ i ].localScale;
		}
		
		for( int i = 0 ; i < kMotions.Length ; i++ )
		{
			CTUBAnimation kMotion = null;
			// iCount reaches iTotal only when the loop runs without a break, which means no motion
			// with the same file name exists yet and a new one must be added.
			int iCount = 0, iTotal = kNewActor.GetComponents<CTUBAnimation>().Length;

			// serch if the new actor has the same ctmotion and break it
			foreach( CTUBAnimation kTemp in kNewActor.GetComponents<CTUBAnimation>() )
			{
				if( kTemp.MotionName == kMotions[ i ].MotionName )
				{
					kMotion = kTemp;
					break;
				}
				++iCount;
			}

			// if not has the same ctmotion , new it.
			if( iCount == iTotal ) kMotion = kNewActor.AddComponent<CTUBAnimation>();						
			
			// copy the ctmotion
			kMotions[ i ].CopyTo( kMotion );
			kMotion.AddAnimationClip();

			// Prevent the animation clip haven't wrape mode							
			if( kMotion.m_Channel == "Idle" )
			{
				kNewActor.GetComponent<Animation>()[ kMotions[ i ].MotionName ].wrapMode = WrapMode.Loop;
			}
			else
			{
				kNewActor.GetComponent<Animation>()[ kMotions[ i ].MotionName ].wrapMode = WrapMode.Once;
			}
		}
		
		// Set the orginal position
		for( int i = 0 ; i < aBoneTrans.Length ; i++ )
		{
			aBoneTrans[i].position = vecSavePositions[i];
			aBoneTrans[i].rotation = vecSaveRotations[i];
			aBoneTrans[i].localScale = vecSaveScales[i];
		}
		
		// Copy the audio folder and animation folder to selected
		if( kOriCTActorProperty != null )
		{			
			// Get the original project path, target project path, target animation path
			string sOriProjectPath = kOriCTActorProperty.m_kMainFolderPath;
			string sProjectPath = kNewActor.GetComponent<CTActorProperty>().m_kMainFolderPath;
			string sProjectRoot = Path.GetFileName( sProjectPath );
			// If the audio folder is not created , create it
			if( !Directory.Exists( sProjectPath + "/Audio"  ) )
			{
				Directory.CreateDirectory( sProjectPath + "/Audio");
			}
			
			// Find the old CrazyTalk actor audio file
			if( Directory.Exists( sOriProjectPath ) )
			{
				string[] sFolders = Directory.GetDirectories( sOriProjectPath );
				foreach( string sFolder in sFolders )
				{
					DirectoryInfo di = new DirectoryInfo( sFolder );
					string sPart = di.Name;
					
					if( sPart == "Audio" )
					{
						string[] sFiles = Directory.GetFiles( sFolder );
						foreach( string sFile in sFiles )
						{
							// Find wav file
							if( string.Compare( Path.GetExtension( sFile ), ".wav" ) == 0 )
							{
								// Get the target project audio file path
								string sDest = sProjectPath + "/Audio/" + Path.GetFileName( sFile );
								
								// if not find this audio in target project path , do copy
								if( !File.Exists( sDest ) )
								{
									// The old actor's clip is cleared before its wav is copied
									// into the new project's Audio folder. Files already present
									// at the destination are never overwritten.
									kOrigActor.GetComponent<AudioSource>().clip = null;
									AssetDatabase.CopyAsset( sFile , sDest );
								}
							}
						}
					}
				}
			}
				
			// Copy animations
			CUnityGUIFunction.SaveAnimation( kNewActor, sProjectRoot + "/Animation" );
			
			// Refresh the asset path
			AssetDatabase.Refresh();
		}
	}

	/// <summary>
	/// Destory the old CrazyTalk actor
	/// </summary>
	private void ReplaceCTActorEditor( GameObject kNewActor, GameObject kOrigActor )
	{
		// Call the destory process in CameraEditor
		CameraEditor.DestoryCTActorEditor( new GameObject[] { kOrigActor } );

		// Update the camera editor control
		m_kCamEditor.SetInspectPosChangeViewPortPos();
		
		// Show the replacing info
		CUnityGUIFunction.DrawPressBar( "Replacing", 0.0f );
		
		// The original CrazyTalk actors's father
		Transform kNTransform = kNewActor.transform.parent;
		
		// If have something wrong , stop.
		if( kOrigActor == null || kOrigActor.transform.parent == null ) 
		{
			EditorUtility.ClearProgressBar();
			EditorUtility.DisplayDialog( "CrazyTalk", "Hierarchy Structure error", "OK" );
			return;
		}
		
		// Do copy Background				
		CUnityGUIFunction.DrawPressBar( "Replacing Background" , 0.2f );
		ReplaceBackground( kNewActor, kOrigActor );

		// Do copy CTMotion //need to be before of component copy( Because CTActorProperty's CHanged )
		CUnityGUIFunction.DrawPressBar( "Replacing Animation" , 0.7f );	
		// Motions are replaced before components are copied, because the copy step changes the
		// CTActorProperty values that this step reads.
		ReplaceCTMotion( kNewActor , kOrigActor );							
		
		// Do copy component into orignal source actor's face skin mesh renderer, physique renderer, box collider
		CUnityGUIFunction.DrawPressBar( "Replacing Components" , 1.0f );										
		CopyComPonents( kNewActor , kOrigActor );								
		
		// Resize
		ResizeActor( kNewActor , kOrigActor );				
		
		// Copy the orignal source actor's info to new actor
		kNewActor.layer = kOrigActor.layer;
		kNewActor.tag = kOrigActor.tag;
		// The parent position is copied first. Then the actor is re-parented under the original
		// parent and takes the original world position and rotation.
		kNewActor.transform.parent.position = kOrigActor.transform.parent.position;
		kNewActor.transform.parent = kOrigActor.transform.parent;
		kNewActor.transform.position = kOrigActor.transform.position;
		kNewActor.transform.rotation = kOrigActor.transform.rotation;
		
		// Add to destory 
		if( kNTransform != null )
		{
			// The new actor's old parent and the original actor are queued, not destroyed right
			// away. DestoryUselessGameObject later destroys everything queued with
			// DestroyImmediate and empties the list.
			m_kWaitToDestroy.Add( kNTransform.gameObject );
		}
		
		// Add to destory game object 
		m_kWaitToDestroy.Add( kOrigActor );
		
		EditorUtility.ClearProgressBar();

		// Refresh the project
		AssetDatabase.Refresh();
		
		// Clear the memery
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Find all in control
	/// </summary>
	private void FindCTActorAndSetting()
	{
		GameObject kBackupGameObj = m_kSelectGameObj;
		
		if( !Application.isPlaying && m_bLookPreview == false )
		{
			// Get the selection game object
			m_kSelectGameObj = IdentifyCTObjectMono.FindCTActorGameObjectFromRoot( Selection.activeGameObject );
		}
		
		if( m_kSelectGameObj != null )
		{
			// if select gameobject changed -> new gameobject are comfirm
			if( !object.Equals( kBackupGameObj , m_kSelectGameObj ) )
			{
				// Set the member
				// Get the valuable only for first time 
				m_kProperty = m_kSelectGameObj.GetComponent<CTActorProperty>();
				if( m_kProperty != null ){m_bShowActor = m_kProperty.m_bShowActor;}
				m_kSelectParent = m_kSelectGameObj.transform.parent;
				if( m_kSelectParent != null ){ m_kOurCam = IdentifyCTObjectMono.FindCTCameraFormmRoot( m_kSelectGameObj.transform.parent.gameObject ); }
			}
		}
		
		if( m_kSelectGameObj == null )
		{
			// Clear all data first time
			kBackupGameObj	= m_kSelectGameObj;
	
			// Clear all data first time
			m_kImage = null;
			m_sActorName = "";
			m_kActorObj = null;
			m_bShowActor = false;
			m_fStrenth = 0.0f;
			m_fzDepth = 0.1f;
				
			// Set the member
			m_kOurCam = null;
			return;
		}
		
		// Get the texture image	
		Transform kFace = m_kSelectGameObj.transform.Find( "CtActor/CtmRoot/Face" );
		if( kFace != null )
		{
			if( kFace.GetComponent<Renderer>() != null )
			{ 
				if( kFace.GetComponent<Renderer>().sharedMaterial != null )
				{
					m_kImage = kFace.GetComponent<Renderer>().sharedMaterial.mainTexture as Texture2D;
				}
			}
		}
		
		// Get the name
		m_sActorName = m_kSelectGameObj.name;

		// Get the Camera Scale Y, because the selectGameObj(prefab) has this camera ( the  first time )
		if( m_kOurCam == null && m_kSelectGameObj != null )
		{
			if( m_kSelectGameObj.transform.parent != null ) 
			{
				m_kOurCam = IdentifyCTObjectMono.FindCTCameraFormmRoot( m_kSelectGameObj.transform.parent.gameObject );
			}
		}
		
		// Get the object from project
		if( m_kProperty != null )
		{
			// Get the actor object
			m_kActorObj = AssetDatabase.LoadAssetAtPath( m_kProperty.m_sProjectPath , typeof(UnityEngine.Object));
		}
	}
	
	/// <summary>
	/// Move the directory
	/// </summary>
	private void MoveDirectory( string[] kSource, string kTarget )
	{
		// Files are moved depth-first using a stack. .anim and .meta files are left behind, and
		// files already at the target are not overwritten. The first source folder is then deleted
		// recursively, along with anything that was left in it.
		if( kSource.Length == 0 ) return;
		
		Stack<Folders> kFolders = new Stack<Folders>();
				
		foreach( string kS in kSource )
		{
			kFolders.Push( new Folders( kS, kTarget ) );
		}
		
		while( kFolders.Count > 0 )
		{
			// Get the folder
			Folders kCurrentFolder = kFolders.Pop();
			
			// Get the selected folder name
			string sFolderName = Path.GetFileName( kCurrentFolder.Source );
	
			// Create the folder
			DirectoryInfo kTargetFolders = Directory.CreateDirectory( kCurrentFolder.Target + "/" + sFolderName );
			foreach( string kCurrentFile in Directory.GetFiles( kCurrentFolder.Source, "*.*" ) )
			{
				// Check if file type is anim or meta
				if( string.Compare( Path.GetExtension( kCurrentFile ), ".anim" ) != 0 )
				{
					if( string.Compare( Path.GetExtension( kCurrentFile ), ".meta" ) != 0 )
					{
						// Get the path
						string kTargetFile = Path.Combine( kCurrentFolder.Target + "/" + sFolderName, Path.GetFileName( kCurrentFile ) );
					
						// Move the file
						if( !File.Exists( kTargetFile ) )
						{
							FileUtil.MoveFileOrDirectory( kCurrentFile, kTargetFile );
						}
					}
				}
			}

			foreach( string kCurrentFolders in Directory.GetDirectories( kCurrentFolder.Source ) )
			{
				// Set the search path
				kFolders.Push( new Folders( kCurrentFolders, kCurrentFolder.Target + "/" + sFolderName ) );
			}
		}
		
		// Delete the directory
		Directory.Delete( kSource[0], true );
	}

	/// <summary>
	/// Do the UnDo or ReDo process
	/// </summary>
	public void UnDoReDoProcess( string kCommand )
	{
		// The tab state is resynced from the components after an undo or redo. This assumes the
		// look-at component, the property and the camera all exist.
		if( !m_kSelectGameObj ) return;
		// The flag stays true until the end of the next CreatLoadingTag pass, which clears it.
		m_bDoUnDoReDo = true; 
		
		m_kCamEditor.UnDoReDoProcess( kCommand );
		
		CTMouseLookAt kMouseLook = m_kSelectGameObj.GetComponent<CTMouseLookAt>();
		m_iLookAtMode = kMouseLook.m_nMode;

		m_bShowActor = m_kProperty.m_bShowActor;
		DoShowHidePreset();
		
		m_fDepth = m_kOurCam.depth;
	}
	
	public Camera GetPreviewCamera()
	{
		return m_kPreviewCam;
	}
	
	public bool LookPreview
	{
		get{return m_bLookPreview;}
	}
	
	public int NowLayerNum
	{	
		get{return m_iNowLayerNum;}
		set{m_iNowLayerNum = value;}
	}
	
	public GameObject SelectGameObj
	{
		get{return m_kSelectGameObj;}
	}
	
	public CameraEditor CameEditor
	{
		get{ return m_kCamEditor; }
	}
	
	public int LayerNumInPopUp
	{
		get{ return m_iLayer; }
	}
	
	public LookAtPreviewDelegate PreviewDelegate
	{
		get{ return m_kLookAtPreviewCallback;}
		set{ m_kLookAtPreviewCallback = value; }
	}
	
	public bool IsDragDepthSlider
	{	
		get{ return m_bDragDepthSlider;}
	}
	
	#region Depth Slider
	
	[SerializeField]
	private bool                  m_bLookPreview     = false;
	
	// preset's member
	private string[]              m_aOptions 	       = new string[3] { "Off", "Game View Mode", "Full Screen" };
	private int                   m_iLookAtMode      = (int)LookAtMode.FullScreen;
	
	// Call Back of look at preview
	[SerializeField]
	private LookAtPreviewDelegate		m_kLookAtPreviewCallback = null;
	
	private EditorWindow		  m_kGameview 	     = null;
	[SerializeField]
	private Camera                m_kPreviewCam	     = null;

	[SerializeField]
	private float				  m_fStrenth 		 = 1.0f;
	
	// workspace member
	[SerializeField]
	private Camera                m_kOurCam	         = null;
	[SerializeField]
	private GameObject				m_kSelectGameObj  	 = null;
	[SerializeField]
	private GameObject				m_kPreSelectGameObj  = null;
	[SerializeField]
	private GameObject            m_kSelectObj  	     = null;
	[SerializeField]
	private GameObject            m_kPreSelectGameObj2 = null;
	[SerializeField]
	private Transform             m_kSelectParent 	     = null;
	private Transform             m_kParentOfSelectGameTran = null;
	private Texture2D             m_kImage;
	private string[]              m_aLayerList         = null;
	private UnityEngine.Object    m_kActorObj          = null;
	private bool                  m_bDragDepthSlider   = false;
	private GameObject            m_kRootObj           = null;
	private Dictionary<string, int> m_aLayerName  	   = new Dictionary<string, int>();
	[SerializeField]
	private int					  m_iLayer 			   = -1;
	[SerializeField]
	private int                   m_iNowLayerNum       = -1;
	[SerializeField]
	private EditorWindow          m_kGameView          = null;
	
	// Virtual NodeandLink
	[SerializeField]
	private Transform[]			 m_kBoneTrans 		 = null;
	[SerializeField]
	private Vector3[]            m_aSaveBonesP;
	[SerializeField]
	private Quaternion[]         m_aSaveBonesR;
	[SerializeField]
	private Vector3[]            m_aSaveBonesS;
	
	// preset
	[SerializeField]
	private bool				 m_bShowActor  = true;
	
	// Style
	private GUIStyle              m_kStyle = new GUIStyle();

	private List<GameObject>      m_kWaitToDestroy   = new List<GameObject> ();
	private float                 m_fDepth = -1.0f;
	private bool                  m_bDoUnDoReDo = false;
	private bool                  m_bUseDefaultFilterWindowPos = true;
	private float				  m_fzDepth = 0.1f;
	
	#endregion
	
	#region General member
	private CTActorProperty		  m_kProperty = null;
	
	#endregion
	
	#region Window 
	// For the layout of Loading gui
	private Rect m_kDoLoadingActorRec = new Rect( 0, 25, 400, 200 ), 
				 m_kObjectFieldRec    = new Rect( 20, 0, 340, 17 ),
				 m_kThumbnailImgRec   = new Rect( 30, 95, 200, 200 ),
				 m_kPresetRec         = new Rect( 0, 210, 400, 100 ),
				 m_kShowHideRec       = new Rect( 20, 230, 400, 100 ),
				 m_kLookATRec         = new Rect( 34, 247, 370, 80  ),
				 m_kShaderRec         = new Rect( 20, 303, 370, 80  ),
				 m_kSZDepthRec        = new Rect( 20, 320, 400, 80  ),
				 m_kObjectRegion      = new Rect( 38, 16, 380, 25 );
	private CameraEditor 		  m_kCamEditor 		 = new CameraEditor();
	private string				  m_sActorName = "";
	
	private EditorLookAtControl m_kEditorLookAt    = new EditorLookAtControl();
	
	#endregion
}

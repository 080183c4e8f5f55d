/*
 * Utility window that lets the user pick a named user layer, or open the Tags and Layers settings
 * to add one, and then loads the stored file into a new avatar on that layer through
 * LoadTab.Loading. The caller sets Camera and UCTFile before the window draws. Each OnGUI rebuilds
 * the layer list and maps the popup index to a layer number. Apply then loads and closes the
 * window.
 */
using UnityEngine;
using UnityEditor;
using System;
using System.Collections.Generic;
using Bootstrap;

public class AddLayerWindow : EditorWindow {
	
	[SerializeField]
    private GameObject m_kSelectGameObj = null;	
	private UnityEngine.Object	m_kObj		= null;
	private Camera				m_kCam		= null;
	
	private Dictionary<string, int> m_aLayerName = new Dictionary<string, int>();
    
    [SerializeField]
	private int			m_iLayer = -1;
	[SerializeField]
	private int			m_iNowLayerNum = -1;

    public Camera Camera {
        set { m_kCam = value; }
    }
    public UnityEngine.Object UCTFile {
        set { m_kObj = value; }
    }

    void OnGUI()
    {     
		m_aLayerName.Clear();
		
		int			i;		
		string		strName;
		// Since i starts at 0, only indices 8 to 31 pass the test, and unnamed layers are skipped.
		for (i = 0; i < 32; ++i )
		{
			if (i <= -1 || i >= 8)
		    {
				strName = LayerMask.LayerToName(i);
				if (strName != "")
				{
					m_aLayerName.Add(strName, i);
				}
			}
		}
		
		// Layer names come first, in the dictionary's key order. With layers 8 and 9 named, the
		// array has three entries and index 2 is the "Add Layer..." entry.
		string[] strLayers = new string[m_aLayerName.Count + 1];
		m_aLayerName.Keys.CopyTo(strLayers, 0);
		strLayers[m_aLayerName.Count] = "Add Layer...";

		GUILayout.Label(" 1.Create or Select a layer for the avatar:");		
		int iPrevLayer = m_iLayer;
		GUILayout.BeginArea(new Rect(17, 25, 250, 20));
		m_iLayer = EditorGUILayout.Popup("", m_iLayer, strLayers, EditorStyles.popup, GUILayout.Width(250));
		GUILayout.EndArea();
				
		if ( m_iLayer >= strLayers.Length )
			m_iLayer = strLayers.Length - 1;
		
		if ( m_iLayer != -1 && m_iLayer != (strLayers.Length - 1) )
		{
			m_iNowLayerNum = m_aLayerName[ strLayers[m_iLayer] ];		
		}
				
		// Choosing the last entry opens the Tags and Layers settings once; that entry stays
		// selected.
		if (m_iLayer == (strLayers.Length - 1) && m_iLayer != iPrevLayer)
        {
			EditorApplication.ExecuteMenuItem("Edit/Project Settings/Tags and Layers");	
		}
		
		GUILayout.BeginArea(new Rect(Screen.width/2 - 50, 60, 200, 50));
		// Apply stays disabled until a real layer numbered 1 to 31 is chosen; m_iNowLayerNum
		// starts at -1.
		if (m_iNowLayerNum <= 0 || m_iNowLayerNum > 31 || m_iLayer == (strLayers.Length - 1))
			GUI.enabled = false;
		bool bApply = GUILayout.Button("Apply", GUILayout.Width(100));	
		if (bApply)
        {
			LoadTab kTab = new LoadTab();
			kTab.Loading( ref m_kSelectGameObj, ref m_kCam, m_kObj, m_iNowLayerNum );
			base.Close();
		}
		
		GUILayout.EndArea();
        
	}
	
}

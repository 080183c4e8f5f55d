// Stand-in for Unity's UnityEditorInternal API (not Unity's code): only what the plug-in calls.
using System;
using System.Collections.Generic;
using UnityEditor;
using UnityEngine;

namespace UnityEditorInternal
{
	public sealed class InternalEditorUtility
	{
		/// <summary>The editor's own licence: the stand-in is the free editor (false).</summary>
		public static bool HasPro() { return false; }

		public static string[] tags { get { return new[] { "Untagged", "Respawn", "Finish", "EditorOnly", "MainCamera", "Player", "GameController" }; } }

		/// <summary>Names of the defined layers (LayerMask's, user layers set by EditorStandIn.SetLayerName).</summary>
		public static string[] layers
		{
			get
			{
				List<string> l = new List<string>();
				for (int i = 0; i < 32; i++) if (LayerMask.LayerToName(i) != "") l.Add(LayerMask.LayerToName(i));
				return l.ToArray();
			}
		}

		public static void RepaintAllViews() { }
	}

	/// <summary>The component clipboard of the Inspector's context menu.</summary>
	public sealed class ComponentUtility
	{
		static Component s_kCopied;

		public static bool CopyComponent(Component component) { s_kCopied = component; return component != null; }

		/// <summary>Adds a component of the copied type to go and copies its fields (as EditorUtility.CopySerialized).
		/// False for a Transform (a GameObject has one) or when nothing was copied.</summary>
		public static bool PasteComponentAsNew(GameObject go)
		{
			if (s_kCopied == null || go == null || s_kCopied is Transform) return false;
			Component c = go.AddComponent(s_kCopied.GetType());
			if (c == null) return false;
			EditorStandIn.CopyFields(s_kCopied, c, s_kCopied is MonoBehaviour ? typeof(MonoBehaviour) : typeof(Component));
			return true;
		}
	}
}

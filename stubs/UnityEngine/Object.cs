// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Object model: instance ids, fake-null, Destroy/DestroyImmediate, Instantiate, FindObjectsOfType; ScriptableObject; attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// <summary>Bit mask that controls object destruction, saving and visibility in inspectors.</summary>
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }

	/// <summary>Base class for all objects Unity can reference. A destroyed object compares equal to null.</summary>
	public class Object
	{
		static int s_nNextID;
		static readonly List<WeakReference<Object>> s_kAll = new List<WeakReference<Object>>();
		internal int m_nInstanceID;
		internal string m_sName = "";
		internal bool m_bDestroyed;

		public Object()
		{
			m_nInstanceID = ++s_nNextID;
			s_kAll.Add(new WeakReference<Object>(this));
		}

		/// <summary>The name of the object (a component shares its GameObject's name).</summary>
		public string name
		{
			get { Component c = this as Component; return c != null && (object)c.m_kGameObject != null ? c.m_kGameObject.m_sName : m_sName; }
			set { Component c = this as Component; if (c != null && (object)c.m_kGameObject != null) c.m_kGameObject.m_sName = value; else m_sName = value; }
		}

		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return m_nInstanceID; }

		public override string ToString() { return m_bDestroyed ? "null" : name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return m_nInstanceID; }
		public override bool Equals(object o) { return o is Object ? this == (Object)o : (o == null && m_bDestroyed); }

		static bool Alive(Object o) { return (object)o != null && !o.m_bDestroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool bA = Alive(a), bB = Alive(b);
			return bA && bB ? ReferenceEquals(a, b) : bA == bB;
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		/// <summary>Play mode: destroys the object at the end of the frame. Edit mode: logs Unity's error and destroys nothing.</summary>
		public static void Destroy(Object obj)
		{
			if (!Application.isPlaying)
			{
				Debug.LogError("Destroy may not be called from edit mode! Use DestroyImmediate instead.");
				return;
			}
			if (Alive(obj) && !StandIn.s_kPendingDestroy.Contains(obj)) StandIn.s_kPendingDestroy.Add(obj);
		}

		public static void DestroyImmediate(Object obj) { DestroyImmediate(obj, false); }

		/// <summary>Destroys the object at once (a GameObject with its components and children; OnDisable/OnDestroy as Unity sends them).</summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			// allowDestroyingAssets is never read, so this stub destroys every live object the
			// same way whatever the flag. Unity in the editor instead refuses, with an error, to
			// destroy an asset unless the flag is true.
			if (!Alive(obj)) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				Transform t = go.m_kTransform;
				for (int i = t.m_kChildren.Count - 1; i >= 0; i--) DestroyImmediate(t.m_kChildren[i].m_kGameObject);
				for (int i = go.m_kComponents.Count - 1; i > 0; i--) DestroyImmediate(go.m_kComponents[i]);
				if ((object)t.m_kParent != null) t.m_kParent.m_kChildren.Remove(t);
				t.m_kParent = null;
				t.m_bDestroyed = true;
				StandIn.Scene.Remove(go);
			}
			else if (comp is Transform && (object)comp.m_kGameObject != null && !comp.m_kGameObject.m_bDestroyed)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			else if (comp != null)
			{
				MonoBehaviour mb = comp as MonoBehaviour;
				if (mb != null)
				{
					StandIn.Deactivate(mb, true);
					if (mb.m_bAwoken) StandIn.Message(mb, "OnDestroy");
				}
				if ((object)comp.m_kGameObject != null) comp.m_kGameObject.m_kComponents.Remove(comp);
			}
			else if (obj is ScriptableObject)
			{
				StandIn.Message(obj, "OnDisable");
				StandIn.Message(obj, "OnDestroy");
			}
			obj.m_bDestroyed = true;
		}

		/// <summary>Clones the object: a GameObject (or a component's GameObject) with its hierarchy, or a plain object such as a Mesh.</summary>
		public static Object Instantiate(Object original)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (comp != null) go = comp.m_kGameObject;
			if (go != null)
			{
				Dictionary<Object, Object> kMap = new Dictionary<Object, Object>();
				GameObject kClone = CloneTree(go, kMap);
				foreach (KeyValuePair<Object, Object> kv in kMap)
					if (kv.Key is Component && !(kv.Key is Transform)) CopyComponent((Component)kv.Key, (Component)kv.Value, kMap);
				kClone.m_kTransform.position = go.m_kTransform.position;
				kClone.m_kTransform.rotation = go.m_kTransform.rotation;
				kClone.m_sName = go.m_sName + "(Clone)";
				StandIn.Activate(kClone);
				return comp != null ? kMap[comp] : kClone;
			}
			Object kCopy = (Object)original.MemberwiseClone();
			kCopy.m_nInstanceID = ++s_nNextID;
			s_kAll.Add(new WeakReference<Object>(kCopy));
			for (Type t = original.GetType(); t != typeof(Object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(kCopy, CloneValue(f.GetValue(original), null, 0));
			kCopy.m_sName = original.m_sName + "(Clone)";
			return kCopy;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		static GameObject CloneTree(GameObject src, Dictionary<Object, Object> kMap)
		{
			GameObject dst = new GameObject(src.m_sName);
			dst.m_bActiveSelf = src.m_bActiveSelf;
			dst.layer = src.layer;
			dst.tag = src.tag;
			dst.hideFlags = src.hideFlags;
			Transform ts = src.m_kTransform, td = dst.m_kTransform;
			td.m_kLocalPosition = ts.m_kLocalPosition;
			td.m_kLocalRotation = ts.m_kLocalRotation;
			td.m_kLocalScale = ts.m_kLocalScale;
			kMap[src] = dst;
			kMap[ts] = td;
			for (int i = 1; i < src.m_kComponents.Count; i++)
			{
				Component c = (Component)Activator.CreateInstance(src.m_kComponents[i].GetType(), true);
				c.m_kGameObject = dst;
				dst.m_kComponents.Add(c);
				kMap[src.m_kComponents[i]] = c;
			}
			foreach (Transform ch in ts.m_kChildren)
			{
				GameObject kChild = CloneTree(ch.m_kGameObject, kMap);
				kChild.m_kTransform.m_kParent = td;
				td.m_kChildren.Add(kChild.m_kTransform);
			}
			return dst;
		}

		static void CopyComponent(Component src, Component dst, Dictionary<Object, Object> kMap)
		{
			bool bEngine = src.GetType().Assembly == typeof(Object).Assembly;
			if (src is Behaviour) ((Behaviour)dst).m_bEnabled = ((Behaviour)src).m_bEnabled;
			for (Type t = src.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!bEngine && (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
					f.SetValue(dst, CloneValue(f.GetValue(src), kMap, 0));
				}
		}

		/// <summary>Copies a field value as Unity's serialiser would: references into the cloned hierarchy are remapped, arrays/lists and [Serializable] classes are copied, assets are shared.</summary>
		static object CloneValue(object v, Dictionary<Object, Object> kMap, int nDepth)
		{
			if (v == null || v is string || v.GetType().IsValueType || nDepth > 10) return v;
			Object o = v as Object;
			if (o != null) { Object n; return kMap != null && kMap.TryGetValue(o, out n) ? n : o; }
			Array a = v as Array;
			if (a != null)
			{
				Array b = (Array)a.Clone();
				if (!a.GetType().GetElementType().IsValueType && a.Rank == 1)
					for (int i = 0; i < b.Length; i++) b.SetValue(CloneValue(a.GetValue(i), kMap, nDepth + 1), i);
				return b;
			}
			Type t = v.GetType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) l.Add(CloneValue(e, kMap, nDepth + 1));
				return l;
			}
			if (!t.IsDefined(typeof(SerializableAttribute), false) || v is Delegate) return v;
			object c = RuntimeHelpers.GetUninitializedObject(t);
			for (; t != null && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					f.SetValue(c, CloneValue(f.GetValue(v), kMap, nDepth + 1));
			return c;
		}

		/// <summary>All live objects of the type; scene objects only from active GameObjects; none marked DontSave.</summary>
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> kList = new List<Object>();
			foreach (Object o in AllLive())
			{
				if (!type.IsInstanceOfType(o)) continue;
				GameObject go = o as GameObject ?? (o is Component ? ((Component)o).m_kGameObject : null);
				if (o is Component && (object)go == null) continue;
				if ((go != null && !go.activeInHierarchy) || ((go ?? o).hideFlags & HideFlags.DontSave) == HideFlags.DontSave) continue;
				kList.Add(o);
			}
			return kList.ToArray();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			Object[] a = FindObjectsOfType(typeof(T));
			T[] r = new T[a.Length];
			for (int i = 0; i < a.Length; i++) r[i] = (T)a[i];
			return r;
		}

		public static Object FindObjectOfType(Type type) { Object[] a = FindObjectsOfType(type); return a.Length > 0 ? a[0] : null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		/// <summary>Every live object (scene objects and assets) in creation order.</summary>
		internal static List<Object> AllLive()
		{
			List<Object> kList = new List<Object>();
			s_kAll.RemoveAll(w => { Object o; return !w.TryGetTarget(out o) || o.m_bDestroyed; });
			foreach (WeakReference<Object> w in s_kAll) { Object o; if (w.TryGetTarget(out o)) kList.Add(o); }
			return kList;
		}
	}

	/// <summary>A class to derive from to create objects that live outside GameObjects.</summary>
	public class ScriptableObject : Object
	{
		public static ScriptableObject CreateInstance(Type type)
		{
			ScriptableObject o = (ScriptableObject)Activator.CreateInstance(type, true);
			StandIn.Message(o, "Awake");
			StandIn.Message(o, "OnEnable");
			return o;
		}
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }
	}

	/// <summary>Makes a private field serialised.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	/// <summary>Hides a field in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute { }

	/// <summary>Lets a MonoBehaviour receive its messages in edit mode.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }

	/// <summary>Components that AddComponent adds first when missing.</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
		public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
	}
}

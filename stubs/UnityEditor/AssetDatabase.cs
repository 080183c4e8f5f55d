// Stand-in for Unity's UnityEditor API (not Unity's code): only what the plug-in calls.
// The asset database over the files under Application.dataPath ("Assets/..." = dataPath + "/..."), and the importers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
	/// <summary>The main asset of a file or folder that has no typed loader here (for example a dropped .uct file).</summary>
	public class DefaultAsset : Object { }

	/// <summary>
	/// Assets are loaded from disk on demand and kept per path, so a path gives the same instance until its file
	/// changes on disk (images are then reloaded into the same Texture2D). Images (png/jpg) load as Texture2D, .wav
	/// (PCM 16-bit) as AudioClip, other files and folders as DefaultAsset. CreateAsset and PrefabUtility.CreatePrefab
	/// keep the object in memory and write a one-line stand-in file naming its type and a key, so copying that file
	/// (as the plug-in does) carries the object to the new path; a key from an earlier run gives a fresh object
	/// of the named type (a Material with the named shader; no GameObject).
	/// </summary>
	public sealed class AssetDatabase
	{
		class Entry { public Object m_kObj; public DateTime m_kTime; }

		const string k_sStandIn = "StandInAsset\t";
		static readonly Dictionary<string, Entry> s_kAssets = new Dictionary<string, Entry>();
		static readonly Dictionary<Object, string> s_kPaths = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, Object> s_kByKey = new Dictionary<string, Object>();
		static readonly Dictionary<Object, string> s_kKeys = new Dictionary<Object, string>(ReferenceEqualityComparer.Instance);
		static readonly Dictionary<string, string> s_kGuids = new Dictionary<string, string>();
		static readonly string s_sRun = Guid.NewGuid().ToString("N").Substring(0, 8);
		static List<string> s_aResourceDirs;

		/// <summary>"Assets/..." form of a path ('/' separators; an absolute path under dataPath is converted).</summary>
		internal static string Norm(string path)
		{
			string p = (path ?? "").Replace('\\', '/').TrimEnd('/');
			string d = Application.dataPath.Replace('\\', '/');
			if (p.StartsWith(d + "/", StringComparison.Ordinal) || p == d) p = "Assets" + p.Substring(d.Length);
			return p;
		}

		/// <summary>File-system path of an "Assets/..." path (others are left relative to the project folder).</summary>
		internal static string Full(string p)
		{
			return p == "Assets" || p.StartsWith("Assets/", StringComparison.Ordinal) ? Application.dataPath + p.Substring(6) : p;
		}

		static bool IsImage(string ext) { return ext == ".png" || ext == ".jpg" || ext == ".jpeg"; }

		public static string GetAssetPath(Object assetObject)
		{
			string p;
			return assetObject != null && s_kPaths.TryGetValue(assetObject, out p) ? p : "";
		}

		public static Object LoadAssetAtPath(string assetPath, Type type)
		{
			if (string.IsNullOrEmpty(assetPath)) return null;
			string p = Norm(assetPath), f = Full(p);
			Object o = null;
			if (File.Exists(f)) o = LoadFile(p, f);
			else if (Directory.Exists(f)) o = Folder(p);
			else Forget(p);
			return o != null && (type == null || type.IsInstanceOfType(o)) ? o : null;
		}

		public static T LoadAssetAtPath<T>(string assetPath) where T : Object { return (T)LoadAssetAtPath(assetPath, typeof(T)); }
		public static Object LoadMainAssetAtPath(string assetPath) { return LoadAssetAtPath(assetPath, typeof(Object)); }

		static Object LoadFile(string p, string f)
		{
			DateTime t = File.GetLastWriteTimeUtc(f);
			Entry e;
			if (s_kAssets.TryGetValue(p, out e) && e.m_kTime == t && e.m_kObj != null) return e.m_kObj;
			Object kOld = e != null && e.m_kObj != null ? e.m_kObj : null;
			string ext = Path.GetExtension(p).ToLowerInvariant();
			string sName = Path.GetFileNameWithoutExtension(p);
			Object o;
			if (IsImage(ext))
			{
				Texture2D tex = kOld as Texture2D ?? new Texture2D(2, 2);
				tex.LoadImage(File.ReadAllBytes(f));
				o = tex;
			}
			else if (ext == ".wav") o = StandIn.LoadWav(File.ReadAllBytes(f), sName);
			else o = ReadStandIn(f) ?? (kOld is DefaultAsset ? kOld : new DefaultAsset());
			if (o == null) return null;
			if (!(o is GameObject)) o.name = sName;
			Register(p, o, t);
			return o;
		}

		static Object Folder(string p)
		{
			Entry e;
			if (s_kAssets.TryGetValue(p, out e) && e.m_kObj != null) return e.m_kObj;
			Object o = new DefaultAsset();
			o.name = Path.GetFileName(p);
			Register(p, o, DateTime.MinValue);
			return o;
		}

		static void Register(string p, Object o, DateTime t)
		{
			s_kAssets[p] = new Entry { m_kObj = o, m_kTime = t };
			if (!s_kPaths.ContainsKey(o)) s_kPaths[o] = p;
		}

		/// <summary>Drops the registry entries at or under p.</summary>
		static void Forget(string p)
		{
			Predicate<string> under = k => k == p || k.StartsWith(p + "/", StringComparison.Ordinal);
			foreach (string k in new List<string>(s_kAssets.Keys)) if (under(k)) s_kAssets.Remove(k);
			foreach (KeyValuePair<Object, string> kv in new List<KeyValuePair<Object, string>>(s_kPaths)) if (under(kv.Value)) s_kPaths.Remove(kv.Key);
			// An object still registered at another path (a copied stand-in file) keeps that path.
			foreach (KeyValuePair<string, Entry> kv in s_kAssets) if (!s_kPaths.ContainsKey(kv.Value.m_kObj)) s_kPaths[kv.Value.m_kObj] = kv.Key;
		}

		/// <summary>The object a stand-in asset file names (null if the file is not one).</summary>
		static Object ReadStandIn(string f)
		{
			byte[] aHead = new byte[k_sStandIn.Length];
			using (FileStream s = File.OpenRead(f)) if (s.Read(aHead, 0, aHead.Length) != aHead.Length || Encoding.ASCII.GetString(aHead) != k_sStandIn) return null;
			string[] a = File.ReadAllText(f).TrimEnd('\n').Split('\t');
			Object o;
			if (a.Length < 4) return null;
			if (s_kByKey.TryGetValue(a[2], out o) && o != null) return o;
			Type t = null;
			foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies()) if ((t = asm.GetType(a[1])) != null) break;
			if (t == typeof(Material)) { Shader sh = Shader.Find(a[3]); o = sh != null ? new Material(sh) : null; }
			else if (t != null && typeof(Object).IsAssignableFrom(t) && t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null) o = (Object)Activator.CreateInstance(t);
			if (o == null) return null;
			s_kByKey[a[2]] = o;
			s_kKeys[o] = a[2];
			return o;
		}

		/// <summary>Makes obj the asset at path (named after the file) and writes its stand-in file.</summary>
		public static void CreateAsset(Object asset, string path) { Save(asset, path, true); }

		internal static void Save(Object o, string path, bool bRename)
		{
			string p = Norm(path), f = Full(p);
			string sKey;
			if (!s_kKeys.TryGetValue(o, out sKey)) { sKey = s_sRun + ":" + o.GetInstanceID(); s_kKeys[o] = sKey; s_kByKey[sKey] = o; }
			Material m = o as Material;
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(f)));
			File.WriteAllText(f, k_sStandIn + o.GetType().FullName + "\t" + sKey + "\t" + (m != null && m.shader != null ? m.shader.name : "") + "\n");
			if (bRename) o.name = Path.GetFileNameWithoutExtension(p);
			Register(p, o, File.GetLastWriteTimeUtc(f));
			Changed();
		}

		/// <summary>Creates the folder (an existing one is kept) and returns its GUID.</summary>
		public static string CreateFolder(string parentFolder, string newFolderName)
		{
			string p = Norm(parentFolder) + "/" + newFolderName;
			Directory.CreateDirectory(Full(p));
			Changed();
			return AssetPathToGUID(p);
		}

		public static bool DeleteAsset(string path)
		{
			string p = Norm(path), f = Full(p);
			bool bFound = File.Exists(f) || Directory.Exists(f);
			if (File.Exists(f)) File.Delete(f);
			else if (Directory.Exists(f)) Directory.Delete(f, true);
			if (File.Exists(f + ".meta")) File.Delete(f + ".meta");
			Forget(p);
			Changed();
			return bFound;
		}

		/// <summary>Copies a file; fails (false) when the source is missing or the destination exists.</summary>
		public static bool CopyAsset(string path, string newPath)
		{
			string s = Full(Norm(path)), d = Full(Norm(newPath));
			if (!File.Exists(s) || File.Exists(d)) return false;
			File.Copy(s, d);
			Changed();
			return true;
		}

		/// <summary>Moves a file or folder; returns "" on success, else an error message.</summary>
		public static string MoveAsset(string oldPath, string newPath)
		{
			string po = Norm(oldPath), pn = Norm(newPath), fo = Full(po), fn = Full(pn);
			if (File.Exists(fn) || Directory.Exists(fn)) return "Destination path name does already exist";
			if (File.Exists(fo)) File.Move(fo, fn);
			else if (Directory.Exists(fo)) Directory.Move(fo, fn);
			else return "Source path is not valid";
			Forget(po);
			Changed();
			return "";
		}

		public static bool IsValidFolder(string path) { string p = Norm(path); return (p == "Assets" || p.StartsWith("Assets/", StringComparison.Ordinal)) && Directory.Exists(Full(p)); }

		/// <summary>A stable id per path (MD5 of the "Assets/..." path); "" when nothing is there.</summary>
		public static string AssetPathToGUID(string path)
		{
			string p = Norm(path), f = Full(p);
			if (!File.Exists(f) && !Directory.Exists(f)) return "";
			StringBuilder sb = new StringBuilder();
			foreach (byte x in MD5.HashData(Encoding.UTF8.GetBytes(p))) sb.Append(x.ToString("x2"));
			s_kGuids[sb.ToString()] = p;
			return sb.ToString();
		}

		public static string GUIDToAssetPath(string guid)
		{
			string p;
			if (guid == null) return "";
			if (!s_kGuids.TryGetValue(guid, out p) && Directory.Exists(Application.dataPath))
			{
				foreach (string f in Directory.GetFileSystemEntries(Application.dataPath, "*", SearchOption.AllDirectories)) AssetPathToGUID(f);
				s_kGuids.TryGetValue(guid, out p);
			}
			return p ?? "";
		}

		/// <summary>Files are read on load: forgets vanished files and sets EditorStandIn.ProjectChanged.</summary>
		public static void Refresh()
		{
			foreach (string k in new List<string>(s_kAssets.Keys)) if (!File.Exists(Full(k)) && !Directory.Exists(Full(k))) Forget(k);
			Changed();
		}

		/// <summary>The file is re-read on its next load if it changed: sets EditorStandIn.ProjectChanged only.</summary>
		public static void ImportAsset(string path) { Changed(); }
		public static void SaveAssets() { }
		public static void StartAssetEditing() { }
		public static void StopAssetEditing() { }

		static void Changed() { EditorStandIn.ProjectChanged = true; s_aResourceDirs = null; }

		/// <summary>Resources.Load through the database: the first file named "&lt;name&gt;.*" under an Assets/**/Resources folder
		/// that loads as the type (null when none).</summary>
		internal static Object LoadResource(string sName, Type type)
		{
			if (!Directory.Exists(Application.dataPath)) return null;
			if (s_aResourceDirs == null)
			{
				s_aResourceDirs = new List<string>();
				foreach (string d in Directory.GetDirectories(Application.dataPath, "Resources", SearchOption.AllDirectories)) s_aResourceDirs.Add(d);
			}
			foreach (string d in s_aResourceDirs)
			{
				string sFull = Path.Combine(d, sName);
				string sDir = Path.GetDirectoryName(sFull);
				if (!Directory.Exists(sDir)) continue;
				foreach (string f in Directory.GetFiles(sDir, Path.GetFileName(sFull) + ".*"))
				{
					if (f.EndsWith(".meta", StringComparison.Ordinal)) continue;
					Object o = LoadAssetAtPath(f, type);
					if (o != null) return o;
				}
			}
			return null;
		}
	}

	/// <summary>Import settings of an asset; GetAtPath gives one instance per path. Settings are only recorded.</summary>
	public class AssetImporter : Object
	{
		static readonly Dictionary<string, AssetImporter> s_kImporters = new Dictionary<string, AssetImporter>();

		public string assetPath { get; internal set; }
		public void SaveAndReimport() { AssetDatabase.ImportAsset(assetPath); }

		/// <summary>A TextureImporter for images, an AudioImporter for audio, else an AssetImporter; null if no file is there.</summary>
		public static AssetImporter GetAtPath(string path)
		{
			string p = AssetDatabase.Norm(path), f = AssetDatabase.Full(p);
			AssetImporter i;
			if (!File.Exists(f) && !Directory.Exists(f)) return null;
			if (s_kImporters.TryGetValue(p, out i)) return i;
			string ext = Path.GetExtension(p).ToLowerInvariant();
			i = ext == ".png" || ext == ".jpg" || ext == ".jpeg" ? new TextureImporter() : ext == ".wav" || ext == ".mp3" || ext == ".ogg" ? (AssetImporter)new AudioImporter() : new AssetImporter();
			i.assetPath = p;
			s_kImporters[p] = i;
			return i;
		}
	}

	public enum TextureImporterNPOTScale { None = 0, ToNearest = 1, ToLarger = 2, ToSmaller = 3 }
	public enum TextureImporterType { Default = 0, Image = 0, NormalMap = 1, Bump = 1, GUI = 2, Cursor = 7, Sprite = 8 }

	public class TextureImporterSettings
	{
		public bool readable;
		public bool mipmapEnabled = true;
		public TextureImporterNPOTScale npotScale = TextureImporterNPOTScale.ToNearest;
		public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
		public FilterMode filterMode = FilterMode.Bilinear;
	}

	public class TextureImporter : AssetImporter
	{
		public bool isReadable { get; set; }
		public bool mipmapEnabled { get; set; } = true;
		public TextureImporterType textureType { get; set; }
		public TextureImporterNPOTScale npotScale { get; set; } = TextureImporterNPOTScale.ToNearest;
		public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		public void ReadTextureSettings(TextureImporterSettings dest)
		{
			dest.readable = isReadable; dest.mipmapEnabled = mipmapEnabled; dest.npotScale = npotScale; dest.wrapMode = wrapMode; dest.filterMode = filterMode;
		}
		public void SetTextureSettings(TextureImporterSettings src)
		{
			isReadable = src.readable; mipmapEnabled = src.mipmapEnabled; npotScale = src.npotScale; wrapMode = src.wrapMode; filterMode = src.filterMode;
		}
	}

	public enum AudioCompressionFormat { PCM = 0, Vorbis = 1, ADPCM = 2, MP3 = 3 }
	public enum AudioSampleRateSetting { PreserveSampleRate = 0, OptimizeSampleRate = 1, OverrideSampleRate = 2 }

	public struct AudioImporterSampleSettings
	{
		public AudioCompressionFormat compressionFormat;
		public AudioSampleRateSetting sampleRateSetting;
		public uint sampleRateOverride;
		public float quality;
	}

	public class AudioImporter : AssetImporter
	{
		/// <summary>Unity 4's flag, still set by the plug-in next to defaultSampleSettings.</summary>
		public bool threeD { get; set; } = true;
		public bool forceToMono { get; set; }
		public AudioImporterSampleSettings defaultSampleSettings { get; set; } = new AudioImporterSampleSettings { compressionFormat = AudioCompressionFormat.Vorbis, quality = 1f };
	}
}

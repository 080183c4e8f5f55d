// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Legacy animation with real curves: Hermite keyframe curves, clips bound to transform
// properties, and an Animation component that advances its states by the frame clock (play mode)
// and samples them onto the object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>What happens at the ends of a clip or curve.</summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	/// <summary>Which states Play stops.</summary>
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

	/// <summary>When a queued animation starts.</summary>
	public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

	/// <summary>One key of a curve: value at a time with incoming and outgoing slopes.</summary>
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	/// <summary>Keys sorted by time, evaluated by cubic Hermite interpolation.</summary>
	[Serializable]
	public class AnimationCurve
	{
		private List<Keyframe> m_aKeys = new List<Keyframe>();

		public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
		public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

		public AnimationCurve() { }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		/// <summary>All keys (copy); setting sorts them by time.</summary>
		public Keyframe[] keys
		{
			get { return m_aKeys.ToArray(); }
			set { m_aKeys = value == null ? new List<Keyframe>() : value.OrderBy(k => k.time).ToList(); }
		}

		public int length { get { return m_aKeys.Count; } }

		public Keyframe this[int index] { get { return m_aKeys[index]; } }

		/// <summary>Inserts the key in time order; -1 (and nothing added) when a key already has that time.</summary>
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_aKeys.Count && m_aKeys[i].time < key.time) i++;
			if (i < m_aKeys.Count && m_aKeys[i].time == key.time) return -1;
			m_aKeys.Insert(i, key);
			return i;
		}

		/// <summary>Adds a key whose slopes follow its neighbours.</summary>
		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i >= 0) SmoothTangents(i, 0f);
			return i;
		}

		/// <summary>Replaces the key at index (re-sorted by time); returns its new index.</summary>
		public int MoveKey(int index, Keyframe key)
		{
			m_aKeys.RemoveAt(index);
			int i = 0;
			while (i < m_aKeys.Count && m_aKeys[i].time < key.time) i++;
			m_aKeys.Insert(i, key);
			return i;
		}

		public void RemoveKey(int index) { m_aKeys.RemoveAt(index); }

		/// <summary>Sets both slopes of a key to the slope between its neighbours (flat at the ends).</summary>
		public void SmoothTangents(int index, float weight)
		{
			Keyframe k = m_aKeys[index];
			float fSlope = 0f;
			if (index > 0 && index < m_aKeys.Count - 1)
			{
				Keyframe a = m_aKeys[index - 1], b = m_aKeys[index + 1];
				if (b.time != a.time) fSlope = (b.value - a.value) / (b.time - a.time);
			}
			k.inTangent = k.outTangent = fSlope;
			m_aKeys[index] = k;
		}

		internal static float PingPong(float t, float fLength)
		{
			return fLength - Math.Abs(Mathf.Repeat(t, fLength * 2f) - fLength);
		}

		/// <summary>Value at the time: Hermite between keys; outside the keys by pre/postWrapMode (held end value unless Loop/PingPong).</summary>
		public float Evaluate(float time)
		{
			int n = m_aKeys.Count;
			if (n == 0) return 0f;
			float t0 = m_aKeys[0].time, t1 = m_aKeys[n - 1].time;
			if (n == 1 || t1 <= t0) return m_aKeys[time <= t0 ? 0 : n - 1].value;
			WrapMode eMode = time < t0 ? preWrapMode : (time > t1 ? postWrapMode : WrapMode.Once);
			if (eMode == WrapMode.Loop) time = t0 + Mathf.Repeat(time - t0, t1 - t0);
			else if (eMode == WrapMode.PingPong) time = t0 + PingPong(time - t0, t1 - t0);
			if (time <= t0) return m_aKeys[0].value;
			if (time >= t1) return m_aKeys[n - 1].value;
			int i = 1;
			while (m_aKeys[i].time < time) i++;
			Keyframe a = m_aKeys[i - 1], b = m_aKeys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
			float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt
				+ (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}
	}

	/// <summary>Curves bound to transform properties of objects under the animated object.</summary>
	public sealed class AnimationClip : Object
	{
		/// <summary>Stand-in: one curve bound to a property of the transform at a relative path.</summary>
		internal sealed class StandInBinding
		{
			public string path;
			public Type type;
			public string propertyName;
			public AnimationCurve curve;
		}

		/// <summary>Stand-in: the clip's curves, in the order they were set (for the editor's AnimationUtility).</summary>
		internal List<StandInBinding> m_aStandInBindings = new List<StandInBinding>();

		public float frameRate { get; set; } = 60f;
		public WrapMode wrapMode { get; set; } = WrapMode.Default;
		public bool legacy { get; set; }

		/// <summary>Time of the last key over all curves.</summary>
		public float length
		{
			get
			{
				float f = 0f;
				foreach (StandInBinding b in m_aStandInBindings)
					if (b.curve.length > 0) f = Math.Max(f, b.curve[b.curve.length - 1].time);
				return f;
			}
		}

		// "localPosition.x" and the serialized "m_LocalPosition.x" name the same property.
		private static string Normalise(string s)
		{
			return s.StartsWith("local", StringComparison.Ordinal) ? "m_L" + s.Substring(1) : s;
		}

		/// <summary>Binds a copy of the curve to the property (replacing an earlier one); a null curve removes it.</summary>
		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			string sProp = Normalise(propertyName);
			m_aStandInBindings.RemoveAll(b => b.path == relativePath && b.type == type && b.propertyName == sProp);
			if (curve != null) m_aStandInBindings.Add(new StandInBinding { path = relativePath, type = type, propertyName = sProp, curve = Copy(curve) });
		}

		private static AnimationCurve Copy(AnimationCurve k)
		{
			return new AnimationCurve(k.keys) { preWrapMode = k.preWrapMode, postWrapMode = k.postWrapMode };
		}

		public void ClearCurves() { m_aStandInBindings.Clear(); }

		/// <summary>Flips rotation keys whose quaternion points away from the previous key's (same sign hemisphere).</summary>
		public void EnsureQuaternionContinuity()
		{
			foreach (string sPath in m_aStandInBindings.Select(b => b.path).Distinct().ToList())
			{
				AnimationCurve[] a = new AnimationCurve[4];
				for (int c = 0; c < 4; c++)
				{
					string sProp = "m_LocalRotation." + "xyzw"[c];
					StandInBinding b = m_aStandInBindings.FirstOrDefault(k => k.path == sPath && k.type == typeof(Transform) && k.propertyName == sProp);
					a[c] = b == null ? null : b.curve;
				}
				if (a.Any(k => k == null || k.length != a[0].length)) continue;
				Keyframe[][] aKeys = a.Select(k => k.keys).ToArray();
				for (int i = 1; i < aKeys[0].Length; i++)
				{
					float fDot = 0f;
					for (int c = 0; c < 4; c++) fDot += aKeys[c][i - 1].value * aKeys[c][i].value;
					if (fDot >= 0f) continue;
					for (int c = 0; c < 4; c++)
					{
						aKeys[c][i].value = -aKeys[c][i].value;
						aKeys[c][i].inTangent = -aKeys[c][i].inTangent;
						aKeys[c][i].outTangent = -aKeys[c][i].outTangent;
					}
				}
				for (int c = 0; c < 4; c++)
					SetCurve(sPath, typeof(Transform), "m_LocalRotation." + "xyzw"[c], new AnimationCurve(aKeys[c]) { preWrapMode = a[c].preWrapMode, postWrapMode = a[c].postWrapMode });
			}
		}

		/// <summary>Evaluates every transform curve at the time and writes it to the transform at its path under go ("" = go).</summary>
		public void SampleAnimation(GameObject go, float time)
		{
			if (go == null) return;
			foreach (IGrouping<string, StandInBinding> kGroup in m_aStandInBindings.Where(b => b.type == typeof(Transform)).GroupBy(b => b.path))
			{
				Transform t = kGroup.Key == "" ? go.transform : go.transform.Find(kGroup.Key);
				if (t == null) continue;
				Vector3 p = t.localPosition, s = t.localScale;
				Quaternion q = t.localRotation;
				bool bP = false, bR = false, bS = false;
				foreach (StandInBinding b in kGroup)
				{
					float f = b.curve.Evaluate(time);
					switch (b.propertyName)
					{
						case "m_LocalPosition.x": p.x = f; bP = true; break;
						case "m_LocalPosition.y": p.y = f; bP = true; break;
						case "m_LocalPosition.z": p.z = f; bP = true; break;
						case "m_LocalRotation.x": q.x = f; bR = true; break;
						case "m_LocalRotation.y": q.y = f; bR = true; break;
						case "m_LocalRotation.z": q.z = f; bR = true; break;
						case "m_LocalRotation.w": q.w = f; bR = true; break;
						case "m_LocalScale.x": s.x = f; bS = true; break;
						case "m_LocalScale.y": s.y = f; bS = true; break;
						case "m_LocalScale.z": s.z = f; bS = true; break;
					}
				}
				if (bP) t.localPosition = p;
				if (bS) t.localScale = s;
				if (bR)
				{
					float m = Mathf.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
					t.localRotation = m > 1e-6f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : Quaternion.identity;
				}
			}
		}

		/// <summary>Stand-in: a copy of the clip under another name (what AddClip stores when the names differ).</summary>
		internal AnimationClip StandInCopy(string sName)
		{
			AnimationClip k = new AnimationClip();
			k.name = sName;
			k.frameRate = frameRate;
			k.wrapMode = wrapMode;
			k.legacy = legacy;
			k.m_aStandInBindings = m_aStandInBindings.Select(b => new StandInBinding { path = b.path, type = b.type, propertyName = b.propertyName, curve = Copy(b.curve) }).ToList();
			return k;
		}
	}

	/// <summary>Playback state of one clip in an Animation.</summary>
	[Serializable]
	public sealed class AnimationState
	{
		public string name { get; set; }
		public AnimationClip clip { get; internal set; }
		/// <summary>Seconds since the start (keeps growing while a looping state plays).</summary>
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float weight { get; set; }
		public int layer { get; set; }
		public bool enabled { get; set; }
		public WrapMode wrapMode { get; set; }

		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { float f = length; return f > 0f ? time / f : 0f; }
			set { time = value * length; }
		}
	}

	/// <summary>Legacy animation player: named states over clips; advances in play mode and samples onto this object.</summary>
	public sealed class Animation : Behaviour, IEnumerable
	{
		// Clip slots as the editor sees them (may hold null), and the states built from them.
		private List<AnimationClip> m_aClips = new List<AnimationClip>();
		private List<AnimationState> m_aStates = new List<AnimationState>();
		private readonly List<KeyValuePair<AnimationState, QueueMode>> m_aQueued = new List<KeyValuePair<AnimationState, QueueMode>>();
		private WrapMode m_eWrapMode = WrapMode.Default;

		/// <summary>Default clip, played by Play().</summary>
		public AnimationClip clip { get; set; }
		public bool playAutomatically { get; set; } = true;

		/// <summary>Setting it sets every state's wrap mode too.</summary>
		public WrapMode wrapMode
		{
			get { return m_eWrapMode; }
			set
			{
				m_eWrapMode = value;
				foreach (AnimationState s in m_aStates) s.wrapMode = value;
			}
		}

		/// <summary>The state of that name, or null.</summary>
		public AnimationState this[string name] { get { return m_aStates.FirstOrDefault(s => s.name == name); } }

		public IEnumerator GetEnumerator() { return m_aStates.ToList().GetEnumerator(); }

		/// <summary>Adds the clip as state newName (a renamed copy when the names differ); an existing state of that name takes the new clip.</summary>
		public void AddClip(AnimationClip clip, string newName)
		{
			if (clip == null) return;
			if (clip.name != newName) clip = clip.StandInCopy(newName);
			AnimationState s = this[newName];
			if (s != null)
			{
				int i = m_aClips.IndexOf(s.clip);
				if (i >= 0) m_aClips[i] = clip;
				s.clip = clip;
				return;
			}
			m_aClips.Add(clip);
			AddState(clip, newName);
		}

		private AnimationState AddState(AnimationClip clip, string sName)
		{
			AnimationState s = new AnimationState { name = sName, clip = clip, wrapMode = clip.wrapMode != WrapMode.Default ? clip.wrapMode : m_eWrapMode };
			m_aStates.Add(s);
			return s;
		}

		/// <summary>Removes the state of that name and its clip slot.</summary>
		public void RemoveClip(string clipName)
		{
			AnimationState s = this[clipName];
			if (s == null) return;
			m_aStates.Remove(s);
			m_aClips.Remove(s.clip);
		}

		/// <summary>Removes every state and slot using the clip.</summary>
		public void RemoveClip(AnimationClip clip)
		{
			m_aStates.RemoveAll(s => s.clip == clip);
			m_aClips.RemoveAll(c => c == clip);
		}

		/// <summary>The clip of the state of that name, or null.</summary>
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

		/// <summary>Number of clip slots.</summary>
		public int GetClipCount() { return m_aClips.Count; }

		/// <summary>True while any state plays.</summary>
		public bool isPlaying { get { return m_aStates.Any(s => s.enabled); } }

		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }

		/// <summary>Plays the default clip.</summary>
		public bool Play(PlayMode mode = PlayMode.StopSameLayer)
		{
			if (clip == null) return false;
			if (this[clip.name] == null) AddClip(clip, clip.name);
			return Play(clip.name, mode);
		}

		/// <summary>Starts the state (from its current time) and stops the others of its layer (or all).</summary>
		public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState k = this[animation];
			if (k == null) return false;
			foreach (AnimationState s in m_aStates)
				if (s != k && (mode == PlayMode.StopAll || s.layer == k.layer)) Stop(s);
			k.enabled = true;
			k.weight = 1f;
			return true;
		}

		/// <summary>Like Play: the stand-in switches at once instead of blending over fadeLength.</summary>
		public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer)
		{
			Play(animation, mode);
		}

		/// <summary>Cross-fades to the state once the others have finished (CompleteOthers) or now; returns the state (null if absent).</summary>
		public AnimationState CrossFadeQueued(string animation, float fadeLength = 0.3f, QueueMode queue = QueueMode.CompleteOthers, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState k = this[animation];
			if (k == null) return null;
			if (queue == QueueMode.PlayNow) CrossFade(animation, fadeLength, mode);
			else m_aQueued.Add(new KeyValuePair<AnimationState, QueueMode>(k, queue));
			return k;
		}

		private static void Stop(AnimationState s)
		{
			s.enabled = false;
			s.time = 0f;
		}

		/// <summary>Stops and rewinds every state.</summary>
		public void Stop()
		{
			foreach (AnimationState s in m_aStates) Stop(s);
			m_aQueued.Clear();
		}

		/// <summary>Stops and rewinds the state of that name.</summary>
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) Stop(s); }

		/// <summary>Samples the playing states at their current times.</summary>
		public void Sample()
		{
			foreach (AnimationState s in m_aStates.Where(k => k.enabled && k.clip != null).OrderBy(k => k.layer))
				s.clip.SampleAnimation(gameObject, SampleTime(s));
		}

		private static WrapMode Mode(AnimationState s)
		{
			WrapMode e = s.wrapMode != WrapMode.Default ? s.wrapMode : s.clip.wrapMode;
			return e == WrapMode.Default ? WrapMode.Once : e;
		}

		private static float SampleTime(AnimationState s)
		{
			float fLen = s.length;
			switch (Mode(s))
			{
				case WrapMode.Loop: return fLen > 0f ? Mathf.Repeat(s.time, fLen) : 0f;
				case WrapMode.PingPong: return fLen > 0f ? AnimationCurve.PingPong(s.time, fLen) : 0f;
				default: return Mathf.Clamp(s.time, 0f, fLen);
			}
		}

		/// <summary>Stand-in frame step (play mode only, as in Unity): advances playing states, ends Once states, starts queued ones, samples.</summary>
		internal override void StandInTick(float dt)
		{
			if (!Application.isPlaying || !enabled) return;
			List<AnimationState> aSample = new List<AnimationState>();
			foreach (AnimationState s in m_aStates.Where(k => k.enabled && k.clip != null).ToList())
			{
				s.time += dt * s.speed;
				aSample.Add(s);
			}
			foreach (AnimationState s in aSample.OrderBy(k => k.layer)) s.clip.SampleAnimation(gameObject, SampleTime(s));
			foreach (AnimationState s in aSample)
				if (Mode(s) == WrapMode.Once && (s.time >= s.length || s.time < 0f)) Stop(s);
			foreach (KeyValuePair<AnimationState, QueueMode> k in m_aQueued.ToList())
			{
				if (m_aStates.Any(s => s.enabled && s != k.Key)) continue;
				m_aQueued.Remove(k);
				if (m_aStates.Contains(k.Key)) CrossFade(k.Key.name);
			}
		}

		/// <summary>Stand-in for AnimationUtility.GetAnimationClips: the clip slots in order.</summary>
		internal AnimationClip[] GetClipSlots() { return m_aClips.ToArray(); }

		/// <summary>Stand-in for AnimationUtility.SetAnimationClips: new slots; states kept by name, added or dropped to match.</summary>
		internal void SetClipSlots(AnimationClip[] clips)
		{
			m_aClips = clips == null ? new List<AnimationClip>() : clips.ToList();
			List<AnimationState> aStates = new List<AnimationState>();
			foreach (AnimationClip c in m_aClips)
			{
				if (c == null || aStates.Any(s => s.name == c.name)) continue;
				AnimationState k = this[c.name];
				if (k != null) { k.clip = c; aStates.Add(k); }
				else aStates.Add(new AnimationState { name = c.name, clip = c, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : m_eWrapMode });
			}
			m_aStates = aStates;
		}
	}
}

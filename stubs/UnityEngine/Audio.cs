// Stand-in for Unity's UnityEngine API (not Unity's code): only what the plug-in calls.
// Clips hold real PCM samples; a source keeps a play position that advances with the frame
// clock. No sound is made.
using System;

namespace UnityEngine
{
	/// <summary>Interleaved float PCM samples.</summary>
	public sealed class AudioClip : Object
	{
		private float[] m_aData = new float[0];
		private int m_nSamples, m_nChannels, m_nFrequency;

		private AudioClip() { }

		/// <summary>Silent clip of lengthSamples samples per channel.</summary>
		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			AudioClip k = new AudioClip();
			k.name = name;
			k.m_nSamples = lengthSamples;
			k.m_nChannels = channels;
			k.m_nFrequency = frequency;
			k.m_aData = new float[(long)lengthSamples * channels];
			return k;
		}

		/// <summary>Samples per channel.</summary>
		public int samples { get { return m_nSamples; } }
		public int channels { get { return m_nChannels; } }
		/// <summary>Sample rate in Hz.</summary>
		public int frequency { get { return m_nFrequency; } }
		/// <summary>Length in seconds.</summary>
		public float length { get { return m_nFrequency > 0 ? (float)m_nSamples / m_nFrequency : 0f; } }

		/// <summary>Copies interleaved samples out, starting at sample offsetSamples (per channel); past the end reads 0.</summary>
		public bool GetData(float[] data, int offsetSamples)
		{
			long nStart = (long)offsetSamples * m_nChannels;
			for (long i = 0; i < data.Length; i++)
				data[i] = nStart + i < m_aData.Length ? m_aData[nStart + i] : 0f;
			return true;
		}

		/// <summary>Copies interleaved samples in, starting at sample offsetSamples (per channel); past the end is dropped.</summary>
		public bool SetData(float[] data, int offsetSamples)
		{
			long nStart = (long)offsetSamples * m_nChannels;
			for (long i = 0; i < data.Length && nStart + i < m_aData.Length; i++)
				m_aData[nStart + i] = data[i];
			return true;
		}
	}

	/// <summary>Plays a clip: a position that moves with the frame clock (in edit mode too, as Unity's editor does).</summary>
	public sealed class AudioSource : Behaviour
	{
		private bool m_bPlaying, m_bPaused;
		private float m_fTime, m_fDelay;

		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public float volume { get; set; } = 1f;
		public bool playOnAwake { get; set; } = true;
		public bool mute { get; set; }
		public float spatialBlend { get; set; }

		/// <summary>True while playing (not while paused or stopped).</summary>
		public bool isPlaying { get { return m_bPlaying; } }

		/// <summary>Play position in seconds.</summary>
		public float time
		{
			get { return m_fTime; }
			set { m_fTime = clip != null ? Mathf.Clamp(value, 0f, clip.length) : 0f; }
		}

		/// <summary>Play position in samples.</summary>
		public int timeSamples
		{
			get { return clip != null ? (int)(m_fTime * clip.frequency) : 0; }
			set { time = clip != null && clip.frequency > 0 ? (float)value / clip.frequency : 0f; }
		}

		/// <summary>Starts the clip (restarts it if playing, resumes it if paused).</summary>
		public void Play()
		{
			if (clip == null) return;
			if (m_bPlaying) m_fTime = 0f;
			m_bPlaying = true;
			m_bPaused = false;
			m_fDelay = 0f;
		}

		/// <summary>Starts after delay samples at 44.1 kHz.</summary>
		public void Play(ulong delay)
		{
			Play();
			m_fDelay = delay / 44100f;
		}

		/// <summary>Starts after delay seconds.</summary>
		public void PlayDelayed(float delay)
		{
			Play();
			m_fDelay = Math.Max(delay, 0f);
		}

		/// <summary>Stops and rewinds.</summary>
		public void Stop()
		{
			m_bPlaying = m_bPaused = false;
			m_fTime = m_fDelay = 0f;
		}

		public void Pause()
		{
			if (!m_bPlaying) return;
			m_bPlaying = false;
			m_bPaused = true;
		}

		public void UnPause()
		{
			if (!m_bPaused) return;
			m_bPaused = false;
			m_bPlaying = true;
		}

		/// <summary>Stand-in frame step: moves the position; at the clip end wraps (loop) or stops.</summary>
		internal override void StandInTick(float dt)
		{
			if (!m_bPlaying || !enabled) return;
			if (clip == null) { Stop(); return; }
			if (m_fDelay > 0f)
			{
				m_fDelay -= dt;
				if (m_fDelay > 0f) return;
				dt = -m_fDelay;
				m_fDelay = 0f;
			}
			m_fTime += dt;
			float fLen = clip.length;
			if (m_fTime < fLen) return;
			if (loop && fLen > 0f) m_fTime %= fLen;
			else Stop();
		}
	}
}

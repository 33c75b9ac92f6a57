// Stand-in for Unity's audio: nothing is heard; AudioSource plays by tracking simulated time against the clip length.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; internal set; }
	}

	public class AudioSource : Behaviour
	{
		float m_StartTime = -1f;
		float m_PausedAt = -1f;

		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		public bool playOnAwake { get; set; } = true;

		internal override void Activated()
		{
			if (playOnAwake && clip != null && enabled)
			{
				Play();
			}
		}

		public bool isPlaying
		{
			get
			{
				if (m_StartTime < 0f || m_PausedAt >= 0f || clip == null)
				{
					return false;
				}
				return loop || Time.time - m_StartTime < clip.length;
			}
		}

		public float time
		{
			get
			{
				if (m_StartTime < 0f || clip == null)
				{
					return 0f;
				}
				float t = (m_PausedAt >= 0f ? m_PausedAt : Time.time) - m_StartTime;
				return loop && clip.length > 0f ? t % clip.length : Mathf.Min(t, clip.length);
			}
			set
			{
				m_StartTime = Time.time - value;
			}
		}

		public void Play()
		{
			m_StartTime = Time.time;
			m_PausedAt = -1f;
		}

		/// <summary>
		/// Does nothing in this stub, unlike Unity, which plays the clip once at volume times
		/// volumeScale alongside any playing clip.
		/// </summary>
		public void PlayOneShot(AudioClip clip, float volumeScale)
		{
		}

		public void Stop()
		{
			m_StartTime = -1f;
			m_PausedAt = -1f;
		}

		public void Pause()
		{
			if (m_StartTime >= 0f && m_PausedAt < 0f)
			{
				m_PausedAt = Time.time;
			}
		}

	}

	public class AudioListener : Behaviour
	{
		public static float volume { get; set; } = 1f;
	}
}

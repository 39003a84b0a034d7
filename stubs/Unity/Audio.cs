// Stand-in for the Unity engine's audio: no sound is made. A clip has a name and a length; a
// source holds its volume and loop flag and tells, from game time, whether it is playing and how
// far it has played.
namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length { get; private set; }
		public AudioClip(string name, float length) { this.name = name; this.length = length; }
	}

	public class AudioSource : Behaviour
	{
		float startedAt, offset;
		bool playing;
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public bool isPlaying
		{
			get { return playing && (loop || clip == null || Played() < clip.length); }
		}
		public float time
		{
			get
			{
				if (!isPlaying) return 0f;
				float t = Played();
				return loop && clip != null && clip.length > 0 ? t % clip.length : t;
			}
			set { offset = value; startedAt = Time.time; }
		}
		float Played() { return Time.time - startedAt + offset; }
		public void Play() { playing = true; startedAt = Time.time; offset = 0f; }
		public void Stop() { playing = false; }
	}
}

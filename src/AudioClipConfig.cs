using UnityEngine;

/// <summary>
/// The audio source of one clip, its volume multiplier and its fade.
/// </summary>
public class AudioClipConfig
{
	public AudioSource source;
	public float globalMulVolume = 1f;
	public float fade = 1f;
	public bool music;

	public bool isPlaying
	{
		get { return source.isPlaying; }
	}

	public float playedTime
	{
		get { return source.time; }
	}
}

using System;
using UnityEngine;

/// <summary>
/// A reference to one clip, as the scene's fields hold them; SoundEventManager plays it.
/// </summary>
[Serializable]
public class RefAudioClip
{
	public AudioClip clip;
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays the clips AudioCollection names through audio sources on its object, one config a clip:
/// Play restarts it, PlayMulti plays it over itself, loops are music and fade in and out. The
/// volume is the config's multiplier times its fade times Globals' sfx or music volume.
/// </summary>
public class SoundEventManager : MonoBehaviour
{
	static SoundEventManager _I;

	public static SoundEventManager I
	{
		get
		{
			if (_I == null)
				_I = FindObjectOfType<SoundEventManager>();
			return _I;
		}
	}

	/// <summary>
	/// Fade time of a stop given -1.
	/// </summary>
	public float defaultFade = 0.5f;
	Dictionary<RefAudioClip, AudioClipConfig> configs = new Dictionary<RefAudioClip, AudioClipConfig>();
	List<KeyValuePair<AudioSource, AudioClipConfig>> multi = new List<KeyValuePair<AudioSource, AudioClipConfig>>();

	public AudioClipConfig findcfg(RefAudioClip r)
	{
		if (r == null)
			return null;
		AudioClipConfig cfg;
		if (!configs.TryGetValue(r, out cfg))
		{
			cfg = new AudioClipConfig();
			cfg.source = gameObject.AddComponent<AudioSource>();
			cfg.source.clip = r.clip;
			configs[r] = cfg;
		}
		return cfg;
	}

	float Volume(AudioClipConfig cfg)
	{
		float v = cfg.music ? Globals.I.volume_music.val : Globals.I.volume_sfx.val;
		return cfg.globalMulVolume * cfg.fade * v;
	}

	void Update()
	{
		foreach (AudioClipConfig cfg in configs.Values)
			cfg.source.volume = Volume(cfg);
		for (int i = multi.Count - 1; i >= 0; i--)
		{
			if (!multi[i].Key.isPlaying)
			{
				Destroy(multi[i].Key);
				multi.RemoveAt(i);
			}
			else
				multi[i].Key.volume = Volume(multi[i].Value);
		}
	}

	public void Play(RefAudioClip r, float delay = 0f)
	{
		AudioClipConfig cfg = findcfg(r);
		cfg.music = false;
		cfg.fade = 1f;
		cfg.source.loop = false;
		cfg.source.volume = Volume(cfg);
		cfg.source.Play();
	}

	public void PlayMulti(RefAudioClip r, float delay = 0f)
	{
		AudioClipConfig cfg = findcfg(r);
		AudioSource s = gameObject.AddComponent<AudioSource>();
		s.clip = r.clip;
		s.volume = Volume(cfg);
		s.Play();
		multi.Add(new KeyValuePair<AudioSource, AudioClipConfig>(s, cfg));
	}

	public void PlayLoop(RefAudioClip r)
	{
		PlayLoop(findcfg(r), null, 0f, 0f);
	}

	public void PlayLoop(RefAudioClip r, float fadeIn, float startTime)
	{
		PlayLoop(findcfg(r), null, fadeIn, startTime);
	}

	public void PlayLoop(AudioClipConfig cfg, Action onStarted)
	{
		PlayLoop(cfg, onStarted, 0f, 0f);
	}

	/// <summary>
	/// Loops the clip from startTime, fading in over fadeIn seconds.
	/// </summary>
	public void PlayLoop(AudioClipConfig cfg, Action onStarted, float fadeIn, float startTime)
	{
		StopFade(cfg);
		cfg.music = true;
		cfg.source.loop = true;
		cfg.source.Play();
		cfg.source.time = startTime;
		if (fadeIn > 0f)
			StartFade(cfg, 0f, 1f, fadeIn, false);
		else
			cfg.fade = 1f;
		cfg.source.volume = Volume(cfg);
		if (onStarted != null)
			onStarted();
	}

	public void StopLoop(RefAudioClip r)
	{
		StopLoop(findcfg(r), -1f);
	}

	public void StopLoop(RefAudioClip r, float fadeOut)
	{
		StopLoop(findcfg(r), fadeOut);
	}

	/// <summary>
	/// Fades the loop out over fadeOut seconds (-1 for the default fade), then stops it.
	/// </summary>
	public void StopLoop(AudioClipConfig cfg, float fadeOut)
	{
		if (!cfg.isPlaying)
			return;
		StartFade(cfg, cfg.fade, 0f, fadeOut < 0f ? defaultFade : fadeOut, true);
	}

	public void StopLoopNow(RefAudioClip r)
	{
		StopLoopNow(findcfg(r), 0f);
	}

	public void StopLoopNow(AudioClipConfig cfg, float unused)
	{
		StopFade(cfg);
		cfg.source.Stop();
		cfg.fade = 1f;
	}

	Dictionary<AudioClipConfig, IEnumerator> fades = new Dictionary<AudioClipConfig, IEnumerator>();

	void StopFade(AudioClipConfig cfg)
	{
		IEnumerator f;
		if (fades.TryGetValue(cfg, out f))
		{
			StopCoroutine(f);
			fades.Remove(cfg);
		}
	}

	void StartFade(AudioClipConfig cfg, float from, float to, float duration, bool stop)
	{
		StopFade(cfg);
		IEnumerator f = Fade(cfg, from, to, duration, stop);
		fades[cfg] = f;
		StartCoroutine(f);
	}

	IEnumerator Fade(AudioClipConfig cfg, float from, float to, float duration, bool stop)
	{
		for (float t = 0f; t < duration; t += Time.deltaTime)
		{
			cfg.fade = Mathf.Lerp(from, to, t / duration);
			yield return null;
		}
		cfg.fade = to;
		if (stop)
		{
			cfg.source.Stop();
			cfg.fade = 1f;
		}
		fades.Remove(cfg);
	}
}

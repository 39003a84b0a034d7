/*
 * Drives one planet pack on the level selector. It switches particles, fades its looping music in
 * and out, chooses day or night colours, and sets the twenty level buttons from save progress.
 * Music is skipped for packs whose name contains "mysterious". At most one fade-out coroutine runs
 * at a time, tracked in disablingMusic.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PlanetPack : MonoBehaviour {

	public string packName;
	public SkyColor skyDayColor;
	public SkyColor skyNightColor;
	public Color lightDayColor;
	public Color lightNightColor;
	LerpObject _lo;
	public LerpObject lerp {
		get{
			if(_lo == null)
				_lo = GetComponent<LerpObject>();
			return _lo;
		}
	}
	public ParticleSystem particles;
	public RefAudioClip music;
	public Animator planetAnim,anim;

	void OnEnable()
	{
		if(particles != null)
		{
			particles.gameObject.SetActive(true);
			particles.enableEmission = true;
		}
		if(UIManager.CanPlayPlanetMusic && !packName.Contains("mysterious"))
			StartCoroutine(EnableMusic());
	}
	void OnDisable()
	{
		if(musicplaying)
			SoundEventManager.I.StopLoopNow(cfg,1f);
		musicplaying = false;
	}
	bool musicplaying;
	IEnumerator musicRoutine;
	AudioClipConfig cfg;
	public IEnumerator EnableMusic(float f = 0f)
	{
		// Because && binds tighter than ||, music restarts either when it is not playing or when a
		// fade-out is pending for a non-mysterious pack; the pending fade-out is cancelled first.
		if(!musicplaying || disablingMusic != null && !packName.Contains("mysterious"))
		{
			if(disablingMusic != null)
				StopCoroutine(disablingMusic);
			musicplaying = true;

			cfg = SoundEventManager.I.findcfg(music);
			SoundEventManager.I.StopLoopNow(cfg,1f);
			yield return new WaitForSeconds(0.2f);
			if(!cfg.isPlaying)
				SoundEventManager.I.PlayLoop(cfg,()=>{
				},0f,f);
			StartCoroutine(FadeSoundBack());
			disablingMusic = null;
		}
	}
	IEnumerator FadeSoundBack()
	{
		float targ;
		// The target is the current volume in arcade mode once the game has started, and 1
		// otherwise. The volume rises from 0 over about half a second.
		if(Globals.I.mode == Enums.Mode.ARCADE&& GameScript.I.started)
			targ = cfg.globalMulVolume;
		else targ = 1f;
		cfg.globalMulVolume = 0f;
		for(float t = 0f; t < 1f; t+= Time.deltaTime*2)
		{
			cfg.globalMulVolume = Mathf.Lerp(0f,targ,t);
			yield return new WaitForEndOfFrame();
		}
	}

	IEnumerator disablingMusic;
	bool disable;
	public void DisableMusic()
	{
		if(disablingMusic != null)
			return;
		disablingMusic = IDisableMusic();
		// Outside arcade mode an inactive object is switched on so the coroutine can run, and
		// IDisableMusic switches it off again after the one-second fade.
		if(!gameObject.activeSelf && Globals.I.mode != Enums.Mode.ARCADE)
		{
			disable = true;
			gameObject.SetActive(true);
		}
		if(gameObject.activeSelf)
			StartCoroutine(disablingMusic);
	}
	IEnumerator IDisableMusic()
	{
		if(cfg == null)
		{
			disablingMusic = null;
			if(disable)
				gameObject.SetActive(false);
			disable = false;
			yield break;
		}
		SoundEventManager.I.StopLoop(cfg,-1f);
		yield return new WaitForSeconds(1f);
		musicplaying = false;
		disablingMusic = null;
		if(disable)
			gameObject.SetActive(false);
		disable = false;
	}

	public void DisableMusicNow()
	{
		if(SoundEventManager.I != null)
			SoundEventManager.I.StopLoopNow(music);
		musicplaying = false;
	}

	public void DisableParticles()
	{
		if(particles != null)
		{
			particles.enableEmission = false;
			particles.gameObject.SetActive(false);
		}
	}

	public void DisableUI()
	{
		UIManager.I.LockedPack.SetActive(false);
		UIManager.I.UnlockedPack.SetActive(false);
	}
	public void SetLevels()
	{
		if(!Globals.I.unlocked_packed[UIManager.I.current_pack])
		{
			UIManager.I.UnlockedPack.SetActive(false);
			return;
		} else {
			UIManager.I.LockedPack.SetActive(false);
			UIManager.I.UnlockedPack.SetActive(true);
		}
		// Levels come twenty per pack. lastUnlocked 45 gives pack 2, slot 5: on pack 2, buttons 0
		// to 4 are available, 5 is selected and 6 to 19 are locked. On other packs, every button
		// is locked if the pack lies beyond pack 2 and available if it lies before it.
		int lastUnlockedPack = Globals.I.lastUnlocked.val / 20;
		if(lastUnlockedPack != UIManager.I.current_pack)
		{
			int j = 0;
			foreach(var lb in UIManager.I.levelButtons)
			{
				lb.state = lastUnlockedPack < UIManager.I.current_pack ? LevelButton.ButtonState.LOCKED :
					 LevelButton.ButtonState.AVAILABLE;
				int v = j + UIManager.I.current_pack * 20;
				lb._Check.enabled = Globals.I.finished_level[v];
				j++;
			}
		} else {
			int lastUnlockedSlot = Globals.I.lastUnlocked.val % 20;
			for(int j = 0; j < 20; j++)
			{
				int v = j + UIManager.I.current_pack * 20;
				var lb = UIManager.I.levelButtons[j];
				if(j == lastUnlockedSlot)
					lb.state = LevelButton.ButtonState.SELECTED;
				else if(j < lastUnlockedSlot)
					lb.state = LevelButton.ButtonState.AVAILABLE;
				else lb.state = LevelButton.ButtonState.LOCKED;
				lb._Check.enabled = Globals.I.finished_level[v];
			}
		}
	}
	
	public SkyColor GetSkyColor(int pack)
	{
		// Packs alternate between day and night in blocks of the planet count; with four planets,
		// packs 0 to 3 are day, 4 to 7 are night, and 8 to 11 are day again.
		if(pack % (AnimationManager.I.planets3D.Length*2) < AnimationManager.I.planets3D.Length)
		{
			return skyDayColor;
		} else {
			return skyNightColor;
		}
	}
	public Color GetLightColor(int pack)
	{
		if(pack % (AnimationManager.I.planets3D.Length*2) < AnimationManager.I.planets3D.Length)
		{
			return lightDayColor;
		} else {
			return lightNightColor;
		}
	}

	public void BuyPack()
	{
		// A pack costs 1500 coins. When coins are short, a fail sound plays and a coin ad is
		// offered if one is ready.
		if(Globals.UseCoins&&Globals.I.coins.val < 1500)
		{
			SoundEventManager.I.Play(AudioCollection.I.sfx_ingame_swap_fail,0f);
			if(UnityAdsManager.I.isUnityAdsReady())
				UnityAdsManager.I.AskForCoins();
			return;
		}
		Globals.I.unlocked_packed[UIManager.I.current_pack] = true;
		if(Globals.UseCoins) Globals.I.coins.val -= 1500;
		Globals.I.bought_packs.val ++;
		SetLevels();
	}

	void LateUpdate()
	{
		// Stops the loop once planet music is disallowed, except for mysterious packs or during
		// the first play.
		if(musicplaying && !UIManager.CanPlayPlanetMusic && !packName.Contains("mysterious") && !UIManager.I.FromFirstPlay)
		{
			musicplaying = false;
			SoundEventManager.I.StopLoop(music,-1f);
		}
	}

	public AudioClipConfig Getcfg() {
		return cfg;
	}

	public void ApplyVolume(float f) {

		cfg.globalMulVolume = f;
	}
}

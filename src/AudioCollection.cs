/*
 * Holds the game's sound clip references, grouped under inspector headers, behind a static
 * accessor I; other scripts pass these fields to SoundEventManager.
 */
using UnityEngine;

public class AudioCollection : MonoBehaviour {

	static AudioCollection _instance;
	public static AudioCollection I { 
		get { 
			if (_instance == null)
				_instance = FindObjectOfType<AudioCollection>(); 
			return _instance;
		}
	}

	[Header("INGAME")]
	public RefAudioClip sfx_ingame_swap_square;
	public RefAudioClip sfx_ingame_swap_fail;
	public RefAudioClip sfx_ingame_combo1;
	public RefAudioClip sfx_ingame_combo2;
	public RefAudioClip sfx_ingame_combo3;
	public RefAudioClip sfx_ingame_combo4;
	public RefAudioClip sfx_arcade_spawn;    
	public RefAudioClip sfx_fallen_square;
	public RefAudioClip sfx_alert_arcade;
	public RefAudioClip sfx_coins;

	[Header("MENU")]	
	public RefAudioClip sfx_menu_click;
	public RefAudioClip sfx_menu_back;
	public RefAudioClip sfx_menu_nextpage;
	public RefAudioClip sfx_menu_slide;
	public RefAudioClip sfx_menu_blocked;

	[Header("ENDGAME")]
	public RefAudioClip jingle_victory;
	public RefAudioClip jingle_defeat;

	[Header("ANIMATION")]
	public RefAudioClip jingle_ufo;
	public RefAudioClip square_spawning;
	public RefAudioClip ufo_between;
	public RefAudioClip square_falling_light;
	/// <summary>
	/// These arrays hold several clips for one kind of event; which element plays is chosen by
	/// callers.
	/// </summary>
	public RefAudioClip[] BubbleBlast;
	public RefAudioClip[] Squares;
	public RefAudioClip[] sfx_bubble_uhoh;
	public RefAudioClip music_stress;
	public RefAudioClip logo_sound;
}

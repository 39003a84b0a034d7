/*
 * Acts as a mute toggle for both music and sound volume. When enabled, it saves both volumes and
 * shows as on only if both are zero. Turning it on sets both volumes to 0; turning it off restores
 * the saved values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ToogleMusicPause : MonoBehaviour
{  
    private bool prev;
    private Toggle t;
    private float prev_music, prev_sound;

    void OnEnable()
    {
        t = GetComponent<Toggle>();
        prev = t.isOn;
        prev_music = Globals.I.volume_music.val;
        prev_sound = Globals.I.volume_sfx.val;
        t.isOn = Globals.I.volume_music.val <= 0 && Globals.I.volume_sfx.val <= 0;
        // If both volumes were already zero, 1 is saved instead so that unmuting is audible.
        if (t.isOn && prev_music == 0 && prev_sound == 0)
        {
            prev_music = 1;
            prev_sound = 1;
        }
    }

    public void OnToggle()
    {
        // prev ignores calls where the toggle's state has not changed since the last handled call.
        if (prev == t.isOn)
            return;
        prev = t.isOn;
        Globals.I.volume_music.val = prev ? 0f : prev_music;
        Globals.I.volume_sfx.val = prev ? 0f : prev_sound;
        if (!prev)
            SoundEventManager.I.Play(AudioCollection.I.sfx_menu_click, 0f);
    }
}

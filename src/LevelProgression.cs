/*
 * Writes a theme name and level position into the attached Text when enabled. GetProg chooses
 * between the furthest progress, with the finished percentage for that pack, and the level
 * currently set in Globals. Packs hold 20 levels, and the theme cycles with the pack index modulo
 * the number of planets; forest and halloween swap when isHalloween is set.
 */
using UnityEngine;

public class LevelProgression : MonoBehaviour {
	public bool GetProg = false;
	void OnEnable () {
		if (GetProg) {
			GetProgression ();
		} else {
			GetCurrentLevel ();
		}
	}

	void GetProgression() {
		string progress = string.Empty;
		// The pack is capped at the last pack, where the level is always shown as 19; lastUnlocked
		// 47 with more packs gives pack 2, level 7.
		int pack = Mathf.Min(Globals.I.lastUnlocked.val / 20, Globals.I.maxPack-1);
		int level = pack == Globals.I.maxPack-1 ? 19 : Globals.I.lastUnlocked.val % 20;
		int finished = 0;
		for (int i = 0; i < 20; i++) {
			if (Globals.I.finished_level [i + pack * 20])
				finished++;
		}

		// If that pack is not unlocked, the display steps back to the last level of the previous
		// pack.
		if (!Globals.I.unlocked_packed [pack]) {
			pack--;
			level = 19;
		}
		// Only remainders 0 to 3 get a theme name; any other remainder adds none.
		switch (pack % AnimationManager.I.planets3D.Length) {
		case 0:
			progress += (Globals.I.isHalloween ? TextManager.translate["res_halloween"] : TextManager.translate["res_forest"])  + " ";
			break;
		case 1:
			progress += TextManager.translate["res_desert"] + " ";
			break;
		case 2:
			progress += TextManager.translate["res_mountain"] + " ";
			break;
		case 3:
			progress += (Globals.I.isHalloween ? TextManager.translate["res_forest"] : TextManager.translate["res_halloween"])  + " ";
			break;
		}		
		// Pack 2, level 7 with 13 of 20 finished gives "3-8" and "(65%)".
		progress += (pack+1) + "-" + (level+1) + "\n(" + Mathf.CeilToInt(100f*(finished/20f)) + "%)";

		GetComponent<UnityEngine.UI.Text> ().text = progress;
	}

	void GetCurrentLevel() {
		string progress = string.Empty;
		int pack = Globals.I.LevelNum / 20;
		switch (pack % AnimationManager.I.planets3D.Length) {
		case 0:
			progress += (Globals.I.isHalloween ? TextManager.translate["res_halloween"] : TextManager.translate["res_forest"])  + " ";
			break;
		case 1:
			progress += TextManager.translate["res_desert"] + " ";
			break;
		case 2:
			progress += TextManager.translate["res_mountain"] + " ";
			break;
		case 3:
			progress += (Globals.I.isHalloween ? TextManager.translate["res_forest"] : TextManager.translate["res_halloween"])  + " ";
			break;
		}		
		progress += (pack+1) + "-" + (Globals.I.LevelNum % 20+1);
		
		GetComponent<UnityEngine.UI.Text> ().text = progress;
	}	
}

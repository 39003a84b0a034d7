/*
 * Pressing R logs the debug pack's level count and leaves the last index in Globals.I.LevelNum.
 */
using UnityEngine;


public class LevelCount : MonoBehaviour {

    // Update is called once per frame
    void Update () {
		if (Input.GetKeyDown(KeyCode.R))
        {
            CountLevel();
        }
	}

    public void CountLevel()
    {
        int max = 0;
        int i = 0;
        Globals.I.LevelNum = -1;
        // Index 0 is counted without a lookup; lookups start at 1.
        do
        {
            Globals.I.LevelNum++;
            max++;
            i++;
        } while (LevelLoader.PackInfo.Get(i, DebugConfig.PackFile) != null);
	Debug.Log("Il y a " + max + " niveaux !");
    }
}

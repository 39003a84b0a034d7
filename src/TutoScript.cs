/*
 * Stores the tutorial steps and shows the tutorial popup and the animated hand cursor. ShowTuto
 * selects the current step and loads a level's solution into it: every move but the last is played
 * automatically and the last is left to the player. The getters, label and hand methods then read
 * that current step. The hand's endpoints are converted from world space to canvas coordinates
 * centered on the canvas.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Gère le texte d'aide pendant les tutos
public class TutoScript : MonoBehaviour
{
    private float _d;

    [Serializable]
    public class TutoStep
    {
        public int lvl_id;
        public Sprite img;
        public string key;
        public List<Move> auto_move;
        public Move player_move;
    }

    public GameObject PopUp;
    public Text txt;
    public Image img;
    public TutoStep[] steps;
    public CursorScript hand;

    public UI ui;

    private Vector3 GetWorldPosition(int x, int y)
    {
        // Column 3 maps to x 0 and each column steps 23.9 units in the negative direction. For
        // example, x = 5, y = 2 gives (-47.8, 47.2, 46.8).
        float f = 23.9f * -(x - 3);
        float h = 23.6f * y;
        return new Vector3(f, h, 46.8f);
    }

    private int current;

    public void ShowTuto(int s, Level l = null)
    {
        PopUp.SetActive(true);
        img.sprite = steps[s].img;
        current = s;
        // Cleared before the null check, so a call without a level leaves no automatic moves;
        // player_move keeps its earlier value.
        steps[current].auto_move.Clear();

        if (l == null)
            return;

        // For example, a 3-move solution gives 2 automatic moves and makes the third the player
        // move; an empty solution changes nothing.
        for (int i = 0; i < l.solution.Count; i++)
        {
            if (i == l.solution.Count - 1)
                steps[current].player_move = l.solution[i];
            else
                steps[current].auto_move.Add(l.solution[i]);
        }
    }

    public int GetAutoCount()
    {
        return steps[current].auto_move.Count;
    }

    public Move GetMove(int i)
    {
        return steps[current].auto_move[i];
    }

    public void UpdateLabel()
    {
        txt.text = TextManager.translate[steps[current].key];
    }

    public void ClosePopup()
    {
        PopUp.SetActive(false);
        if (Globals.I.mode == Enums.Mode.CLASSIC)
        {
            // Exactly one of the two challenge panels is shown, depending on Globals.UseCoins.
            UIManager.I.ChallengeUIWithCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && Globals.UseCoins);
            UIManager.I.ChallengeUIWithoutCoins.SetActive(Globals.I.mode == Enums.Mode.CLASSIC && !Globals.UseCoins);
        }
        else
            UIManager.I.ArcadeUI.SetActive(true);
    }

    #region AutoIndication

    public void AutoStep(Vector3 v1, Vector3 v2)
    {
        hand.gameObject.SetActive(true);
        v1 = Camera.main.WorldToViewportPoint(v1);
        v2 = Camera.main.WorldToViewportPoint(v2);

        RectTransform canvas = FindObjectOfType<Canvas>().GetComponent<RectTransform>();

        // Viewport 0 to 1 is mapped to half the canvas size on either side of its center. For
        // example, on a canvas 1080 wide, viewport x 0.5 gives 0 and x 1 gives 540. The first
        // Canvas found is used.
        Vector3 p1 = new Vector3(v1.x * canvas.sizeDelta.x - canvas.sizeDelta.x * 0.5f, v1.y * canvas.sizeDelta.y - canvas.sizeDelta.y * 0.5f);
        Vector3 p2 = new Vector3(v2.x * canvas.sizeDelta.x - canvas.sizeDelta.x * 0.5f, v2.y * canvas.sizeDelta.y - canvas.sizeDelta.y * 0.5f);

        hand.DisplayHandOnce(p1, p2);
    }
    #endregion


    private Vector3 v1p, v2p;

    /// <summary>
    /// Does nothing while the pause UI is shown. The converted endpoints are kept so
    /// PlayerStepPause can restart the looping hand after a pause.
    /// </summary>
    public void PlayerStep(Vector3 v1, Vector3 v2)
    {
        if (UIManager.I.PauseUI.activeSelf) return;
        hand.gameObject.SetActive(true);
        v1 = Camera.main.WorldToViewportPoint(v1);
        v2 = Camera.main.WorldToViewportPoint(v2);

        RectTransform canvas = FindObjectOfType<Canvas>().GetComponent<RectTransform>();

        Vector3 p1 = new Vector3(v1.x * canvas.sizeDelta.x - canvas.sizeDelta.x * 0.5f, v1.y * canvas.sizeDelta.y - canvas.sizeDelta.y * 0.5f);
        Vector3 p2 = new Vector3(v2.x * canvas.sizeDelta.x - canvas.sizeDelta.x * 0.5f, v2.y * canvas.sizeDelta.y - canvas.sizeDelta.y * 0.5f);

        v1p = p1;
        v2p = p2;
        hand.DisplayHandLoop(p1, p2);
    }
    public void PlayerStepPause()
    {
        hand.gameObject.SetActive(true);
        hand.DisplayHandLoop(v1p, v2p);
    }

    /// <summary>
    /// Returns the index of the first step with lvl_id equal to i, or -1 if no step matches.
    /// </summary>
    public int GetTutoLevel(int i)
    {
        for (int j = 0; j < steps.Length; j++)
        {
            if (steps[j].lvl_id == i)
                return j;
        }
        return -1;
    }

    public void HideHand()
    {
        hand.gameObject.SetActive(false);
    }


    public Move GetPlayerMove()
    {
        return steps[current].player_move;
    }

    /// <summary>
    /// t = -1 reads the current step; any other t is used as a step index.
    /// </summary>
    public Cell.Coord GetPlayerMove(int t)
    {
        return t == -1 ? steps[current].player_move.from : steps[t].player_move.from;
    }
    public Cell.Coord GetPlayerEnd(int t)
    {
        return t == -1 ? steps[current].player_move.to : steps[t].player_move.to;
    }
}

/*
 * Turns pointer input on a block into one-step moves and animates the block toward its grid slot.
 * OnMouseDown starts a drag when the game allows interaction and the block may move. OnMouseDrag
 * locks the drag to one axis, moves the block on screen and commits a move once the pointer
 * travels 70 pixels, and OnMouseUp ends the drag and may treat a quick release as a swipe.
 * LateUpdate, idle while dragging, glides the block toward GetWorldPosition of its cell, speeding
 * up during falls and playing landing effects.
 */
using UnityEngine;

public class VisualCell : MonoBehaviour
{

    /// <summary>
    /// Base glide speed in world units per second, multiplied by speed.
    /// </summary>
    private const float maxDistance = 150;

    public Cell boxCell;

    // Drag

    private Vector3 SelectionPosition;
    private Vector3 PreviousPosition;
    private float timedown;
    private Vector3 StartCellPos;
    public bool dragging;
    private bool moving_x;
    private bool moving_y;

    public bool move_down = false;
    public float speed = 1;
    public float ajout = 0.1f;

    /// <summary>
    /// Columns mirror around column 3: x 3 gives 0, x 0 gives 71.7 and x 6 gives -71.7; row 2 gives
    /// 47.2, and depth stays 46.8.
    /// </summary>
    public Vector3 GetWorldPosition(int x, int y)
    {
        float _x = (23.9f * -(x - 3));
        float _y = (23.6f * (y));
        return new Vector3(_x, _y, 46.8f);
    }

    void OnMouseDown()
    {
        if (!FindObjectOfType<GameScript>().CanInteract())
            return;

        if (!boxCell.l.CanMove(boxCell))
            return;

        SelectionPosition = Input.mousePosition;
        PreviousPosition = SelectionPosition;
        StartCellPos = transform.position;

        dragging = true;
        moving_x = false;
        moving_y = false;
        // Read by OnMouseUp for its 0.75-second swipe window.
        timedown = Time.timeSinceLevelLoad;

        SoundEventManager.I.PlayMulti(AudioCollection.I.Squares[Random.Range(0, AudioCollection.I.Squares.Length)], 0);

        // Cancels pending invokes so a scheduled CallAnimator does not run during the drag;
        // release schedules a new one.
        boxCell.CancelInvoke();
        boxCell.anim.enabled = true;
        boxCell.anim.SetTrigger("Close");
    }



    void OnMouseUp()
    {
        // A drag that already committed a move has cleared dragging, so its release cannot add a
        // second step.
        bool swiping = dragging;
        dragging = false;
        boxCell.anim.SetTrigger("Open");
        boxCell.Invoke("CallAnimator", Random.Range(2f, 20f));
        // A release within 0.75 s of a drag that has not moved the block yet counts as a swipe, but
        // only in arcade mode; the dominant axis of the total movement picks a one-step move. The
        // axis already locked during the drag blocks the other one.
        if (swiping && Time.timeSinceLevelLoad - timedown < 0.75f && Globals.I.mode == Enums.Mode.ARCADE)
        {
            Vector3 uppos = Input.mousePosition;
            float x = uppos.x - SelectionPosition.x;
            float y = uppos.y - SelectionPosition.y;

            if ((x > 0) && Mathf.Abs(x) > Mathf.Abs(y) && !moving_y)
            {
                dragging = false;
                speed = 1;
                move_down = false;
                boxCell.l.move(boxCell, 1, 0);
            }
            else if ((x < 0) && Mathf.Abs(x) > Mathf.Abs(y) && !moving_y)
            {
                dragging = false;
                speed = 1;
                move_down = false;
                boxCell.l.move(boxCell, -1, 0);
            }
            else if ((y > 0) && Mathf.Abs(y) > Mathf.Abs(x) && !moving_x)
            {
                boxCell.l.move(boxCell, 0, 1);
                speed = 1;
                move_down = false;
                dragging = false;

            }
            else if ((y < 0) && Mathf.Abs(y) > Mathf.Abs(x) && !moving_x)
            {
                boxCell.l.move(boxCell, 0, -1);
                speed = 1;
                move_down = false;
                dragging = false;

            }
        }
    }

    private void OnMouseDrag()
    {
        if (!FindObjectOfType<GameScript>().CanInteract())
            return;

        if (!dragging)
            return;

        Vector3 newPosition = Input.mousePosition;
        float x = newPosition.x - SelectionPosition.x;
        float y = newPosition.y - SelectionPosition.y;
        Vector3 previousScreenPosition = Camera.main.WorldToScreenPoint(transform.position);


        // Movement of 5 pixels or less locks no axis; once one axis is locked, the other is
        // ignored until the next press.
        if (Mathf.Abs(x) > 5 && Mathf.Abs(x) > Mathf.Abs(y) && !moving_y)
        {
            moving_x = true;
            previousScreenPosition.x += newPosition.x - PreviousPosition.x;
        }
        else if (Mathf.Abs(y) > 5 && Mathf.Abs(x) < Mathf.Abs(y) && !moving_x)
        {
            // An upward drag with nothing found above the block's top snaps back once the block
            // reaches its start height, so it cannot be lifted into empty space; a downward drag
            // at row 0 snaps back too.
            if (y > 0 && boxCell.l[boxCell.x, boxCell.y + boxCell.h] == null)
            {
                if (transform.position.y >= StartCellPos.y)
                {
                    transform.position = StartCellPos;
                    return;
                }
            }
            if (y < 0 && Mathf.Abs(y) > Mathf.Abs(x) && boxCell.y == 0)
            {
                transform.position = StartCellPos;
                return;
            }


            moving_y = true;
            previousScreenPosition.y += newPosition.y - PreviousPosition.y;
        }

        // The on-screen position updates only while the vertical offset exceeds one pixel, even
        // during horizontal drags.
        if (Mathf.Abs(y) > 1)
            transform.position = Camera.main.ScreenToWorldPoint(previousScreenPosition);

        PreviousPosition = newPosition;

        // Crossing 70 pixels on the locked axis commits one step and ends the drag, so later drag
        // events return early and LateUpdate glides the block to its new cell.
        if ((x > 70) && Mathf.Abs(x) > Mathf.Abs(y) && !moving_y)
        {
            speed = 1;
            move_down = false;
            boxCell.l.move(boxCell, 1, 0);
            dragging = false;
            boxCell.anim.SetTrigger("Open");
            boxCell.Invoke("CallAnimator", Random.Range(2f, 20f));
        }
        else if ((x < -70) && Mathf.Abs(x) > Mathf.Abs(y) && !moving_y)
        {
            dragging = false;
            speed = 1;
            move_down = false;
            boxCell.l.move(boxCell, -1, 0);
            boxCell.anim.SetTrigger("Open");
            boxCell.Invoke("CallAnimator", Random.Range(2f, 20f));
        }
        else if ((y > 70) && Mathf.Abs(y) > Mathf.Abs(x) && !moving_x)
        {
            boxCell.l.move(boxCell, 0, 1);
            speed = 1;
            move_down = false;
            dragging = false;
            boxCell.anim.SetTrigger("Open");
            boxCell.Invoke("CallAnimator", Random.Range(2f, 20f));
        }
        else if ((y < -70) && Mathf.Abs(y) > Mathf.Abs(x) && !moving_x)
        {
            boxCell.l.move(boxCell, 0, -1);
            speed = 1;
            move_down = false;
            dragging = false;
            boxCell.anim.SetTrigger("Open");
            boxCell.Invoke("CallAnimator", Random.Range(2f, 20f));
        }
    }

    void LateUpdate()
    {
        if (dragging)
        {
            return;
        }
        if (!boxCell._canMove) return;

        // Step size grows with speed; during a fall speed gains ajout every frame, so after 10
        // frames at 0.1 it is 2, or 300 units per second.
        transform.localPosition = Vector3.MoveTowards(transform.localPosition, GetWorldPosition(boxCell.x, boxCell.y), maxDistance * Time.deltaTime * speed);
        if (move_down)
        {
            speed += ajout;
        }
        // MoveTowards lands exactly on the target, so this equality is reached; landing resets
        // speed and ajout.
        if (transform.localPosition == GetWorldPosition(boxCell.x, boxCell.y) && move_down)
        {
            move_down = false;
            speed = 1;
            ajout = 0.1f;
            // A landing sound already playing gets an overlapping copy only after 0.1 seconds of
            // play, a silent one starts normally, and landings within 0.1 seconds of the last stay
            // silent.
            if (SoundEventManager.I.findcfg(AudioCollection.I.sfx_fallen_square).isPlaying && SoundEventManager.I.findcfg(AudioCollection.I.sfx_fallen_square).playedTime > 0.1f)
                SoundEventManager.I.PlayMulti(AudioCollection.I.sfx_fallen_square, 0);
            else if (!SoundEventManager.I.findcfg(AudioCollection.I.sfx_fallen_square).isPlaying)
                SoundEventManager.I.Play(AudioCollection.I.sfx_fallen_square, 0);
            if (boxCell.y == 0)
            {
                FXManager.FallOnGround(transform);
            }
        }
        // Hides every eyelid renderer when the animator is off, checking only the first one.
        if (!boxCell.anim.enabled && boxCell.eyelids[0].enabled == true)
        {
            foreach (MeshRenderer i in boxCell.eyelids)
                i.enabled = false;
        }
    }
}

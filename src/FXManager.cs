/*
 * Spawns one-shot particle effects from prefabs and drives a few particle systems that stay in the
 * scene. Every static entry point goes through the cached FXManager instance, so callers need no
 * reference to it. Spawned copies are parented under the object named "FXHolder", reset to unit
 * local scale, moved to the "Particles" layer and offset from the position they are given. The UFO
 * light stays active after PlayLight until StopLight stops and hides it.
 */
using UnityEngine;
using UnityEngine.Advertisements;

public class FXManager : MonoBehaviour
{
    public GameObject sfx_disappearance, sfx_reappear, sfx_falling_Ufo, sfx_falling_ground, sfx_swap;
    public ParticleSystem[] sfx_out_of_ground;
    public ParticleSystem sfx_light_ufo;

    /// <summary>
    /// Found by FindObjectOfType on first access and cached; if none exists, _I stays null and the
    /// search runs again on every access.
    /// </summary>
    static private FXManager _I;
    static private FXManager I
    {
        get
        { 
            if (_I == null)
                _I = FindObjectOfType<FXManager>();
            return _I;
        }
    }

    static private Transform _fx;
    /// <summary>
    /// GameObject.Find only returns active objects, so "FXHolder" must be active the first time an
    /// effect is spawned; the result is then cached.
    /// </summary>
    static private Transform fx
    {
        get
        { 
            if (_fx == null)
                _fx = GameObject.Find("FXHolder").transform;
            return _fx;
        }
    }

    static public void Disappearance(Transform wp)
    {
        GameObject go = Instantiate(I.sfx_disappearance);
        go.transform.SetParent(fx);
        go.transform.localScale = Vector3.one;
        Vector3 v3 = wp.position;
        // Raises the effect 12.5 units above the given transform.
        v3 += new Vector3(0, 12.5f);
        go.transform.position = v3;
        go.layer = LayerMask.NameToLayer("Particles");

    }

    static public void Reappear()
    {
        GameObject go = Instantiate(I.sfx_reappear);
        go.transform.SetParent(fx); 
        go.transform.localScale = Vector3.one;
        go.layer = LayerMask.NameToLayer("Particles");
    }

    static public void FallOnGround(Transform wp)
    {
        GameObject go = Instantiate(I.sfx_falling_ground);
        go.transform.SetParent(fx); 
        go.transform.localScale = Vector3.one;
        Vector3 v3 = wp.position;
        // Offsets 2.5 up and 12.5 along z from the transform, unlike the UFO variant below, which
        // uses only the z offset.
        v3 += new Vector3(0, 2.5f, 12.5f);
        go.transform.position = v3;
        go.layer = LayerMask.NameToLayer("Particles");
    }
    static public void FallOnGroundUFO(Transform wp)
    {
        GameObject go = Instantiate(I.sfx_falling_Ufo);
        go.transform.SetParent(fx); 
        go.transform.localScale = Vector3.one;
        Vector3 v3 = wp.position;
        v3 += new Vector3(0, 0, 12.5f);
        go.transform.position = v3;
        go.layer = LayerMask.NameToLayer("Particles");
    }

    /// <summary>
    /// x and y give the swap direction by sign. For example, x = 1, y = 0 gives an offset of (12.5,
    /// 15.5, 32.5) and rotation 0. If both are nonzero the offsets add and the y branch's rotation
    /// (radians) replaces the x one. If both are zero only the z offset applies and the prefab's
    /// rotation is kept.
    /// </summary>
    static public void Swap(int x, int y, Vector3 wp)
    {
        GameObject go = Instantiate(I.sfx_swap);
        go.transform.SetParent(fx); 
        go.transform.localScale = Vector3.one;
        Vector3 v3 = wp;
        v3 += new Vector3(0, 0, 32.5f);
        go.layer = LayerMask.NameToLayer("Particles");
        if (x > 0)
        {
            v3 += new Vector3(12.5f, 15.5f, 0f);
            go.GetComponent<ParticleSystem>().startRotation = 0;
        }else if (x < 0)
        {
            v3 += new Vector3(-12.5f, 16.5f, 0f);
            go.GetComponent<ParticleSystem>().startRotation = Mathf.PI;
        }
        if (y > 0)
        {
            v3 += new Vector3(0f, 17.5f, 0f);
            go.GetComponent<ParticleSystem>().startRotation = -Mathf.PI / 2f;
        }
        else if (y < 0)
        {
            v3 += new Vector3(0f, -17.5f, 0f); 
            go.GetComponent<ParticleSystem>().startRotation = Mathf.PI / 2f;
        }
        go.transform.position = v3;
    }

    static public void PlayArcadeSpawn()
    {
        // Replays every system in the array together; none are instantiated.
        foreach (ParticleSystem ps in I.sfx_out_of_ground)
            ps.Play();
    }

    static public void PlayLight(bool next = false)
    {
        I.sfx_light_ufo.gameObject.SetActive(true);
        // The light moves to x 6.2 and z 0; next selects height 176.3 instead of 216.3.
        I.sfx_light_ufo.transform.position = new Vector3(6.2f, next ? 176.3f : 216.3f);
        I.sfx_light_ufo.Play();
    }
    static public void StopLight()
    {
        I.sfx_light_ufo.Stop();
        I.sfx_light_ufo.gameObject.SetActive(false);
    }

}

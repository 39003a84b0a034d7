/*
 * Runs three separate on/off timers each frame: one for a particle system and one each for two
 * Animators that play the same animation state. Each timer adds deltaTime to its factor field.
 * When the factor reaches the next value, the timer toggles its effect, resets the factor to zero
 * and picks the next interval, so any time past the threshold is dropped.
 */
using UnityEngine;

public class WhispScript : MonoBehaviour
{

    public ParticleSystem whisps;
    public Animator dood_animator;
    public Animator light_animator;

    /// <summary>
    /// next_* is the length of the current phase in seconds, factor_* the time spent in it, and
    /// playing_* tells which phase is running.
    /// </summary>
    float next_whisp;
    float factor_whisp;
    bool playing_whisp;

    float next_dood;
    float factor_dood;
    bool playing_dood;

    float next_light;
    float factor_light;
    bool playing_light;

    // Use this for initialization
    void Start()
    {
        factor_whisp = 0f;
        next_whisp = UnityEngine.Random.Range(1f, 5f);
        whisps.Stop(true);
        playing_whisp = false;

        factor_dood = 0f;
        next_dood = UnityEngine.Random.Range(5f, 7f);
        dood_animator.enabled = false;

        factor_light = 0f;
        next_light = UnityEngine.Random.Range(5f, 10f);
        light_animator.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        factor_whisp += Time.deltaTime;
        if (factor_whisp >= next_whisp)
        {
            if (!playing_whisp)
            {
                whisps.Play(true);
                factor_whisp = 0;
                playing_whisp = true;
                // Whisps play for 1 to 2 s, then pause for 1 to 5 s.
                next_whisp = UnityEngine.Random.Range(1f, 2);
            }
            else
            {
                whisps.Stop(true);
                factor_whisp = 0;
                playing_whisp = false;
                next_whisp = UnityEngine.Random.Range(1f, 5);
            }
        }

        factor_dood += Time.deltaTime;
        if (factor_dood >= next_dood)
        {
            if (!playing_dood)
            {
                dood_animator.enabled = true;
                dood_animator.Play("Light_Eclairs_Animation", 0, 0f);
                // The dood animation runs for 4.033 s. Then the animator is disabled and its
                // transform put back at a fixed local position, and the next wait is 5 to 7 s.
                next_dood = 4.033f;
                factor_dood = 0;
                playing_dood = true;
            }
            else
            {
                dood_animator.enabled = false;
                dood_animator.transform.localPosition = new Vector3(-15.2f, 3.5f, -122.5f);
                next_dood = UnityEngine.Random.Range(5f, 7f);
                playing_dood = false;
                factor_dood = 0f;
            }
        }

        factor_light += Time.deltaTime;
        if (factor_light >= next_light)
        {
            if (!playing_light)
            {
                light_animator.enabled = true;
                light_animator.Play("Light_Eclairs_Animation", 0, 0f);
                // The light animation runs for 0.584 s. Afterwards the light's intensity is set
                // back to 1.3 and the next wait is 5 to 10 s.
                next_light = 0.584f;
                factor_light = 0;
                playing_light = true;
            }
            else
            {
                light_animator.enabled = false;
                light_animator.GetComponent<Light>().intensity = 1.3f;
                next_light = UnityEngine.Random.Range(5f, 10f);
                playing_light = false;
                factor_light = 0f;
            }
        }

    }
}

/*
 * Samples frame times for a short while after start. While frames are fast it gives the Light on
 * the same object soft shadows, and when they are slow it turns shadows off, then the component
 * removes itself. Losing focus stops the sampling, and regaining focus starts it again after a
 * one-second delay.
 */
using UnityEngine;
using System.Collections;

public class PerformanceChecker : MonoBehaviour
{

    int count;
    float _f;

    IEnumerator test;

    void Start()
    {
        _f = 0;
        test = testframe();
        StartCoroutine(test);
    }

    void Update()
    {
    }

    IEnumerator testframe(float delay = 0)
    {
        int i = 0;

        if( Time.deltaTime > 0.05f)
        {
            GetComponent<Light>().shadows = LightShadows.None;
        }

        if(delay != 0)
            yield return new WaitForSeconds(delay);
        // Samples at most ten frames: a frame under 0.04 s turns on soft shadows. If the waiting
        // time summed in _f passes 0.7 s, shadows go off for good. _f is not reset when sampling
        // restarts.
        for (; i < 10; ++i)
        {
            if ( Time.deltaTime < 0.04f)
            {
                GetComponent<Light>().shadows = LightShadows.Soft;
            }
            yield return new WaitForSeconds(Time.deltaTime);
            _f += Time.deltaTime;
            if (_f > 0.7f)
            {
                GetComponent<Light>().shadows = LightShadows.None;
                Destroy(this);
                yield break;
            }
        }
        if (Time.deltaTime < 0.04f)
        {
            GetComponent<Light>().shadows = LightShadows.Soft;
        }
        Destroy(this);
    }

    public void OnApplicationFocus(bool f)
    {
        if( !f )
        {
            StopCoroutine(test);
        }
        else
        {
            test = testframe(1);
            StartCoroutine(test);
        }
    }

}

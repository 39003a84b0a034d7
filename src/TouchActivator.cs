/*
 * Turns off the TouchInputModule on this object when the scene starts.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchActivator : MonoBehaviour
{

    void Start()
    {
        GetComponent<TouchInputModule>().enabled = false;
    }

}

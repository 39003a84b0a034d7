using UnityEngine;
using UnityEngine.UI;
using AndroidPlugin;

public class KillMeIfNecessary : MonoBehaviour
{

    public bool onIOS;
    public bool onAmazon;

    // Use this for initialization
    void Start()
    {
        // Hides this object on Amazon builds when onAmazon is set; onIOS is not read here.
        if (onAmazon)
        {
            if (Core.IsAmazon())
                gameObject.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {

    }
}

// Stand-in for the ads plug-in's banner component: a behaviour that only holds whether it is enabled.
using UnityEngine;

public class AdsSprite : MonoBehaviour { }

using System;
using UnityEngine;

/// <summary>
/// A sky's tint and the sky shader's day/night blend.
/// </summary>
[Serializable]
public class SkyColor
{
	public Color tint;
	public float percent;
}

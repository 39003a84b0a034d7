using UnityEngine;

/// <summary>
/// Marks a string field that holds an achievement name of AchievmentPlayerPref.
/// </summary>
public class achievmentAttribute : PropertyAttribute
{
}

using UnityEngine.UI;

/// <summary>
/// The game's button.
/// </summary>
public class AdvancedButton : Button
{
}

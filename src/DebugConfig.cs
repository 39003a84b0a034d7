/// <summary>
/// Build settings: the Resources name of the level pack, and QuickLoad, which starts straight
/// into the first level with no tutorial or animation (off in a player build).
/// </summary>
public class DebugConfig
{
	public static string PackFile { get { return "levels"; } }
	public static bool QuickLoad { get { return false; } }
}

/// <summary>
/// Nests the three-value Mode enum: CLASSIC, ARCADE and TUTO.
/// </summary>
public class Enums
{
	public enum Mode
	{
		CLASSIC,
		ARCADE,
		TUTO,
	}
}

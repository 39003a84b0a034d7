/// <summary>
/// Horizontal alignment choices: left, centre and right, in that order.
/// </summary>
public enum AlignHorizontalEnum
{
	AlignLeft,
	AlignCenter,
	AlignRight,
}

/// <summary>
/// Vertical alignment choices: top, middle and bottom, in that order.
/// </summary>
public enum AlignVerticalEnum
{
	AlignTop,
	AlignMiddle,
	AlignBottom,
}

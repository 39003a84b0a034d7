/*
 * Bit flags that combine: 3 means FlipHorizontal plus FlipVertical.
 */
using System;

[Flags]
public enum FlipEnum
{
	None = 0,
	FlipHorizontal = 1,
	FlipVertical = 2,
}

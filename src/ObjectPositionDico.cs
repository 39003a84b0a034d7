/*
 * Stored layout data: a list of positions and scales plus a color.
 */
using UnityEngine;

[System.Serializable]
public class Planet2DTransform
{
	public Vector3 position;
	public Vector3 scale;
}

[System.Serializable]
public class Planet2DPool
{
	public Planet2DTransform[] positions;

	public Color _color;

	public void ApplyPool(LerpObject[] planets)
	{
		// Loops over positions, so planets needs at least as many elements; any extra planets are
		// not moved.
		for (int i = 0; i < positions.Length; ++i)
		{
			planets[i].Move(positions[i].position, positions[i].scale, false);
		}
	}
}

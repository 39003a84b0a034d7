/*
 * Drops a cell in from the side to its current local position, hiding its renderers and VisualCell
 * until the move finishes.
 */
using UnityEngine;

public class SquareAnims : MonoBehaviour
{
	#region Field
	VisualCell _c;
	public MeshRenderer[] m;

	Vector3 from;
	Vector3 to;

	float _d;

	bool _anim;
	#endregion

	#region Property
	VisualCell c
	{
		get
		{
			if (_c == null)
			{_c = GetComponent<VisualCell>();}
			return _c;
		}
	}
	#endregion

	#region Methods
	/// <summary>
	/// The current local position becomes the target; the start uses -x with a fixed height and
	/// depth.
	/// </summary>
	public void Anim(float x)
	{
		to = transform.localPosition;
		from = new Vector3(-x, 202.2f, -23.6f);
		_d = 0f;
		_anim = true;
		c.enabled = false;
		foreach (MeshRenderer mr in m)
		{mr.enabled = false;}
	}

	void Update()
	{
		if (!_anim) return;
		// Doubling deltaTime makes the move last about half a second; renderers appear once _d
		// passes 0.02.
		_d += Time.deltaTime * 2f;
		if (_d > 0.02)
		{foreach (MeshRenderer mr in m)
			{mr.enabled = true;}
		}
		transform.localPosition = Vector3.Lerp(from, to, _d);
		if (_d > 1)
		{
			// Only cells in row 0 trigger the ground impact effect.
			if (GetComponent<Cell>().y == 0)
				FXManager.FallOnGroundUFO(transform);
			c.enabled = true;
			_anim = false;
		}
	}
	#endregion
}

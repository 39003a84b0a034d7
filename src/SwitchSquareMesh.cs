/*
 * Alternates the mesh on each Switch call: odd calls use mesh_2 and even calls use mesh_1.
 */
using UnityEngine;

public class SwitchSquareMesh : MonoBehaviour
{
	public Mesh mesh_1,mesh_2;
	int curr = 0;
	private MeshFilter _mf;
	private MeshFilter mf
	{
		get
		{ 
			if (_mf == null)
				_mf = GetComponent<MeshFilter>();
			return _mf;
		}
	}

	public void Switch()
	{
		mf.mesh = curr++ % 2 == 0 ? mesh_2 : mesh_1;
	}
}

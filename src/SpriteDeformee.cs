/*
 * Builds a mesh from an outer quad fixed at -1 to 1 and an inner quad taken from vertices and uvs,
 * joined by ten triangles. The mesh is rebuilt every frame, even in the editor, so moving the
 * inner corners stretches the texture inside a fixed border. Each frame the object also moves 10%
 * of the remaining way toward target: from 0 toward 10 it reaches 1, then 1.9.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpriteDeformee : MonoBehaviour {

	Mesh mesh;

public	bool update;

	public Vector3 target;

	public Vector3[] vertices = new Vector3[]{
		new Vector3(-0.9f,-0.9f,0f),
		new Vector3(0.9f,-0.9f,0f),
		new Vector3(-0.9f,0.9f,0f),
		new Vector3(0.9f,0.9f,0f)
	};
	public Vector2[] uvs = new Vector2[]{
		new Vector2(0.1f,0.1f),
		new Vector2(0.9f,0.1f),
		new Vector2(0.1f,0.9f),
		new Vector2(0.9f,0.9f)
	};

	// Use this for initialization
	void Start () {
	}

	public void UpdateMesh()
	{
		if(mesh == null)
		{
			mesh = new Mesh();
			MeshFilter filter = gameObject.GetComponent<MeshFilter>();
			filter.mesh = mesh;
		}
		int[] indexes = new int[]{
			4,1,0,
			4,5,1,
			0,2,4,
			2,6,4,
			1,5,3,
			5,7,3,
			2,7,6,
			2,3,7,
			4,6,5,
			5,6,7
		};
		Vector2[] new_uvs = new Vector2[]{
			new Vector2(0f,0f),
			new Vector2(1f,0f),
			new Vector2(0f,1f),
			new Vector2(1f,1f),
			uvs[0],
			uvs[1],
			uvs[2],
			uvs[3],
		};
		Vector3[] new_vertices = new Vector3[]{
			new Vector3(-1f,-1f),
			new Vector3(1f,-1f),
			new Vector3(-1f,1f),
			new Vector3(1f,1f),
			vertices[0],
			vertices[1],
			vertices[2],
			vertices[3],
		};
		mesh.vertices = new_vertices;
		mesh.uv = new_uvs;
		mesh.triangles = indexes;
		mesh.Optimize();
	}

	// Update is called once per frame
	void Update () {
		UpdateMesh ();
		update = false;
		float factor = 0.9f;
		transform.position = transform.position * factor + target * (1f-factor);
	}
}

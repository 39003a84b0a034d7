/*
 * Builds one textured, vertex-coloured quad mesh for the object's MeshFilter and MeshRenderer, in
 * the editor as well as at runtime. Each property setter only sets the _update flag when its value
 * really changes. Update then calls Apply once, so several changes in one frame cost a single
 * rebuild. Apply makes the GameObject's active state match _visible, adds any missing renderer
 * components and rebuilds the whole mesh from the serialized fields. It stops before touching the
 * mesh when there is no material or no main texture.
 */
using UnityEngine;
using UnityEngine.Rendering;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class EB_TextureSprite : MonoBehaviour
{
	[SerializeField]
	protected FlipEnum _flip;

	[SerializeField]
	protected Material _material;

	[SerializeField]
	protected bool _isOpaque;

	[SerializeField]
	protected AlignHorizontalEnum _alignHorizontal = AlignHorizontalEnum.AlignCenter;

	[SerializeField]
	protected AlignVerticalEnum _alignVertical = AlignVerticalEnum.AlignMiddle;

	[SerializeField]
	protected bool _visible = true;

	/// <summary>
	/// Quad extents from the last Apply: start and end on x and on y, in local units.
	/// </summary>
	protected float _vsx, _vex, _vsy, _vey;

	[SerializeField]
	protected float _width = 1f;
	
	[SerializeField]
	protected float _height = 1f;
	
	[SerializeField]
	protected Color _color = Color.white;
	
	/// <summary>
	/// Dirty flag: it starts true and Awake sets it again, so the first Update builds the mesh.
	/// </summary>
	protected bool _update = true;

	public EB_TextureSprite()
	{
	}
		
    public virtual void Start()
    {
    }
    
	public virtual void Awake()
	{
		_update = true;
	}
	
	public virtual void Update()
	{
	    if (_update)
		{
			_update = false;
			Apply();
		}
    }
	
	public Material Material
	{
		get{ return _material; }
		set
		{
			if (value != _material)
			{
				_material = value;
				_update = true;
			}
		}
	}
	
	public bool IsOpaque
	{
		get{ return _isOpaque; }
		set
		{
			if (value != _isOpaque)
			{
				_isOpaque = value;
				_update = true;
			}
		}
	}
	
	public FlipEnum Flip
	{
		get{ return _flip; }
		set
		{
			if (value != _flip)
			{
				_flip = value;
				_update = true;
			}
		}
	}

	public AlignHorizontalEnum AlignHorizontal
	{
		get{ return _alignHorizontal; }
		set
		{
			if (value != _alignHorizontal)
			{
				_alignHorizontal = value;
				_update = true;
			}
		}
	}
	
	public AlignVerticalEnum AlignVertical
	{
		get{ return _alignVertical; }
		set
		{
			if (value != _alignVertical)
			{
				_alignVertical = value;
				_update = true;
			}
		}
	}
	
	public float InnerWidth
	{
		get{ return _width;}
		set
		{
			if (value != _width)
			{
				_width = value;
				_update = true;
			}
		}
	}
	
	public float InnerHeight
	{
		get{ return _height; }
		set
		{
			if (value != _height)
			{
				_height = value;
				_update = true;
			}
		}
	}
	
	/// <summary>
	/// Reports whether a rebuild is waiting for the next Update.
	/// </summary>
	public bool HasUpdate
	{
		get{ return _update; }
	}

	/// <summary>
	/// Forces a rebuild on the next Update, for changes the setters cannot see.
	/// </summary>
	public void invalidate()
	{
		_update = true;
	}

	public Color Color
	{
		get{ return _color; }
		set
		{
			if (value != _color)
			{
				_color = value;
				_update = true;
			}
		}
	}
	
	public bool Visible
	{
		get{ return _visible; }
		set
		{
			if (value != _visible)
			{
				_visible = value;
				_update = true;
				// An inactive object gets no Update, so showing it again activates it here.
				if (_visible)
					gameObject.SetActive(true);
			}
		}
	}
	
	/// <summary>
	/// Sets the quad to the texture's size in pixels, one unit per pixel, and rebuilds at once
	/// instead of waiting for Update.
	/// </summary>
	public void PixelPerfect()
	{
		Texture2D text = (Texture2D)_material.mainTexture;
		if (text == null)
			return;
		
		_width = text.width;
		_height = text.height;

		Apply();
	}

	public void Apply()
	{
		// Hiding deactivates the object, which stops its Update from running, but Apply still goes
		// on to rebuild the mesh.
		if (_visible != gameObject.activeSelf)
		{
			if (!_visible)
			{
				gameObject.SetActive(false);
			}
			else
			{
				gameObject.SetActive(true);
			}
		}
		
		GameObject go = gameObject;
		
		MeshFilter mf = go.GetComponent<MeshFilter>();
		if (mf == null)
		{
			mf = go.AddComponent<MeshFilter>();
		}

		MeshRenderer mr = go.GetComponent<MeshRenderer>();
        if (mr == null)
        {
            // A renderer added here gets shadow casting and receiving turned off, while an
            // existing renderer keeps its own settings.
            mr = go.AddComponent<MeshRenderer>();

            mr.shadowCastingMode = ShadowCastingMode.Off;
            mr.receiveShadows = false;
        }
		
		if (_material == null)
		{
			return;
		}

		mr.sharedMaterial = _material;
		
		Texture text = _material.mainTexture;
		if (text == null)
		{
			return;
		}
		
		float width = _width;
		float height = _height;

		float uvx1 = 0f;
		float uvy1 = 0f;
		float uvx2 = 1f;
		float uvy2 = 1f;

		// A flip swaps the two UV ends, so with FlipHorizontal u runs from 1 to 0 across the quad.
		if ((_flip & FlipEnum.FlipHorizontal) == FlipEnum.FlipHorizontal)
		{
			float tmp = uvx1;
			uvx1 = uvx2;
			uvx2 = tmp;
		}
		
		if ((_flip & FlipEnum.FlipVertical) == FlipEnum.FlipVertical)
		{
			float tmp = uvy1;
			uvy1 = uvy2;
			uvy2 = tmp;
		}
			
		Mesh mesh = mf.sharedMesh;
		// A missing mesh is created through mf.mesh and then read back through sharedMesh, so
		// later calls reuse that same instance.
		if (mesh == null)
		{
			mf.mesh = new Mesh();
			mesh = mf.sharedMesh;
		}
		
		// Clearing first lets the new arrays below be assigned even when the old mesh had a
		// different vertex count.
		mesh.Clear();
		
		//calcula o aligh horizontal fornecido
		if (_alignHorizontal == AlignHorizontalEnum.AlignCenter)
		{
			// With width 4, AlignCenter gives x from -2 to 2, AlignRight from -4 to 0 and
			// AlignLeft from 0 to 4.
			float m = width / 2f;
			_vsx = -m;
			_vex = m;
		}

		if (_alignHorizontal == AlignHorizontalEnum.AlignRight)
		{
			_vsx = -width;
			_vex = 0;
		}
		
		if (_alignHorizontal == AlignHorizontalEnum.AlignLeft)
		{
			_vsx = 0;
			_vex = width;
		}

		//calcula o aligh vertical fornecido
		if (_alignVertical == AlignVerticalEnum.AlignMiddle)
		{
			// AlignBottom puts the quad below the origin, from -height to 0, and AlignTop above
			// it, from 0 to height.
			float m = height / 2f;
			_vsy = -m;
			_vey = m;
		}

		if (_alignVertical == AlignVerticalEnum.AlignBottom)
		{
			_vsy = -height;
			_vey = 0;
		}

		if (_alignVertical == AlignVerticalEnum.AlignTop)
		{
			_vsy = 0;
			_vey = height;
		}

		//coloca os pontos no grid
		mesh.vertices = new Vector3[]
		{
			new Vector3(_vsx, _vey, 0f),
			new Vector3(_vex, _vey, 0f),
			new Vector3(_vex, _vsy, 0f),
			new Vector3(_vsx, _vsy, 0f)
		};
		
		//calcula a normal, que é o vetor de vídeo
		mesh.normals = new Vector3[]
		{
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1),
			new Vector3(0, 0, 1)
		};
		
		//seta as coordenadas de UV
		mesh.uv = new Vector2[]
		{
			new Vector2(uvx1, uvy2),
			new Vector2(uvx2, uvy2),
			new Vector2(uvx2, uvy1),
			new Vector2(uvx1, uvy1)
		};

		//seta as cores dos vértices
		mesh.colors = new Color[]
		{
			_color,
			_color,
			_color,
			_color
		};
		
		//coloca os triangulos do objeto
		mesh.triangles = new int[]
		{
			0, 1, 2, 2, 3, 0 // these define the two faces (triangles) belonging to the quad
		};
		
		// Vertices run top-left, top-right, bottom-right, bottom-left with matching UV corners,
		// and triangles 0-1-2 and 2-3-0 cover the quad. Bounds are then recomputed for the new
		// extents.
		mesh.RecalculateBounds();
		mesh.Optimize();
	}	
}

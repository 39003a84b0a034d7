// Stand-in for the Unity engine's rendering, animation, particle and audio-free components: plain
// holders of the values that the game's scripts set and read. Nothing is drawn and no clip plays,
// so no animation event fires by itself.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material _material;
		public bool enabled = true;
		/// <summary>
		/// In this stub, material and sharedMaterial return one and the same object, unlike Unity,
		/// where reading material gives the renderer its own copy of the shared material.
		/// </summary>
		public Material material { get { return _material ?? (_material = new Material()); } set { _material = value; } }
		public Material sharedMaterial { get { return material; } set { _material = value; } }
		public Rendering.ShadowCastingMode shadowCastingMode;
		public bool receiveShadows;
		public int lightmapIndex = -1;
		public Vector4 lightmapScaleOffset;
	}
	public class MeshRenderer : Renderer { }

	public class MeshFilter : Component
	{
		public Mesh mesh;
		/// <summary>
		/// sharedMesh and mesh are one field here, unlike Unity, where reading mesh gives a copy.
		/// </summary>
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector2[] uv = new Vector2[0];
		public Color[] colors = new Color[0];
		public int[] triangles = new int[0];
		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0]; }
		/// <summary>
		/// In this stub, RecalculateBounds computes nothing, unlike Unity.
		/// </summary>
		public void RecalculateBounds() { }
		public void Optimize() { }
	}

	public class Material : Object
	{
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Texture mainTexture;
		public Color color = Color.white;
		public Material() { }
		public Material(string name) { this.name = name; }
		public void SetFloat(string n, float v) { floats[n] = v; }
		public float GetFloat(string n) { return floats.TryGetValue(n, out var v) ? v : 0f; }
		public void SetColor(string n, Color c) { colors[n] = c; }
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}
	public class Texture2D : Texture
	{
		public Texture2D(int w, int h) { width = w; height = h; }
	}
	public class Sprite : Object { }

	public enum LightShadows { None, Hard, Soft }
	public class Light : Behaviour
	{
		public LightShadows shadows;
		public float intensity = 1f;
		public Color color = Color.white;
	}

	/// <summary>Keeps the state it was last asked to play and the triggers it was sent.</summary>
	public class Animator : Behaviour
	{
		public readonly List<string> triggers = new List<string>();
		public string state;
		public void SetTrigger(string name) { triggers.Add(name); }
		public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
	}

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public float startRotation;
		public bool enableEmission = true;
		public void Play() { Play(true); }
		public void Play(bool withChildren) { isPlaying = true; }
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { isPlaying = false; }
	}

	public class Canvas : Behaviour { }
	public class CanvasGroup : Component
	{
		public float alpha = 1f;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

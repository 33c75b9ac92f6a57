// Stand-in for Unity's rendering types as plain holders (nothing is drawn): Renderer, Material, Shader,
// Texture2D, Mesh, Camera, ParticleSystem, GUI and Gizmos.
using System;
using System.Linq;

namespace UnityEngine
{
	public class Renderer : Component
	{
		Material m_Material;

		public Material material
		{
			// This gives a blank material named after the renderer, while Unity copies the shared
			// material and names it after that material.
			get { return m_Material ?? (m_Material = new Material((Shader)null) { name = name + " (Instance)" }); }
			set { m_Material = value; }
		}

		public Material[] materials
		{
			get { return new[] { material }; }
			set { m_Material = value.FirstOrDefault(); }
		}

		public Bounds bounds
		{
			// This is a zero-size box at the position, while Unity's renderer bounds enclose the
			// mesh.
			get { return new Bounds(transform.position, Vector3.zero); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
	}

	public class Mesh : Object
	{
		public Vector2[] uv { get; set; } = new Vector2[0];
	}

	public class Shader : Object
	{
		public static Shader Find(string name)
		{
			return new Shader { name = name };
		}
	}

	public class Material : Object
	{
		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public enum TextureFormat
	{
		Alpha8 = 1,
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5
	}

	public class Texture2D : Texture
	{
		Color[] m_Pixels;

		public Texture2D(int width, int height)
		{
			Resize(width, height);
		}

		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height)
		{
		}

		void Resize(int w, int h)
		{
			width = w;
			height = h;
			m_Pixels = new Color[Math.Max(0, w * h)];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < width && y < height)
			{
				m_Pixels[y * width + x] = color;
			}
		}

		public void Apply()
		{
		}

		public bool LoadImage(byte[] data)
		{
			// Only the PNG header's width and height are read and the pixels stay blank, while
			// Unity decodes the image; JPG data fails here.
			if (data != null && data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				Resize(BigEndian(data, 16), BigEndian(data, 20));
				return true;
			}
			return false;
		}

		static int BigEndian(byte[] b, int at)
		{
			return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
		}
	}

	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public enum TransparencySortMode
	{
		Default,
		Perspective,
		Orthographic
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get { return Runtime.FindObjects(typeof(Camera)).Cast<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
		}

		public float orthographicSize { get; set; } = 5f;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public TransparencySortMode transparencySortMode { get; set; }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			// This assumes an orthographic, unrotated camera and passes z through, while Unity
			// applies projection and rotation and takes z as the distance from the camera.
			float unitsPerPixel = 2f * orthographicSize / Screen.height;
			return transform.position + new Vector3((position.x - Screen.width / 2f) * unitsPerPixel, (position.y - Screen.height / 2f) * unitsPerPixel, position.z);
		}

	}

	public class ParticleSystem : Component
	{
		bool m_Playing;
		bool m_Emitting = true;

		public bool playOnAwake { get; set; } = true;
		public Color startColor { get; set; } = Color.white;

		public bool isPlaying
		{
			get { return m_Playing; }
		}

		public bool enableEmission
		{
			get { return m_Emitting; }
			set { m_Emitting = value; }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		internal override void Activated()
		{
			if (playOnAwake)
			{
				m_Playing = true;
			}
		}

		public void Play()
		{
			m_Playing = true;
		}

		public void Stop()
		{
			m_Playing = false;
		}

		public bool IsAlive()
		{
			return m_Playing;
		}

		public struct EmissionModule
		{
			readonly ParticleSystem m_System;

			internal EmissionModule(ParticleSystem system)
			{
				m_System = system;
			}

			public bool enabled
			{
				get { return m_System.m_Emitting; }
				set { m_System.m_Emitting = value; }
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 size { get; set; } = Vector3.one;
	}

	public class Rigidbody : Component
	{
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
	}

	public enum TextAnchor
	{
		UpperLeft,
		UpperCenter,
		UpperRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		LowerLeft,
		LowerCenter,
		LowerRight
	}

	public static class GUI
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawTexture(Rect position, Texture image)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawSphere(Vector3 center, float radius)
		{
		}

		public static void DrawWireSphere(Vector3 center, float radius)
		{
		}

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}

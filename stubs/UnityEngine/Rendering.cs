// Stand-in for Unity's rendering parts (Camera, Renderer and its kinds, Mesh, MeshFilter, Light, RenderSettings, Graphics, Gizmos; Unity engine): they keep what the code sets and answer from it; the camera does real projection maths; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		SolidColor = 2,
		Depth = 3
	}

	public sealed class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }

		/// <summary>The part of the screen (or target texture) that the camera draws to, in 0..1.</summary>
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		/// <summary>The first enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return allCameras.FirstOrDefault(c => c.CompareTag("MainCamera")); }
		}

		/// <summary>The enabled cameras of the scene.</summary>
		public static Camera[] allCameras
		{
			get { return Object.FindObjectsOfType<Camera>().Where(c => c.enabled).ToArray(); }
		}

		public int pixelWidth
		{
			get { return (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width)); }
		}

		public int pixelHeight
		{
			get { return (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height)); }
		}

		public float aspect
		{
			get { return m_aspect ?? (pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight); }
			set { m_aspect = value; }
		}

		float? m_aspect;

		Matrix4x4? m_projectionMatrix;

		/// <summary>The perspective projection from the field of view, aspect and clip planes, unless one was set.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_projectionMatrix.HasValue)
				{
					return m_projectionMatrix.Value;
				}
				float f = 1f / (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
				Matrix4x4 m = Matrix4x4.zero;
				m[0, 0] = f / aspect;
				m[1, 1] = f;
				m[2, 2] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
				m[2, 3] = -2f * farClipPlane * nearClipPlane / (farClipPlane - nearClipPlane);
				m[3, 2] = -1f;
				return m;
			}
			set { m_projectionMatrix = value; }
		}

		public void ResetProjectionMatrix()
		{
			m_projectionMatrix = null;
		}

		public void CopyFrom(Camera other)
		{
			fieldOfView = other.fieldOfView;
			nearClipPlane = other.nearClipPlane;
			farClipPlane = other.farClipPlane;
			depth = other.depth;
			cullingMask = other.cullingMask;
			clearFlags = other.clearFlags;
			targetTexture = other.targetTexture;
			rect = other.rect;
			m_aspect = other.m_aspect;
			transform.position = other.transform.position;
			transform.rotation = other.transform.rotation;
		}

		/// <summary>Draws the view: the stand-in draws nothing.</summary>
		public void Render()
		{
		}

		/// <summary>The half sizes of the view at the given depth.</summary>
		Vector2 HalfExtent(float depthAt)
		{
			float halfHeight = depthAt * (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			return new Vector2(halfHeight * aspect, halfHeight);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			Vector2 half = HalfExtent(local.z);
			return new Vector3((local.x / half.x + 1f) * 0.5f, (local.y / half.y + 1f) * 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			Vector2 half = HalfExtent(position.z);
			Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			return ViewportToScreenPoint(WorldToViewportPoint(position));
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect pixels = PixelRect();
			return new Vector3((position.x - pixels.x) / pixels.width, (position.y - pixels.y) / pixels.height, position.z);
		}

		Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect pixels = PixelRect();
			return new Vector3(position.x * pixels.width + pixels.x, position.y * pixels.height + pixels.y, position.z);
		}

		Rect PixelRect()
		{
			float width = targetTexture != null ? targetTexture.width : Screen.width;
			float height = targetTexture != null ? targetTexture.height : Screen.height;
			return new Rect(rect.x * width, rect.y * height, pixelWidth, pixelHeight);
		}
	}

	public class Renderer : Component
	{
		[SerializeField]
		Material[] m_Materials = new Material[0];
		/// <summary>The materials have been copied for this renderer alone (Unity does so at the first read of material).</summary>
		[NonSerialized]
		bool m_instanced;

		public bool enabled { get; set; } = true;
		public Material sharedMaterial
		{
			get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
			set
			{
				if (m_Materials.Length == 0)
				{
					m_Materials = new Material[1];
				}
				m_Materials[0] = value;
			}
		}

		/// <summary>The renderer's own copy of its first material, made at the first read (null when it has none).</summary>
		public Material material
		{
			get
			{
				Instance();
				return sharedMaterial;
			}
		}

		void Instance()
		{
			if (m_instanced)
			{
				return;
			}
			m_instanced = true;
			for (int i = 0; i < m_Materials.Length; ++i)
			{
				if (m_Materials[i] != null)
				{
					m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
				}
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class SkinnedMeshRenderer : Renderer
	{
		[SerializeField]
		Mesh m_Mesh;
		[SerializeField]
		List<float> m_BlendShapeWeights = new List<float>();

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set { m_Mesh = value; }
		}

		public void SetBlendShapeWeight(int index, float value)
		{
			while (m_BlendShapeWeights.Count <= index)
			{
				m_BlendShapeWeights.Add(0f);
			}
			m_BlendShapeWeights[index] = value;
		}

		public float GetBlendShapeWeight(int index)
		{
			return index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;
		}
	}

	public sealed class MeshFilter : Component
	{
		[SerializeField]
		Mesh m_Mesh;
		[NonSerialized]
		bool m_instanced;

		public Mesh sharedMesh
		{
			get { return m_Mesh; }
			set
			{
				m_Mesh = value;
				m_instanced = false;
			}
		}

		/// <summary>The filter's own copy of its mesh, made at the first read.</summary>
		public Mesh mesh
		{
			get
			{
				if (!m_instanced)
				{
					m_instanced = true;
					m_Mesh = m_Mesh == null ? new Mesh() : Object.Instantiate(m_Mesh);
				}
				return m_Mesh;
			}
		}
	}

	public sealed class Mesh : Object
	{
		[SerializeField]
		Vector3[] m_vertices = new Vector3[0];
		[SerializeField]
		Vector2[] m_uv = new Vector2[0];
		[SerializeField]
		Color32[] m_colors32 = new Color32[0];
		[SerializeField]
		int[] m_triangles = new int[0];
		[SerializeField]
		List<string> m_blendShapes = new List<string>();

		public Mesh()
		{
		}

		public Vector3[] vertices
		{
			get { return (Vector3[])m_vertices.Clone(); }
			set { m_vertices = (Vector3[])value.Clone(); }
		}

		public Vector2[] uv
		{
			get { return (Vector2[])m_uv.Clone(); }
			set { m_uv = (Vector2[])value.Clone(); }
		}

		public Color32[] colors32
		{
			get { return (Color32[])m_colors32.Clone(); }
			set { m_colors32 = (Color32[])value.Clone(); }
		}

		public int[] triangles
		{
			get { return (int[])m_triangles.Clone(); }
			set { m_triangles = (int[])value.Clone(); }
		}

		public int blendShapeCount
		{
			get { return m_blendShapes.Count; }
		}

		/// <summary>Nothing is drawn or culled here, so no bounds are kept.</summary>
		public void RecalculateBounds()
		{
		}

		/// <summary>Adds a frame to the named blend shape (a new shape for a new name); the vertex offsets are not kept.</summary>
		public void AddBlendShapeFrame(string shapeName, float frameWeight, Vector3[] deltaVertices, Vector3[] deltaNormals, Vector3[] deltaTangents)
		{
			if (!m_blendShapes.Contains(shapeName))
			{
				m_blendShapes.Add(shapeName);
			}
		}

		public void Clear()
		{
			m_vertices = new Vector3[0];
			m_uv = new Vector2[0];
			m_colors32 = new Color32[0];
			m_triangles = new int[0];
		}
	}

	public sealed class Light : Behaviour
	{
	}

	public static class RenderSettings
	{
		public static Material skybox { get; set; }
	}

	public static class Graphics
	{
		/// <summary>Copies a texture into a render target (null: the screen): there are no pixels to copy.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
		}

		/// <summary>Draws a texture into a render target through a pass of a material: there are no pixels to draw.</summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}
}

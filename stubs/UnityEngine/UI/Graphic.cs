// Stand-in for UnityEngine.UI.Graphic, MaskableGraphic, BaseMeshEffect, VertexHelper and UIVertex (Unity UI): a UI element's colour and material, and the vertex stream that mesh effects change.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine
{
	public struct UIVertex
	{
		public Vector3 position;
		public Vector3 normal;
		public Vector4 tangent;
		public Color32 color;
		public Vector2 uv0;
		public Vector2 uv1;
		public Vector2 uv2;
		public Vector2 uv3;

		public static UIVertex simpleVert = new UIVertex { color = new Color32(255, 255, 255, 255), normal = new Vector3(0f, 0f, -1f), tangent = new Vector4(1f, 0f, 0f, -1f) };
	}
}

namespace UnityEngine.UI
{
	[RequireComponent(typeof(CanvasRenderer))]
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField]
		protected Material m_Material;
		[SerializeField]
		Color m_Color = Color.white;
		[SerializeField]
		bool m_RaycastTarget = true;
		internal bool m_verticesDirty = true;

		public static Material defaultGraphicMaterial { get; } = new Material((Shader)null) { name = "Default UI Material" };

		public virtual Color color
		{
			get { return m_Color; }
			set
			{
				m_Color = value;
				SetVerticesDirty();
			}
		}

		public virtual Material material
		{
			get { return m_Material != null ? m_Material : defaultGraphicMaterial; }
			set { m_Material = value; }
		}

		public virtual bool raycastTarget
		{
			get { return m_RaycastTarget; }
			set { m_RaycastTarget = value; }
		}

		public virtual Texture mainTexture
		{
			get { return null; }
		}

		public RectTransform rectTransform
		{
			get { return transform as RectTransform; }
		}

		public CanvasRenderer canvasRenderer
		{
			get { return GetComponent<CanvasRenderer>(); }
		}

		public Canvas canvas
		{
			get { return GetComponentInParent<Canvas>(); }
		}

		/// <summary>Marks the mesh for a rebuild; the stand-in draws nothing, so the mark is only kept.</summary>
		public virtual void SetVerticesDirty()
		{
			m_verticesDirty = true;
		}

		public virtual void SetAllDirty()
		{
			SetVerticesDirty();
		}
	}

	public abstract class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
	}

	public interface IMeshModifier
	{
		void ModifyMesh(VertexHelper verts);
	}

	public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
	{
		protected Graphic graphic
		{
			get { return GetComponent<Graphic>(); }
		}

		public abstract void ModifyMesh(VertexHelper vh);

		protected override void OnEnable()
		{
			graphic?.SetVerticesDirty();
		}

		protected override void OnDisable()
		{
			graphic?.SetVerticesDirty();
		}
	}

	/// <summary>The vertices and triangle indices of a UI mesh being built.</summary>
	public class VertexHelper : System.IDisposable
	{
		readonly List<UIVertex> m_vertices = new List<UIVertex>();
		readonly List<int> m_indices = new List<int>();

		public int currentVertCount
		{
			get { return m_vertices.Count; }
		}

		public int currentIndexCount
		{
			get { return m_indices.Count; }
		}

		public void Clear()
		{
			m_vertices.Clear();
			m_indices.Clear();
		}

		public void PopulateUIVertex(ref UIVertex vertex, int i)
		{
			vertex = m_vertices[i];
		}

		public void SetUIVertex(UIVertex vertex, int i)
		{
			m_vertices[i] = vertex;
		}

		public void AddVert(UIVertex v)
		{
			m_vertices.Add(v);
		}

		public void AddVert(Vector3 position, Color32 color, Vector2 uv0)
		{
			UIVertex v = UIVertex.simpleVert;
			v.position = position;
			v.color = color;
			v.uv0 = uv0;
			m_vertices.Add(v);
		}

		public void AddTriangle(int idx0, int idx1, int idx2)
		{
			m_indices.Add(idx0);
			m_indices.Add(idx1);
			m_indices.Add(idx2);
		}

		public void AddUIVertexQuad(UIVertex[] verts)
		{
			int start = m_vertices.Count;
			m_vertices.AddRange(verts);
			AddTriangle(start, start + 1, start + 2);
			AddTriangle(start + 2, start + 3, start);
		}

		/// <summary>Adds a stream of triangles, three vertices each.</summary>
		public void AddUIVertexTriangleStream(List<UIVertex> verts)
		{
			int start = m_vertices.Count;
			m_vertices.AddRange(verts);
			for (int i = 0; i < verts.Count; ++i)
			{
				m_indices.Add(start + i);
			}
		}

		/// <summary>The triangles as a stream: the vertex of each index in turn.</summary>
		public void GetUIVertexStream(List<UIVertex> stream)
		{
			stream.Clear();
			foreach (int index in m_indices)
			{
				stream.Add(m_vertices[index]);
			}
		}

		public void Dispose()
		{
			Clear();
		}
	}
}
